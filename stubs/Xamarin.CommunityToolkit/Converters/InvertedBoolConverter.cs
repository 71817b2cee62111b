// Stand-in for the Xamarin.CommunityToolkit package (not served here): InvertedBoolConverter, which
// turns true into false and false into true.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Invert(value);

        static bool Invert(object value) =>
            value is bool b ? !b : throw new ArgumentException("Value is not a valid boolean.", nameof(value));
    }
}
