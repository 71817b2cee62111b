// Stand-in for the Xamarin.CommunityToolkit package (not served here):
// ListIsNotNullOrEmptyConverter: true when a sequence holds at least one item.
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    /// <summary>
    /// Only an IValueConverter; the toolkit's version derives from ValueConverterExtension, usable
    /// as a XAML markup extension.
    /// </summary>
    public class ListIsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => HasItems(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        internal static bool HasItems(object value)
        {
            if (value == null)
                return false;
            if (!(value is IEnumerable list))
                throw new ArgumentException("Value is not a valid IEnumerable.", nameof(value));

            var enumerator = list.GetEnumerator();
            try
            {
                return enumerator.MoveNext();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }
    }
}
