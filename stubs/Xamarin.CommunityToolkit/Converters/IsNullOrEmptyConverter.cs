// Stand-in for the Xamarin.CommunityToolkit package (not served here): IsNullOrEmptyConverter: true
// for null and for a blank or white-space string.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class IsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !IsNotNullOrEmptyConverter.HasValue(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
