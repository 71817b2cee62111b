// Stand-in for the Xamarin.CommunityToolkit package (not served here): VariableMultiValueConverter,
// which folds the booleans of a MultiBinding into one by ConditionType.
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Converters
{
    public class VariableMultiValueConverter : IMultiValueConverter
    {
        public MultiBindingCondition ConditionType { get; set; }

        // All: true when there are values and each is the boolean true.
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return false;

            switch (ConditionType)
            {
                case MultiBindingCondition.All:
                    return values.All(v => v is bool b && b);
                default:
                    throw new NotSupportedException($"Condition {ConditionType} is not supported.");
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
