/*
 * Converts Xamarin.Forms.GoogleMaps pin descriptors to native ones: a descriptor with Id red_pin
 * gets the red_pin drawable, and every other Id gets gray_pin. Each drawable is drawn once into an
 * ARGB_8888 bitmap of its intrinsic size, cached on this instance, and reused for every later pin
 * of that colour.
 */
using Android.Graphics;
using Android.Gms.Maps.Model;
using AndroidX.Core.Content;

namespace EvmeZa.Droid.Renderer
{
    public sealed class AccessNativeBitmapConfig : Xamarin.Forms.GoogleMaps.Android.Factories.IBitmapDescriptorFactory
    {
        /// <summary>
        /// Null until first requested; after that each bitmap is reused rather than redrawn.
        /// </summary>
        private Bitmap bitmap_red;
        private Bitmap bitmap_gray;

        public BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor)
        {
            if (descriptor.Id.Equals("red_pin"))
            {
                int resourceId = Resource.Drawable.red_pin;
                if (bitmap_red == null)
                {
                    Android.Graphics.Drawables.Drawable drawable = ContextCompat.GetDrawable(MainActivity.getInstance(), resourceId);
                    Canvas canvas = new Canvas();
                    // The bitmap matches the drawable's intrinsic size, and the bounds set below
                    // match it too, so a 48 by 48 drawable fills a 48 by 48 bitmap exactly.
                    bitmap_red = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
                    canvas.SetBitmap(bitmap_red);
                    drawable.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
                    drawable.Draw(canvas);
                }
                return BitmapDescriptorFactory.FromBitmap(bitmap_red);
            }
            else
            {
                int resourceId = Resource.Drawable.gray_pin;
                if (bitmap_gray == null)
                {
                    Android.Graphics.Drawables.Drawable drawable = ContextCompat.GetDrawable(MainActivity.getInstance(), resourceId);
                    Canvas canvas = new Canvas();
                    bitmap_gray = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
                    canvas.SetBitmap(bitmap_gray);
                    drawable.SetBounds(0, 0, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
                    drawable.Draw(canvas);
                }
                return BitmapDescriptorFactory.FromBitmap(bitmap_gray);
            }
        }
    }
}
