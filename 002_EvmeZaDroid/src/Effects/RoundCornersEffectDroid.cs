/*
 * Rounds an attached view by clipping it to a rounded-rectangle outline. Attach turns on outline
 * clipping and installs a provider whose radius is the shared corner radius converted to pixels. A
 * CornerRadius change replaces the provider, and detach goes back to the background's outline.
 * Exceptions from attach and detach are swallowed.
 */
using System;
using Android.Graphics;
using Android.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.ExportEffect(typeof(EvmeZa.Droid.Effects.RoundCornersEffectDroid), "RoundCornersEffect")]
namespace EvmeZa.Droid.Effects
{
    public class RoundCornersEffectDroid : PlatformEffect
    {
        /// <summary>
        /// Uses the native control when there is one and otherwise the container, so layouts
        /// without a control can be rounded too.
        /// </summary>
        private View View => Control ?? Container;

        protected override void OnAttached()
        {
            try
            {
                PrepareContainer();
                SetCornerRadius();
            }
            catch (Exception)
            {

            }
        }

        protected override void OnDetached()
        {
            try
            {
                View.OutlineProvider = ViewOutlineProvider.Background;
            }
            catch (Exception)
            {

            }
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == EvmeZa.Effect.RoundCornersEffect.CornerRadiusProperty.PropertyName)
                SetCornerRadius();
        }

        private void PrepareContainer()
        {
            View.ClipToOutline = true;
        }

        private void SetCornerRadius()
        {
            // The attached value is in device-independent units; for example, 8 on a display of
            // density 2.75 gives a 22 pixel radius.
            var cornerRadius =
                EvmeZa.Effect.RoundCornersEffect.GetCornerRadius(Element) *
                GetDensity();
            View.OutlineProvider = new RoundedOutlineProvider(cornerRadius);
        }

        private static double GetDensity()
        {
            return DeviceDisplay.MainDisplayInfo.Density;
        }

        private class RoundedOutlineProvider : ViewOutlineProvider
        {
            private readonly double _radius;

            public RoundedOutlineProvider(double radius)
            {
                _radius = radius;
            }

            public override void GetOutline(View view, Outline outline)
            {
                // The rectangle uses the view's width and height at the moment Android asks for
                // the outline.
                outline?.SetRoundRect(
                    0, 0, view.Width, view.Height,
                    (float)_radius);
            }
        }
    }
}
