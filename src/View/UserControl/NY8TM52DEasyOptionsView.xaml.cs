/*
 * Builds an options panel at run time for the demo code selected in an NY8TM52DOptionsViewModel,
 * and writes the chosen values back out. On each data context change the view hooks the view
 * model's DemoCodeChanged event and hands it SaveOptions as a delegate. Each demo code change
 * rebuilds ConfigGrid as one GroupBox per option group, each holding a three-column grid of label,
 * input and unit. Labels and inputs find each other only through Tag strings ("Title " or "Control
 * " plus the label text). Up-down edits go straight into the selected demo code's option items,
 * while combo box choices are read only in SaveOptions.
 */
using Nyquest.QFile;
using QTouch.ViewModel.UserControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QTouch.View.UserControl
{
    /// <summary>
    /// NY8TM52DEasyOptionsView.xaml 的互動邏輯
    /// </summary>
    public partial class NY8TM52DEasyOptionsView : System.Windows.Controls.UserControl
    {
        public NY8TM52DEasyOptionsView()
        {
            this.InitializeComponent();
            // The constructor builds nothing itself; the panel follows whichever view model
            // becomes the data context.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(NY8TM52DEasyOptionsView_DataContextChanged);
        }

        void NY8TM52DEasyOptionsView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NY8TM52DOptionsViewModel oldViewModel = e.OldValue as NY8TM52DOptionsViewModel;
            if (oldViewModel != null)
            {
                // Unhooking the replaced view model stops its demo code changes from rebuilding
                // this panel.
                oldViewModel.DemoCodeChanged -= InitDemoCodeOptions;
            }
            NY8TM52DOptionsViewModel viewModel = DataContext as NY8TM52DOptionsViewModel;
            if (viewModel != null)
            {
                // Lets the view model have the current control values written into a T8xGuiInfo on
                // demand.
                viewModel.SaveOptions = this.SaveOptions;
                viewModel.DemoCodeChanged += new EventHandler<DemoCodeChangedEventArgs>(InitDemoCodeOptions);
                // A demo code selected before this subscription existed is built at once.
                if (viewModel.SelectedDemoCode != null)
                {
                    InitDemoCodeOptions(this, new DemoCodeChangedEventArgs(viewModel.SelectedDemoCode));
                }
                else if(viewModel.DemoCodeList.Count > 0)
                {
                    // Unlike the branch above, this does not call InitDemoCodeOptions directly, so
                    // the panel is built only if the assignment leads to DemoCodeChanged; with an
                    // empty list the panel keeps its current children.
                    viewModel.SelectedDemoCode = viewModel.DemoCodeList[0];
                }
            }
        }

        /// <summary>
        /// 選項的下拉選單或數值被使用者改變 (建立中的控制項還不在畫面上, 不會傳到這裡)
        /// </summary>
        private void OnOptionChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as NY8TM52DOptionsViewModel)?.OptionsModified?.Invoke();
        }

        /// <summary>
        /// Discards the previous controls and rebuilds the panel from e's demo code item; sender is
        /// unused. Group i fills row i of ConfigGrid, and control j of a group fills row j of its
        /// inner grid. For example, two groups of three and one controls give two outer rows, with
        /// inner grids of three and one rows.
        /// </summary>
        public void InitDemoCodeOptions(object sender,DemoCodeChangedEventArgs e)
        {
            Servies.DemoCodeItem demoCodeItem = e.DemoCodeItem;
            
            // Row definitions are cleared too, so a demo code with fewer groups leaves no empty
            // rows behind.
            this.ConfigGrid.Children.Clear();
            this.ConfigGrid.RowDefinitions.Clear();

            for (int i = 0; i < demoCodeItem.OptionGroups.Count; i++)
            {
                this.ConfigGrid.RowDefinitions.Add(new RowDefinition());
            }

            int groupIndex = 0;
            foreach (Servies.OptionGroupItem groupItem in demoCodeItem.OptionGroups)
            {
                GroupBox itemsGroupBox = CreateGroupBoxItem(groupItem.GroupHeader);
                
                // CreateGrid makes the third column, holding the unit, Auto width.
                Grid configItemGrid = CreateGrid(groupItem.Controls.Count, 3);
                itemsGroupBox.Content = configItemGrid;

                int configRowIndex = 0;
                foreach (Servies.OptionControlItem configItem in groupItem.Controls)
                {
                    TextBlock txtBlock;
                    txtBlock = CreateTextBlockItem(configItem.DisplayLabel);
                    // SaveOptions and IntegerUpDown_ValueChanged match a label to its input by
                    // this text, so the input's tag below repeats it.
                    txtBlock.Tag = "Title " + txtBlock.Text;
                    TextBlock unitTxtBlock;
                    unitTxtBlock = CreateTextBlockItem(configItem.Unit);
                    // "Unit" does not start with "Title", which keeps unit text blocks out of the
                    // label scan in SaveOptions.
                    unitTxtBlock.Tag = "Unit";
                    unitTxtBlock.TextAlignment = TextAlignment.Left;

                    configItemGrid.Children.Add(txtBlock);
                    configItemGrid.Children.Add(unitTxtBlock);
                    Grid.SetRow(txtBlock, configRowIndex);
                    Grid.SetColumn(txtBlock, 0);
                    Grid.SetRow(unitTxtBlock, configRowIndex);
                    Grid.SetColumn(unitTxtBlock, 2);
                    // Other control types get only a label and unit, leaving column 1 empty, but
                    // still use up a row.
                    if (configItem.Type == Servies.GuiType.ComboBox)
                    {
                        List<Servies.OptionItem> cmbItems = new List<Servies.OptionItem>();
                        Servies.OptionItem selectedItem = null;
                        foreach (Servies.OptionItem item in configItem.ItemList)
                        {
                            cmbItems.Add(item);
                            // If several items match, the last one is preselected; if none match,
                            // the combo box starts with no selection.
                            if (item.DefineValue == configItem.Value)
                            {
                                selectedItem = item;
                            }
                        }

                        ComboBox cmb = CreateComboBoxItem(cmbItems, selectedItem);
                        cmb.Tag = "Control " + txtBlock.Text;
                        configItemGrid.Children.Add(cmb);
                        Grid.SetRow(cmb, configRowIndex);
                        Grid.SetColumn(cmb, 1);
                    }
                    else if (configItem.Type == Servies.GuiType.IntegerUpDown)
                    {
                        // Range and step come from the first ItemList entry, so ItemList must not
                        // be empty for this type.
                        Servies.OptionItem optionItem = configItem.ItemList[0];
                        Nyquest.Gui.Wpf.IntegerUpDown intUpDown = CreateIntegerUpDownItem(optionItem.MinValue, optionItem.MaxValue, optionItem.Increment, configItem.ValueInt);
                        intUpDown.Tag = "Control " + txtBlock.Text;
                        configItemGrid.Children.Add(intUpDown);
                        Grid.SetRow(intUpDown, configRowIndex);
                        Grid.SetColumn(intUpDown, 1);
                    }
                    // Advanced for every control, so inner row j always holds
                    // groupItem.Controls[j].
                    configRowIndex++;
                }
                this.ConfigGrid.Children.Add(itemsGroupBox);
                Grid.SetRow(itemsGroupBox, groupIndex);
                groupIndex++;
            }
        }
        
        /// <summary>
        /// Rebuilds guiInfo.OptionList as (label, value) pairs from the live controls. For each
        /// label text block, it scans the same group's grid for a ComboBox or IntegerUpDown whose
        /// tag, minus "Control ", equals the label. A combo box adds its selected item's
        /// DefineValue parsed as base 10, or nothing if no item is selected. An up-down adds its
        /// Value. If one group held two rows labelled "Gain", each label would match both inputs
        /// and add four entries.
        /// </summary>
        private void SaveOptions(T8xGuiInfo guiInfo)
        {
            guiInfo.OptionList.Clear();
            foreach (object obj in this.ConfigGrid.Children)
            {
                // The cast relies on ConfigGrid holding only the GroupBoxes added by
                // InitDemoCodeOptions.
                Grid gridItem = ((GroupBox)obj).Content as Grid;
                foreach (object item in gridItem.Children)
                {
                    TextBlock txtBlock = item as TextBlock;
                    if (txtBlock != null && txtBlock.Tag.ToString().StartsWith("Title"))
                    {
                        // The "Title " prefix lives in the tag, not the text, so title is the
                        // displayed label unless the label itself contains "Title ".
                        string title = txtBlock.Text.Replace("Title ", "");

                        foreach (object controlItem in gridItem.Children)
                        {
                            ComboBox cmb = controlItem as ComboBox;
                            Nyquest.Gui.Wpf.IntegerUpDown intUpDown = controlItem as Nyquest.Gui.Wpf.IntegerUpDown;
                            if (cmb != null)
                            {
                                string cmbTag = cmb.Tag.ToString().Replace("Control ", "");
                                if (title == cmbTag)
                                {
                                    Servies.OptionItem cmbSelectedItem = cmb.SelectedItem as Servies.OptionItem;
                                    if (cmbSelectedItem != null)
                                    {
                                        // DefineValue must be a base-10 integer string, or
                                        // Convert.ToInt32 throws a FormatException out of
                                        // SaveOptions.
                                        int defineValue = Convert.ToInt32(cmbSelectedItem.DefineValue,10);
                                        guiInfo.OptionList.Add(new Tuple<string, int>(title, defineValue));
                                    }
                                }
                            }
                            else if (intUpDown != null)
                            {
                                string intUpDownTag = intUpDown.Tag.ToString().Replace("Control ", "");
                                if (title == intUpDownTag)
                                {
                                    guiInfo.OptionList.Add(new Tuple<string, int>(title, intUpDown.Value));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows and columns are equal star sizes except the last column, which is Auto; cols must
        /// be at least 1.
        /// </summary>
        private Grid CreateGrid(int rows,int cols)
        {
            Grid grid = new Grid();
            for (int i = 0; i < rows; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }
            for (int i = 0; i < cols; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }
            grid.ColumnDefinitions[cols - 1].Width = GridLength.Auto;
            return grid;
        }

        private GroupBox CreateGroupBoxItem(string header)
        {
            // FindResource throws if the key cannot be found, while a resource of another type
            // leaves Style null.
            GroupBox result = new GroupBox()
            {
                Header = header,
                Margin = new Thickness(5),
                Style = this.FindResource("GroupBoxStyle") as Style
            };
            return result;
        }

        private TextBlock CreateTextBlockItem(string text)
        {
            TextBlock result = new TextBlock()
            {
                Text = text,
                Margin = new Thickness(3, 5, 3, 3),
                Style = this.FindResource("TextBlockStyle") as Style
            };
            return result;
        }

        private ComboBox CreateComboBoxItem(List<Servies.OptionItem> items, Servies.OptionItem selectedItem)
        {
            ComboBox result = new ComboBox()
            {
                ItemsSource = items,
                SelectedItem = selectedItem,
                Margin = new Thickness(3),
                ItemContainerStyle = this.FindResource("CmbBoxItem") as Style,
                ItemTemplate = this.FindResource("CmbContentTemplate") as DataTemplate,
                HorizontalAlignment = HorizontalAlignment.Right,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                MinWidth = 80
            };
            return result;
        }

        private Nyquest.Gui.Wpf.IntegerUpDown CreateIntegerUpDownItem(int minValue, int maxValue, int increment, int value)
        {
            Nyquest.Gui.Wpf.IntegerUpDown result = new Nyquest.Gui.Wpf.IntegerUpDown()
            {
                Minimum = minValue,
                Maximum = maxValue,
                Increment = increment,
                Value = value,
                Margin = new Thickness(3),
                Foreground = Brushes.DarkRed,
                TextAlignment = TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Right,
                MinWidth = 80
            };
            // Every text change of the control is routed to IntegerUpDown_ValueChanged.
            result.TextChanged += new TextChangedEventHandler(IntegerUpDown_ValueChanged);
            return result;
        }

        /// <summary>
        /// Copies an up-down's number into every option control of the selected demo code whose
        /// DisplayLabel equals the up-down's tag minus "Control ", across all groups. If the sender
        /// is a TextBox, its text is parsed; otherwise the up-down's Value is used.
        /// </summary>
        private void IntegerUpDown_ValueChanged(object sender, EventArgs e)
        {
            // The search begins at the sender's parent, not the sender itself.
            Nyquest.Gui.Wpf.IntegerUpDown intUpDown = FindIntegerUpDown(sender as Control);
            if (intUpDown == null)
                return;
            
            string tag = intUpDown.Tag.ToString().Replace("Control ", "");
            if (string.IsNullOrEmpty(tag))
                return;

            NY8TM52DOptionsViewModel viewModel = this.DataContext as NY8TM52DOptionsViewModel;
            if (viewModel == null)
                return;

            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
              
            foreach (Servies.OptionGroupItem group in viewModel.SelectedDemoCode.OptionGroups)
            {
                
                foreach (Servies.OptionControlItem controlItem in group.Controls)
                {
                    if (controlItem.DisplayLabel == tag)
                    {
                       
                        if (textBox != null)
                        {
                            try
                            {
                                // ValueInt is set first, so text that fails to parse (such as
                                // "12a" or an empty box) throws before either field changes, and
                                // the empty catch leaves the model as it was. Writing ValueInt
                                // back into intUpDown.Value keeps the control's number in step
                                // with its text.
                                controlItem.ValueInt = Convert.ToInt32(textBox.Text);
                                controlItem.Value = textBox.Text;
                                intUpDown.Value = controlItem.ValueInt;
                            }
                            catch { }
                        }
                        else
                        {
                            controlItem.ValueInt = intUpDown.Value;
                            controlItem.Value = intUpDown.Value.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows logical Parent links upward and returns the first IntegerUpDown. It returns null
        /// for a null sender, at the top of the tree, or on reaching a parent that is not a
        /// FrameworkElement.
        /// </summary>
        private Nyquest.Gui.Wpf.IntegerUpDown FindIntegerUpDown(Control sender)
        {
            if (sender == null)
                return null;
            DependencyObject parent = sender.Parent;
            while (parent != null)
            {
                Nyquest.Gui.Wpf.IntegerUpDown intUpDown = parent as Nyquest.Gui.Wpf.IntegerUpDown;
                if (intUpDown != null)
                {
                    return intUpDown;
                }
                else
                {
                    Control control = parent as Control;
                    if (control != null)
                    {
                        parent = control.Parent;
                    }
                    else
                    {
                        FrameworkElement element = parent as FrameworkElement;
                        if (element != null)
                        {
                            parent = element.Parent;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            return null;
        }
    }
}
