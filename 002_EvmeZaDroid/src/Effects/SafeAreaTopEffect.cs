/*
 * Moves a layout's padding, or an image button's margin, inward by MainActivity's left, top and
 * right safe-area insets, keeping the bottom as it was. The original thickness is stored in
 * _padding on attach, and every later adjustment starts from that stored value, so reapplying
 * never adds the insets twice; detach writes it back. An IsUpdateWindowInset property notification
 * arms a flag, and the next Width notification re-reads the insets and applies them again.
 */
using Android.Graphics;
using System;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(EvmeZa.Droid.Effects.SafeAreaTopEffect), "SafeAreaTopEffect")]
namespace EvmeZa.Droid.Effects
{
    public class SafeAreaTopEffect : Xamarin.Forms.Platform.Android.PlatformEffect
    {
        public SafeAreaTopEffect()
        {
        }

        /// <summary>
        /// Holds either the layout's padding or the image button's margin, whichever was captured
        /// on attach.
        /// </summary>
        Xamarin.Forms.Thickness _padding;
        /// <summary>
        /// One-shot flag, set by the IsUpdateWindowInset notification and cleared by the next Width
        /// notification, which is when fresh insets are fetched.
        /// </summary>
        Boolean IsUpdateWindowInset = false;
        protected override void OnAttached()
        {
            Xamarin.Forms.Thickness safeInsets = MainActivity.getInstance().getSafeInsets(false);
            if (Element is Xamarin.Forms.Layout)
            {
                var element = (Xamarin.Forms.Layout)Element;
                _padding = element.Padding;

                // Nothing changes unless the top inset is positive; for example, padding (10, 10,
                // 10, 10) with insets (0, 24, 0, 0) becomes (10, 34, 10, 10).
                if (safeInsets.Top > 0)
                {
                    element.Padding = new Xamarin.Forms.Thickness(_padding.Left + safeInsets.Left, _padding.Top + safeInsets.Top, _padding.Right + safeInsets.Right, _padding.Bottom);
                }
            }
            else if (Element is Xamarin.Forms.ImageButton)
            {
                var element = (Xamarin.Forms.ImageButton)Element;
                _padding = element.Margin;

                if (safeInsets.Top > 0)
                {
                    element.Margin = new Xamarin.Forms.Thickness(_padding.Left + safeInsets.Left, _padding.Top + safeInsets.Top, _padding.Right + safeInsets.Right, _padding.Bottom);
                }
            }
        }

        protected override void OnDetached()
        {
            if (Element is Xamarin.Forms.Layout)
            {
                ((Xamarin.Forms.Layout)Element).Padding = _padding;
            }
            else if (Element is Xamarin.Forms.ImageButton)
            {
                ((Xamarin.Forms.ImageButton)Element).Margin = _padding;
            }
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            if (args.PropertyName.Equals("IsUpdateWindowInset"))
            {
                IsUpdateWindowInset = true;
            }
            else if (args.PropertyName.Equals("Width"))
            {
                // A Width change with the flag unset does nothing, so ordinary resizes leave the
                // padding or margin alone.
                if (IsUpdateWindowInset)
                {
                    IsUpdateWindowInset = false;
                    Xamarin.Forms.Thickness safeInsets = MainActivity.getInstance().getSafeInsets(false);
                    if (Element is Xamarin.Forms.Layout)
                    {
                        var element = (Xamarin.Forms.Layout)Element;

                        if (safeInsets.Top > 0)
                        {
                            element.Padding = new Xamarin.Forms.Thickness(_padding.Left + safeInsets.Left, _padding.Top + safeInsets.Top, _padding.Right + safeInsets.Right, _padding.Bottom);
                        }
                    }
                    else if (Element is Xamarin.Forms.ImageButton)
                    {
                        var element = (Xamarin.Forms.ImageButton)Element;

                        if (safeInsets.Top > 0)
                        {
                            element.Margin = new Xamarin.Forms.Thickness(_padding.Left + safeInsets.Left, _padding.Top + safeInsets.Top, _padding.Right + safeInsets.Right, _padding.Bottom);
                        }
                    }
                }
            }
        }
    }
}
