/*
 * Builds a pin and option editor at runtime from the selected DemoCodeItem, then reads the edited
 * values back into a T8xGuiInfo. When a view model becomes the DataContext, the view hands it
 * SaveOptions, InitFromDemoCodeItems and InitDemoCodeIoSettings as delegates, so the view model
 * can ask the view to rebuild or save. Option groups fill ConfigGrid. IoGrid gets a "Pin Select"
 * box of toggle buttons in row 0 and a properties box for the selected pin in row 1. String Tags
 * link option labels to their inputs, and object Tags (Pin, TypeOption) let handlers write edits
 * back into the model.
 */
using Nyquest.QFile;
using QTouch.Servies;
using QTouch.ViewModel.UserControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Nyquest.Gui.Wpf;

namespace QTouch.View.UserControl
{
    public partial class AutoGenerationView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Holds the pin toggle buttons of the current IO layout, in group-then-pin order.
        /// InitDemoCodeIoSettings rebuilds it, CheckToggleButtonStatus uses it to keep a single
        /// selection, and UpdatePinTypeInToggleButton uses it to relabel buttons.
        /// </summary>
        private List<ToggleButton> _currentToggleButtonList = new List<ToggleButton>();
        /// <summary>
        /// Holds the option labels and inputs that CreatePropertyControls placed in the properties
        /// grid, so a pin type change can remove just those. The pin name label and pin type combo
        /// in row 0 are not in it.
        /// </summary>
        private List<UIElement> _currentPropertyControlList = new List<UIElement>();

        public AutoGenerationView()
        {
            this.InitializeComponent();
            // The view wires itself to its view model only through this handler, so nothing is
            // built until a DataContext is assigned.
            DataContextChanged += new DependencyPropertyChangedEventHandler(AutoGenerationView_DataContextChanged);
        }

