// Stand-in for the Xamarin.CommunityToolkit package (not served here): IsNotNullOrEmptyConverter:
// true for a non-null value, and for a string only when it has more than white space.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => HasValue(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        internal static bool HasValue(object value) =>
            value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;
    }
}
