/*
 * One-way WPF value converter that renders a boxed int as plain decimal text; the unboxing cast
 * throws when the bound value is not an int, and ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace QTouch.ViewModel
{
    public class IntToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var d = (int)value;
            return string.Format("{0}", d);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
