/*
 * Shows a date or date-time the API way ("2024-05-31" or "2024-05-31T14:05:00") in the user's
 * date order, and for a date-time also the user's clock. An empty value stays empty, so the
 * binding's TargetNullValue shows; text that isn't a date shows as it is.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using EvmeZa.General;

namespace EvmeZa
{
    public class DateAPIToUserFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string date = value as string;
            return string.IsNullOrEmpty(date) ? null : TTDateTime.getFullDate(date, false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class DateTimeAPIToUserFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string date = value as string;
            return string.IsNullOrEmpty(date) ? null : TTDateTime.getFullDate(date, false) + " " + TTDateTime.getFullTime(date, false);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
