/*
 * Adds MainActivity's bottom safe-area inset to an attached layout's bottom padding; the other
 * sides, and elements that are not layouts, are left unchanged.
 */
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(EvmeZa.Droid.Effects.SafeAreaBottomEffect), "SafeAreaBottomEffect")]
namespace EvmeZa.Droid.Effects
{
    public class SafeAreaBottomEffect : Xamarin.Forms.Platform.Android.PlatformEffect
    {
        public SafeAreaBottomEffect()
        {
        }

        /// <summary>
        /// The layout's padding before the effect changed it, captured on attach and written back
        /// on detach.
        /// </summary>
        Xamarin.Forms.Thickness _padding;
        protected override void OnAttached()
        {
            if (Element is Xamarin.Forms.Layout)
            {

                var element = (Xamarin.Forms.Layout)Element;
                _padding = element.Padding;

                Xamarin.Forms.Thickness safeInsets = MainActivity.getInstance().getSafeInsets(true);
                if (safeInsets.Top > 0)
                {
                    // For example, padding (8, 8, 8, 8) with a bottom inset of 20 becomes (8, 8,
                    // 8, 28).
                    element.Padding = new Xamarin.Forms.Thickness(_padding.Left, _padding.Top,_padding.Right, _padding.Bottom + safeInsets.Bottom);
                }      

            }
        }

        protected override void OnDetached()
        {
            if (Element is Xamarin.Forms.Layout)
            {
                ((Xamarin.Forms.Layout)Element).Padding = _padding;
            }
        }
    }
}
