// Stand-in for the Xamarin.CommunityToolkit package (not served here): ListIsNullOrEmptyConverter:
// true for null or an empty sequence.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class ListIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !ListIsNotNullOrEmptyConverter.HasItems(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
