/*
 * Formats a PinModel for one-way WPF display. A pin whose Port is not EPort.Invaild shows as the
 * port's enum name and Feet joined by a dot, a pin with no port shows "OFF", and any other value
 * gives an empty string.
 */
using System;
using System.Windows.Data;
using QTouch.Model;
using Nyquest.Chips.Module;

namespace QTouch.Converter
{
    class NX1EFPinConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var obj = value as PinModel;
            if (obj != null)
            {
                if (obj.Port != EPort.Invaild)
                {
                    return string.Format("{0}.{1}", obj.Port, obj.Feet);
                }

                return "OFF";
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
