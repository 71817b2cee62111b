/*
 * Shows editable text in black and read-only text in the grey of an inactive field.
 */
using System;
using System.Globalization;
using EvmeZa.Constant;
using Xamarin.Forms;

namespace EvmeZa
{
    public class BoolToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? Color.Black : ColorExt.EditorDefaultColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
