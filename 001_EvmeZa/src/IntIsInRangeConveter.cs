/*
 * True when an int lies between MinValue and MaxValue, both included; anything else gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvmeZa
{
    public class IntIsInRangeConveter : IValueConverter
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int i && i >= MinValue && i <= MaxValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
