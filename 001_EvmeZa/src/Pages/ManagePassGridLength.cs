/*
 * Sizes the parking bay column of a managed pass row: it fits the bay name when there is one and
 * takes no space when there is none.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace EvmeZa.Pages
{
    public class ManagePassGridLength : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? new GridLength(0) : GridLength.Auto;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
