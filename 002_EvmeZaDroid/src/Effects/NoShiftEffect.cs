/*
 * Makes the container's bottom navigation bar label every item. The bar is looked up as the second
 * child of the container's first child ViewGroup, and nothing changes if either lookup fails.
 */
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(EvmeZa.Droid.Effects.NoShiftEffect), "NoShiftEffect")]
namespace EvmeZa.Droid.Effects
{
    public class NoShiftEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (!(Container.GetChildAt(0) is ViewGroup viewGroup))
                return;
            if (!(viewGroup.GetChildAt(1) is BottomNavigationView navi))
                return;
            navi.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
        }

        protected override void OnDetached()
        {
        }
    }
}