        void AutoGenerationView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AutoGenerationViewModel viewModel = DataContext as AutoGenerationViewModel;
            if (viewModel != null)
            {
                // These are assigned before the selection below, so they are already in place if
                // setting SelectedDemoCode invokes them.
                viewModel.SaveOptions = SaveOptions;
                viewModel.DemoCodeChanged = InitFromDemoCodeItems;
                viewModel.IoSettingsChanged = InitDemoCodeIoSettings;

                // This branch only assigns the first demo code and builds nothing here, while the
                // else branch builds the layout directly. When the list is empty and nothing is
                // selected, both panels stay as they are.
                if (viewModel.SelectedDemoCode == null && viewModel.DemoCodeList.Count > 0)
                {
                    viewModel.SelectedDemoCode = viewModel.DemoCodeList[0];
                }
                else if (viewModel.SelectedDemoCode != null)
                {
                    InitFromDemoCodeItems(viewModel.SelectedDemoCode);
                }
            }
        }

        /// <summary>
        /// 選項與腳位的下拉選單或數值被使用者改變 (建立中的控制項還不在畫面上, 不會傳到這裡)
        /// </summary>
        private void OnOptionChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as AutoGenerationViewModel)?.OptionsModified?.Invoke();
        }

        public void InitFromDemoCodeItems(DemoCodeItem demoCode)
        {
            // Options are built first and the IO panel second; the two touch separate grids.
            InitDemoCodeOptions(demoCode);
            InitDemoCodeIoSettings(demoCode);
        }

        public void InitDemoCodeOptions(DemoCodeItem demoCode)
        {
            // Clearing ConfigGrid first lets this be called again for another demo code without
            // leftover groups. ConfigGrid gets one row per option group, so two groups give two
            // rows.
            ConfigGrid.Children.Clear();
            ConfigGrid.RowDefinitions.Clear();
            for (int i = 0; i < demoCode.OptionGroups.Count; i++)
            {
                ConfigGrid.RowDefinitions.Add(new RowDefinition());
            }

            int groupIndex = 0;
            foreach (OptionGroupItem item in demoCode.OptionGroups)
            {
                System.Windows.Controls.GroupBox groupItem = this.CreateGroupBoxItem(item.GroupHeader);
                // Each group grid has one row per control and three columns: title in 0, input in
                // 1, unit in 2. CreateGrid makes the unit column Auto width. A group with 3
                // controls gets a 3x3 grid.
                Grid gridItem = this.CreateGrid(item.Controls.Count, 3);
                groupItem.Content = gridItem;

                int controlRowIndex = 0;
                foreach (OptionControlItem control in item.Controls)
                {
                    TextBlock lblTitle = this.CreateTextBlockItem(control.DisplayLabel, new Thickness(3, 5, 3, 3));
                    // The Tags are what SaveOptions matches on: a label tagged "Title X" pairs
                    // with an input tagged "Control X". The unit label is tagged "Unit" so it
                    // never matches as a title.
                    lblTitle.Tag = "Title " + lblTitle.Text;

                    TextBlock lblUnit = this.CreateTextBlockItem(control.Unit, new Thickness(3, 5, 3, 3));
                    lblUnit.Tag = "Unit";
                    lblUnit.TextAlignment = TextAlignment.Left;

                    gridItem.Children.Add(lblTitle);
                    gridItem.Children.Add(lblUnit);

                    Grid.SetRow(lblTitle, controlRowIndex);
                    Grid.SetColumn(lblTitle, 0);

                    Grid.SetRow(lblUnit, controlRowIndex);
                    Grid.SetColumn(lblUnit, 2);

                    // Controls of any other GuiType get only their title and unit labels, and
                    // SaveOptions records nothing for them.
                    if (control.Type == GuiType.ComboBox)
                    {
                        List<OptionItem> itemList = new List<OptionItem>();
                        OptionItem selectedItem = null;
                        foreach (OptionItem dispInfo in control.ItemList)
                        {
                            itemList.Add(dispInfo);
                            // The combo starts on the last ItemList entry whose DefineValue equals
                            // control.Value. With no match, selectedItem stays null and the combo
                            // starts empty, and SaveOptions then skips it until the user picks an
                            // item.
                            if (dispInfo.DefineValue == control.Value)
                            {
                                selectedItem = dispInfo;
                            }
                        }

                        ComboBox cmbItem = this.CreateComboBoxItem(itemList, selectedItem);
                        cmbItem.Tag = "Control " + lblTitle.Text;
                        gridItem.Children.Add(cmbItem);

                        Grid.SetRow(cmbItem, controlRowIndex);
                        Grid.SetColumn(cmbItem, 1);
                    }
                    else if (control.Type == GuiType.IntegerUpDown)
                    {
                        // Minimum, maximum and increment come from the first ItemList entry only,
                        // so ItemList must hold at least one entry. The starting value is
                        // ValueInt.
                        OptionItem guiItem = control.ItemList[0];
                        IntegerUpDown intUpDown = CreateIntegerUpDownItem(guiItem.MinValue, guiItem.MaxValue, guiItem.Increment, control.ValueInt);
                        // The Tag here is a string, not a TypeOption. IntegerUpDown_ValueChanged
                        // therefore takes its string-tag path for these inputs and writes the
                        // typed text back into Value.
                        intUpDown.Tag = "Control " + lblTitle.Text;
                        gridItem.Children.Add(intUpDown);
                        Grid.SetRow(intUpDown, controlRowIndex);
                        Grid.SetColumn(intUpDown, 1);
                    }

                    ++controlRowIndex;
                }
                ConfigGrid.Children.Add(groupItem);
                // Each group box takes the ConfigGrid row matching its position in OptionGroups.
                Grid.SetRow(groupItem, groupIndex);
                ++groupIndex;
            }
        }

        public void InitDemoCodeIoSettings(DemoCodeItem demoCode)
        {
            // Old buttons and the old properties box are dropped together. Without clearing the
            // list, selection logic would still reach buttons from the previous demo code. With no
            // IO groups, IoGrid and the list stay empty.
            IoGrid.Children.Clear();
            IoGrid.RowDefinitions.Clear();
            _currentToggleButtonList.Clear();
            if (demoCode.IoSettings.Groups.Count > 0)
            {
                // Row 0 holds the "Pin Select" box and row 1 the pin properties box that
                // CreatePropertyGroupBox adds.
                IoGrid.RowDefinitions.Add(new RowDefinition());
                IoGrid.RowDefinitions.Add(new RowDefinition());

                GroupBox groupItem = CreateGroupBoxItem("Pin Select");

                // Despite its name, this ends as the largest pin count of any group, and that
                // count sets the number of pin columns.
                int rowCount = 0;
                foreach (IoGroup group in demoCode.IoSettings.Groups)
                {
                    if (group.Pins.Count > rowCount)
                    {
                        rowCount = group.Pins.Count;
                    }
                }

                // One grid row per IO group, with column 0 for the group name and one column per
                // pin after it. Groups with 3 and 5 pins give 2 rows and 6 columns. Shorter groups
                // leave trailing cells empty.
                Grid gridItem = CreateGrid(demoCode.IoSettings.Groups.Count, rowCount + 1);
                for(int rowIndex = 0; rowIndex < demoCode.IoSettings.Groups.Count; rowIndex++)
                {
                    IoGroup ioGroup = demoCode.IoSettings.Groups[rowIndex];
                    TextBlock lblGroupTitle = CreateTextBlockItem(ioGroup.Name, new Thickness(3, 5, 3, 3));
                    gridItem.Children.Add(lblGroupTitle);

                    Grid.SetRow(lblGroupTitle, rowIndex);
                    Grid.SetColumn(lblGroupTitle, 0);

                    int columnIndex = 1;
                    foreach (Pin pin in ioGroup.Pins)
                    {
                        ToggleButton toggleButton = CreateToggleButton(pin, pin.CurrentPinType);
                        gridItem.Children.Add(toggleButton);
                        Grid.SetRow(toggleButton, rowIndex);
                        Grid.SetColumn(toggleButton, columnIndex++);
                        _currentToggleButtonList.Add(toggleButton);
                    }
                }
                // The first pin of the first group is selected by default. Its properties box is
                // built below for the same pin, so the selection and the shown properties agree.
                // The first group must have at least one pin.
                _currentToggleButtonList[0].IsChecked = true;

                groupItem.Content = gridItem;
                IoGrid.Children.Add(groupItem);

                Pin selectedPin = demoCode.IoSettings.Groups[0].Pins[0];
                CreatePropertyGroupBox(selectedPin, selectedPin.CurrentPinType);
            }
        }

        private void SaveOptions(T8xGuiInfo guiInfo)
        {
            // OptionList is rebuilt from the controls now in ConfigGrid, so it reflects what the
            // user sees rather than the DemoCodeItem values.
            guiInfo.OptionList.Clear();
            foreach (var configChild in ConfigGrid.Children)
            {
                var groupItem = configChild as GroupBox;
                var gridItem = groupItem.Content as Grid;
                foreach (var gridChild in gridItem.Children)
                {
                    var lblTitle = gridChild as TextBlock;
                    // For every title label, all children of the same group grid are scanned for
                    // an input whose Tag, minus "Control ", equals the title. Inputs in other
                    // groups are never matched.
                    if (lblTitle != null && lblTitle.Tag.ToString().StartsWith("Title"))
                    {
                        var title = lblTitle.Text.Replace("Title ", "");
                        foreach (var control in gridItem.Children)
                        {
                            ComboBox cmbItem = control as ComboBox;
                            IntegerUpDown nudItem = control as IntegerUpDown;
                            if (cmbItem != null)
                            {
                                string controlTitle = cmbItem.Tag.ToString().Replace("Control ", "");
                                if (title == controlTitle)
                                {
                                    var optionItem = cmbItem.SelectedItem as OptionItem;
                                    if (optionItem != null)
                                    {
                                        // DefineValue is parsed as a decimal integer, and a
                                        // non-numeric string throws FormatException. A combo
                                        // showing "Title Mode" with DefineValue "2" selected adds
                                        // ("Mode", 2).
                                        int optionValue = Convert.ToInt32(optionItem.DefineValue, 10);
                                        guiInfo.OptionList.Add(new Tuple<string, int>(title, optionValue));
                                    }
                                }

                            }
                            else if (nudItem != null)
                            {
                                string controlTitle = nudItem.Tag.ToString().Replace("Control ", "");
                                if (title == controlTitle)
                                {
                                    guiInfo.OptionList.Add(new Tuple<string, int>(title, nudItem.Value));
                                }
                            }
                        }
                    }
                }
            }

            // OptionList is filled even without a view model. IoOptionList is then left exactly as
            // it was, not cleared.
            AutoGenerationViewModel viewModel = DataContext as AutoGenerationViewModel;
            if (viewModel == null)
            {
                return;
            }

            // IO values are read from the model objects, not from controls. The property inputs
            // write into those objects through OptionComboBox_SelectionChanged and
            // IntegerUpDown_ValueChanged. Options of other GuiTypes are skipped.
            guiInfo.IoOptionList.Clear();
            foreach (IoGroup ioGroupItem in viewModel.SelectedDemoCode.IoSettings.Groups)
            {
                foreach (var option in ioGroupItem.Options)
                {
                    if (option.GuiType == GuiType.IntegerUpDown)
                    {
                        guiInfo.IoOptionList.Add(new Tuple<string, int>(option.Name, option.CurrentValue));
                    }
                    else if (option.GuiType == GuiType.ComboBox)
                    {
                        guiInfo.IoOptionList.Add(new Tuple<string, int>(option.Name, option.SelectedItem.Value));
                    }
                }

                // For each pin, an entry (pin name, value of its current pin type) is added,
                // followed by that pin type's own options. Per group, the group options come
                // before the pins.
                foreach (var pin in ioGroupItem.Pins)
                {
                    guiInfo.IoOptionList.Add(new Tuple<string, int>(pin.Name, pin.CurrentPinType.Value));
                    foreach (var option in pin.CurrentPinType.Options)
                    {
                        if (option.GuiType == GuiType.IntegerUpDown)
                        {
                            guiInfo.IoOptionList.Add(new Tuple<string, int>(option.Name, option.CurrentValue));
                        }
                        else if (option.GuiType == GuiType.ComboBox)
                        {
                            guiInfo.IoOptionList.Add(new Tuple<string, int>(option.Name, option.SelectedItem.Value));
                        }
                    }
                }
            }

            // The options of AllKeyInformation come after all groups.
            foreach (var option in viewModel.SelectedDemoCode.IoSettings.AllKeyInformation.Options)
            {
                if (option.GuiType == GuiType.IntegerUpDown)
                {
                    guiInfo.IoOptionList.Add(new Tuple<string, int>(option.Name, option.CurrentValue));
                }
                else if (option.GuiType == GuiType.ComboBox)
                {
                    guiInfo.IoOptionList.Add(new Tuple<string, int>(option.Name, option.SelectedItem.Value));
                }
            }

            var inkeySettings = viewModel.SelectedDemoCode.IoSettings.InkeySettings;
            // The final entry pairs the inkey header name with its ExtraCapValue.
            guiInfo.IoOptionList.Add(new Tuple<string, int>(inkeySettings.DefineInHeader, inkeySettings.ExtraCapValue));
        }

        /// <summary>
        /// Rows and columns get the default star size and share the space evenly, except the last
        /// column, which sizes to its content. CreateGrid(2, 3) gives two equal rows, two equal
        /// columns and an Auto third column. The cols argument must be at least 1.
        /// </summary>
        private Grid CreateGrid(int rows, int cols)
        {
            Grid gridItem = new Grid();
            for (int i = 0; i < rows; i++)
            {
                gridItem.RowDefinitions.Add(new RowDefinition());
            }
            for (int i = 0; i < cols; i++)
            {
                gridItem.ColumnDefinitions.Add(new ColumnDefinition());
            }
            gridItem.ColumnDefinitions[cols - 1].Width = GridLength.Auto;
            return gridItem;
        }

        private System.Windows.Controls.GroupBox CreateGroupBoxItem(string header)
        {
            GroupBox groupItem = new System.Windows.Controls.GroupBox
            {
                Header = header,
                Margin = new Thickness(5),
                Style = this.FindResource("GroupBoxStyle") as Style
            };
            return groupItem;
        }

        /// <summary>
        /// Labels are vertically centered so they line up with the taller inputs in the same row.
        /// </summary>
        private TextBlock CreateTextBlockItem(string text, Thickness margin, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left)
        {
            TextBlock lblItem = new TextBlock
            {
                Text = text,
                Margin = margin,
                Style = this.FindResource("TextBlockStyle") as Style,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = horizontalAlignment
            };
            return lblItem;
        }

        /// <summary>
        /// Combos are right-aligned with a minimum width of 80 and a height cap of 23. Items are
        /// shown through the "CmbContentTemplate" resource.
        /// </summary>
        private ComboBox CreateComboBoxItem(IEnumerable<object> items, object selectedItem)
        {
            ComboBox cmbItem = new ComboBox
            {
                ItemsSource = items,
                SelectedItem = selectedItem,
                Margin = new Thickness(3),
                ItemContainerStyle = this.FindResource("CmbBoxItem") as Style,
                ItemTemplate = this.FindResource("CmbContentTemplate") as DataTemplate,
                HorizontalAlignment = HorizontalAlignment.Right,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                MinWidth = 80,
                MaxHeight = 23,
            };
            return cmbItem;
        }

        private IntegerUpDown CreateIntegerUpDownItem(int minValue, int maxValue, int increment, int value)
        {
            IntegerUpDown upDown = new IntegerUpDown
            {
                Minimum = minValue,
                Maximum = maxValue,
                Increment = increment,
                Value = value,
                Margin = new Thickness(3),
                Foreground = Brushes.DarkRed,
                TextAlignment = System.Windows.TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 80,
                MaxHeight = 23,
            };
            // Every up-down, in both the option panel and the pin properties, shares this handler.
            // It tells the two apart by the Tag set after creation.
            upDown.TextChanged += new TextChangedEventHandler(IntegerUpDown_ValueChanged);
            return upDown;
        }

        /// <summary>
        /// Uses the IntegerUpDown found by climbing from the sender. With a TypeOption Tag, the new
        /// value goes into CurrentValue: parsed from the sender's text when it is a TextBox,
        /// otherwise the up-down's Value. With any other Tag, parsed TextBox text is written back
        /// into Value.
        /// </summary>
        void IntegerUpDown_ValueChanged(object sender, EventArgs e)
        {
            IntegerUpDown currentObj = FindIntegerUpDown(sender as System.Windows.Controls.Control);
            if (currentObj == null)
            {
                return;
            }

            TypeOption typeOption = currentObj.Tag as TypeOption;
            TextBox textItem = sender as TextBox;
            if (typeOption == null && textItem == null)
            {
                return;
            }

            if (typeOption == null && textItem != null)
            {
                try
                {
                    currentObj.Value = Convert.ToInt32(textItem.Text);
                }
                catch { }
                return;
            }

            try
            {
                if (textItem != null)
                {
                    typeOption.CurrentValue = Convert.ToInt32(textItem.Text);
                }
                else
                {
                    typeOption.CurrentValue = currentObj.Value;
                }
            }
            catch { }
        }

        /// <summary>
        /// Checking starts at the sender's Parent, so the sender itself is never returned. The
        /// logical Parent chain is climbed until an IntegerUpDown is found. Null is returned when
        /// the chain ends or an ancestor is not a FrameworkElement.
        /// </summary>
        private IntegerUpDown FindIntegerUpDown(System.Windows.Controls.Control sender)
        {
            if (sender == null)
            {
                return null;
            }

            DependencyObject parentObject = sender.Parent;
            while (parentObject != null)
            {
                IntegerUpDown retObj = parentObject as IntegerUpDown;
                if (retObj != null)
                {
                    return retObj;
                }

                System.Windows.Controls.Control control = parentObject as System.Windows.Controls.Control;
                if (control != null)
                {
                    parentObject = control.Parent;
                }
                else
                {
                    FrameworkElement elem = parentObject as FrameworkElement;
                    if (elem != null)
                    {
                        parentObject = elem.Parent;
                    }
                    else
                    {
                        // Can not find next parent
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The button content is a two-row grid, with the pin name on top and the pin type name in
        /// a smaller font below. The Tag holds the Pin itself, which the click handler and
        /// UpdatePinTypeInToggleButton read.
        /// </summary>
        private ToggleButton CreateToggleButton(Pin pin, PinType selectedPinType)
        {
            ToggleButton toggleBtn = new ToggleButton();

            Grid gridItem = new Grid();
            gridItem.RowDefinitions.Add(new RowDefinition());
            gridItem.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            TextBlock lblPinName = CreateTextBlockItem(pin.Name, new Thickness(1), HorizontalAlignment.Center);
            TextBlock lblPinType = CreateTextBlockItem(selectedPinType.DisplayName, new Thickness(1), HorizontalAlignment.Center);
            lblPinName.TextAlignment = TextAlignment.Center;
            lblPinType.TextAlignment = TextAlignment.Center;
            lblPinType.FontSize = 8;
            // An empty type name collapses the second line so the pin name fills the button.
            // UpdatePinTypeInToggleButton applies the same rule.
            if(lblPinType.Text == string.Empty)
            {
                lblPinType.Visibility = Visibility.Collapsed;
            }

            // The order of adding matters: UpdatePinTypeInToggleButton finds the type label as
            // Children[1].
            gridItem.Children.Add(lblPinName);
            gridItem.Children.Add(lblPinType);

            Grid.SetRow(lblPinName, 0);
            Grid.SetRow(lblPinType, 1);
            toggleBtn.Content = gridItem;
            toggleBtn.Tag = pin;
            toggleBtn.Click += new RoutedEventHandler(ToggleBtn_Click);

            toggleBtn.Margin = new Thickness(3);
            toggleBtn.Height = 40;
            toggleBtn.MinWidth = 50;
            return toggleBtn;
        }

        /// <summary>
        /// WPF flips IsChecked before raising Click. The properties box is rebuilt only when
        /// another button was unchecked, meaning the selection moved to a new pin. Clicking the
        /// selected button again just re-checks it.
        /// </summary>
        void ToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleBtn = sender as ToggleButton;
            if (toggleBtn == null)
            {
                return;
            }

            if (!CheckToggleButtonStatus(toggleBtn))
            {
                return;
            }

            RemovePropertyGroupBox();
            Pin pin = toggleBtn.Tag as Pin;
            if (pin == null)
            {
                return;
            }
            CreatePropertyGroupBox(pin, pin.CurrentPinType);
            e.Handled = true;
        }

        /// <summary>
        /// Handles the pin type combo in row 0 of the properties box. The old option controls are
        /// removed first. The grid is reused when its row count already fits the new type,
        /// otherwise the whole box is rebuilt. A 3-row grid fits a type with 2 options, while a
        /// type with 4 options needs a new 5-row box.
        /// </summary>
        void PropertyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbItem = sender as ComboBox;
            if (cmbItem == null)
            {
                return;
            }

            var gridItem = cmbItem.Parent as Grid;

            if (gridItem == null)
            {
                return;
            }

            foreach (var item in _currentPropertyControlList)
            {
                gridItem.Children.Remove(item);
            }

            _currentPropertyControlList.Clear();

            Pin pin = cmbItem.Tag as Pin;
            PinType selectedPinType = cmbItem.SelectedItem as PinType;
            if (pin == null || selectedPinType == null)
            {
                return;
            }

            if (gridItem.RowDefinitions.Count != selectedPinType.Options.Count + 1)
            {
                RemovePropertyGroupBox();
                CreatePropertyGroupBox(pin, selectedPinType);
            }
            else
            {
                CreatePropertyControls(selectedPinType, gridItem);
            }

            // The new type is stored on the pin only after the controls are built;
            // CreatePropertyGroupBox is passed selectedPinType directly. The toggle button label
            // and the view model are then updated.
            pin.CurrentPinType = selectedPinType;
            UpdatePinTypeInToggleButton(pin, pin.CurrentPinType);
            OnOptionChanged(sender, e);
            e.Handled = true;
        }

        /// <summary>
        /// Unchecks every checked button except the clicked one and reports whether any was
        /// unchecked. If pin B is clicked while A is checked, both are checked at that moment: A is
        /// unchecked and true is returned. When nothing is checked (the selected button was clicked
        /// again), the clicked button is re-checked and false is returned.
        /// </summary>
        private bool CheckToggleButtonStatus(ToggleButton toggleButton)
        {
            List<ToggleButton> checkedButtons = new List<ToggleButton>();
            foreach (ToggleButton item in _currentToggleButtonList)
            {
                if (item.IsChecked == true)
                {
                    checkedButtons.Add(item);
                }
            }

            bool changed = false;
            foreach (ToggleButton item in checkedButtons)
            {
                // Just Keep Current Checked Button
                if (toggleButton.Tag == item.Tag && toggleButton.IsChecked == true)
                {
                    continue;
                }

                item.IsChecked = false;
                changed = true;
            }

            // Default currentButton Checked = true
            if (checkedButtons.Count == 0)
            {
                toggleButton.IsChecked = true;
            }
            return changed;
        }

        private void RemovePropertyGroupBox()
        {
            GroupBox currentGrpProperty = null;
            foreach (var item in IoGrid.Children)
            {
                var groupItem = item as GroupBox;
                // The properties box is recognised only by the " Properties" header suffix that
                // CreatePropertyGroupBox appends. Only the first such box is removed.
                if (groupItem != null && groupItem.Header.ToString().EndsWith(" Properties"))
                {
                    currentGrpProperty = groupItem;
                    break;
                }
            }

            if (currentGrpProperty != null)
            {
                IoGrid.Children.Remove(currentGrpProperty);
            }
        }

        private void CreatePropertyGroupBox(Pin pin, PinType selectedPinType)
        {
            if (pin == null || selectedPinType == null)
            {
                return;
            }

            GroupBox groupItem = CreateGroupBoxItem(pin.Name + " Properties");
            // One row for the pin name and type combo plus one per option.
            // PropertyComboBox_SelectionChanged compares this row count against the next type's
            // options.
            Grid gridItem = CreateGrid(selectedPinType.Options.Count + 1, 2);

            TextBlock lblTitle = CreateTextBlockItem(pin.Name, new Thickness(3, 5, 3, 3));
            ComboBox cmbItem = CreateComboBoxItem(pin.PinTypes, selectedPinType);
            cmbItem.Tag = pin;
            // The handler is attached after CreateComboBoxItem has set the initial SelectedItem,
            // so building the box does not fire it.
            cmbItem.SelectionChanged += new SelectionChangedEventHandler(PropertyComboBox_SelectionChanged);

            gridItem.Children.Add(lblTitle);
            gridItem.Children.Add(cmbItem);

            Grid.SetColumn(cmbItem, 1);

            CreatePropertyControls(selectedPinType, gridItem);

            groupItem.Content = gridItem;
            IoGrid.Children.Add(groupItem);
            // The box always takes IoGrid row 1, under the "Pin Select" box.
            Grid.SetRow(groupItem, 1);
        }

        /// <summary>
        /// Option i goes into row i + 1, since row 0 holds the pin name and type combo. Each input
        /// is tagged with its TypeOption so its handler can write the edit back. Options of other
        /// GuiTypes get only a label.
        /// </summary>
        private void CreatePropertyControls(PinType selectedPinType, Grid parentGrid)
        {
            _currentPropertyControlList.Clear();
            for (int i = 0; i < selectedPinType.Options.Count; i++)
            {
                var option = selectedPinType.Options[i];
                TextBlock lblOption = CreateTextBlockItem(option.Name, new Thickness(3, 5, 3, 3));

                parentGrid.Children.Add(lblOption);
                Grid.SetRow(lblOption, i + 1);
                _currentPropertyControlList.Add(lblOption);

                if (option.GuiType == GuiType.ComboBox)
                {
                    ComboBox cmbOption = CreateComboBoxItem(option.Items, option.SelectedItem);
                    parentGrid.Children.Add(cmbOption);
                    Grid.SetRow(cmbOption, i + 1);
                    Grid.SetColumn(cmbOption, 1);
                    _currentPropertyControlList.Add(cmbOption);

                    cmbOption.Tag = option;
                    // Subscribed after creation, so the initial SelectedItem does not fire the
                    // handler.
                    cmbOption.SelectionChanged += new SelectionChangedEventHandler(OptionComboBox_SelectionChanged);
                }
                else if (option.GuiType == GuiType.IntegerUpDown)
                {
                    var nudOption = CreateIntegerUpDownItem(option.MinValue, option.MaxValue, option.Increment, option.CurrentValue);
                    nudOption.Tag = option;
                    parentGrid.Children.Add(nudOption);
                    Grid.SetRow(nudOption, i + 1);
                    Grid.SetColumn(nudOption, 1);
                    _currentPropertyControlList.Add(nudOption);
                }
            }
        }

        private void OptionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbItem = sender as ComboBox;
            if (cmbItem == null)
            {
                return;
            }

            var option = cmbItem.Tag as TypeOption;
            if (option == null)
            {
                return;
            }

            // SaveOptions later reads SelectedItem.Value from the option. A selection that is not
            // a Servies.ComboBoxItem sets null here.
            option.SelectedItem = cmbItem.SelectedItem as Servies.ComboBoxItem;
            return;
        }

        /// <summary>
        /// Finds the buttons tagged with this same Pin reference and updates their second content
        /// line to the new type name. The line collapses when the name is empty, as
        /// CreateToggleButton does.
        /// </summary>
        private void UpdatePinTypeInToggleButton(Pin pin, PinType pinType)
        {
            foreach (ToggleButton item in _currentToggleButtonList)
            {
                Pin currentPin = item.Tag as Pin;
                if (currentPin != null && currentPin == pin)
                {
                    Grid parentGrid = item.Content as Grid;
                    if (parentGrid != null && parentGrid.Children.Count >= 2)
                    {
                        TextBlock lblPinType = parentGrid.Children[1] as TextBlock;
                        if (lblPinType != null)
                        {
                            lblPinType.Text = pinType.DisplayName;
                            lblPinType.Visibility = (lblPinType.Text == string.Empty) ? Visibility.Collapsed : Visibility.Visible;
                            continue;
                        }
                    }
                }
            }
        }
    }
}
