/*
 * Resizes image bytes on a thread-pool task, behind IImageResizer, which the assembly attribute
 * registers with Xamarin.Forms' DependencyService. Bytes Android cannot decode come back
 * unchanged; anything decoded is re-encoded as JPEG at quality 90.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using EvmeZa.SystemService;

[assembly: Xamarin.Forms.Dependency(typeof(EvmeZa.Droid.ImageResizer))]
namespace EvmeZa.Droid
{
    /// <summary>
    /// Shrinks an image so its longer side is at most maxSize pixels, and saves it as JPEG.
    /// </summary>
    public class ImageResizer : IImageResizer
    {
        public Task<byte[]> ResizeImage(string url, byte[] fileBytes, int maxSize)
        {
            return Task.Run(() =>
            {
                Bitmap original = BitmapFactory.DecodeByteArray(fileBytes, 0, fileBytes.Length);
                if (original == null)
                    return fileBytes;

                // The ratio is capped at 1, so an image never grows. With maxSize 1000, a
                // 4000×3000 image gives 0.25 and becomes 1000×750, while an 800×600 image gives 1
                // and keeps its size.
                double ratio = Math.Min(1, (double)maxSize / Math.Max(original.Width, original.Height));
                // Math.Max(1, …) keeps each side at least one pixel when a long, thin image would
                // otherwise round one side down to 0.
                Bitmap resized = Bitmap.CreateScaledBitmap(original, Math.Max(1, (int)(original.Width * ratio)), Math.Max(1, (int)(original.Height * ratio)), true);

                using (var stream = new MemoryStream())
                {
                    resized.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
                    return stream.ToArray();
                }
            });
        }

        public void cancelDownload()
        {
        }
    }
}
