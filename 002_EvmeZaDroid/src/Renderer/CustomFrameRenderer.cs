/*
 * Renders CustomFrame as a card with elevation 30 and a separate radius for each corner. The radii
 * are applied when an element is attached and again when CornerRadius changes. They are written
 * only onto a GradientDrawable background, so any other background keeps its own shape.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Google.Android.Material.Card;

using EvmeZa.Droid.Renderer;
using EvmeZa;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;


[assembly: ExportRenderer(typeof(EvmeZa.CustomFrame), typeof(CustomFrameRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class CustomFrameRenderer : Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer
    {
        public CustomFrameRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            base.OnElementChanged(e);

            // The radii go onto the control's background, so they are set only once both the new
            // element and the control exist.
            if (e.NewElement != null && Control != null)
            {
                UpdateCornerRadius();
            }

            try
            {
                EvmeZa.CustomFrame frame = (EvmeZa.CustomFrame)Element;    

                if (frame != null)
                {
                    // Z is elevation plus TranslationZ, so clearing TranslationZ keeps SetZ(30) in
                    // line with the card elevation of 30.
                    this.CardElevation = 30;
                    this.TranslationZ = 0f;
                    this.SetZ(30);
                }
            }
            catch(Exception frameEx) {
                throw frameEx;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == nameof(CustomFrame.CornerRadius) ||
                e.PropertyName == nameof(CustomFrame))
            {
                UpdateCornerRadius();
            }
        }

        private void UpdateCornerRadius()
        {
            var background = Control.Background as GradientDrawable;

            if (background != null)
            {
                var cornerRadius = (Element as CustomFrame)?.CornerRadius;
                // Null means Element is missing or is not a CustomFrame, and the background is
                // left as it is.
                if (cornerRadius == null)
                {
                    return;
                }

                // ToPixels converts device-independent units for this display; at density 3, a
                // radius of 10 becomes 30 pixels.
                float topLeftRadius = Context.ToPixels(cornerRadius.Value.TopLeft);
                float topRightRadius = Context.ToPixels(cornerRadius.Value.TopRight);
                float bottomLeftRadius = Context.ToPixels(cornerRadius.Value.BottomLeft);
                float bottomRightRadius = Context.ToPixels(cornerRadius.Value.BottomRight);

                // SetCornerRadii takes an x and a y radius per corner, clockwise from top-left, so
                // bottom-right comes before bottom-left.
                float[] radii = {
            topLeftRadius, topLeftRadius,  // Top-left corner
            topRightRadius, topRightRadius, // Top-right corner
            bottomRightRadius, bottomRightRadius, // Bottom-right corner
            bottomLeftRadius, bottomLeftRadius  // Bottom-left corner
        };

                background.SetCornerRadii(radii);
            }
        }


    }
}
