// Stand-in for the Xamarin.CommunityToolkit package (not served here): MultiBindingCondition, the
// rule VariableMultiValueConverter applies (the app only uses All).
namespace Xamarin.CommunityToolkit.Converters
{
    public enum MultiBindingCondition
    {
        All
    }
}
