// Stand-in for the Xamarin.CommunityToolkit package (not served here): BoolToObjectConverter, which
// turns a boolean into one of two given objects (TrueObject / FalseObject).
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class BoolToObjectConverter : BoolToObjectConverter<object>
    {
    }

    public class BoolToObjectConverter<TObject> : IValueConverter
    {
        public TObject TrueObject { get; set; }

        public TObject FalseObject { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool b
                ? (b ? TrueObject : FalseObject)
                : throw new ArgumentException("Value is not a valid boolean.", nameof(value));

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            Equals(value, TrueObject);
    }
}
