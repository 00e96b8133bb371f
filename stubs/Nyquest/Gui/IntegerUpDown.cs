// Stand-in for the maker's WPF control library (Nyquest.Gui.Wpf): a small working integer up-down,
// a text box with an up and a down button, whose Value stays within Minimum and Maximum.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Nyquest.Gui.Wpf
{
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MaxValue));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(int), typeof(IntegerUpDown), new PropertyMetadata(1));

        private readonly TextBox _textBox = new TextBox { Text = "0", VerticalContentAlignment = VerticalAlignment.Center };

        public IntegerUpDown()
        {
            var upButton = new RepeatButton { Content = "▲", FontSize = 6 };
            var downButton = new RepeatButton { Content = "▼", FontSize = 6 };
            upButton.Click += (sender, e) => Value += Increment;
            downButton.Click += (sender, e) => Value -= Increment;
            _textBox.LostFocus += (sender, e) => ParseText();

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.Children.Add(_textBox);
            grid.Children.Add(upButton);
            grid.Children.Add(downButton);
            Grid.SetRowSpan(_textBox, 2);
            Grid.SetColumn(upButton, 1);
            Grid.SetColumn(downButton, 1);
            Grid.SetRow(downButton, 1);
            Content = grid;
        }

        /// <summary>
        /// The text of the inner text box changed; the sender is that text box.
        /// </summary>
        public event TextChangedEventHandler TextChanged
        {
            add { _textBox.TextChanged += value; }
            remove { _textBox.TextChanged -= value; }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int Increment
        {
            get { return (int)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return _textBox.TextAlignment; }
            set { _textBox.TextAlignment = value; }
        }

        private void ParseText()
        {
            int value;
            if (int.TryParse(_textBox.Text, out value))
            {
                Value = value;
            }

            _textBox.Text = Value.ToString();
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var upDown = (IntegerUpDown)d;
            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, (int)value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (IntegerUpDown)d;
            var text = e.NewValue.ToString();
            if (upDown._textBox.Text != text)
            {
                upDown._textBox.Text = text;
            }
        }
    }
}
