/*
 * Turns an enabled flag into an opacity: true shows the control fully, while false or no value
 * at all dims it as a disabled button is dimmed.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvmeZa
{
    public class DisabledIfNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool enabled && enabled ? 1d : ButtonBorder.DisabledOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
