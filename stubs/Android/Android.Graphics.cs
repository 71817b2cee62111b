// Stand-in for Mono.Android's Android.Graphics (the Android host, not available here): bitmaps,
// drawables and colours as values; nothing is drawn. A bitmap decoded from bytes holds its pixels
// (through ImageMagick), so it can be scaled and compressed again as JPEG or PNG.
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }

        public byte B { get; }

        public byte G { get; }

        public byte R { get; }

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        private Bitmap(ImageMagick.MagickImage image)
            : this((int)image.Width, (int)image.Height)
        {
            this.image = image;
        }

        private readonly ImageMagick.MagickImage image;

        public int Height { get; }

        public int Width { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// The filter flag is ignored, and the image is resized to exactly the given size whatever
        /// its aspect ratio.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var scaled = src.Pixels();
            scaled.Resize(new ImageMagick.MagickGeometry((uint)dstWidth, (uint)dstHeight) { IgnoreAspectRatio = true });
            return new Bitmap(scaled);
        }

        internal static Bitmap Decode(byte[] data) => new Bitmap(new ImageMagick.MagickImage(data));

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            var encoded = Pixels();
            encoded.Format = format == CompressFormat.Png ? ImageMagick.MagickFormat.Png : ImageMagick.MagickFormat.Jpeg;
            encoded.Quality = (uint)quality;
            encoded.Write(stream);
            return true;
        }

        /// <summary>A copy of the pixels; a bitmap made by size alone is transparent.</summary>
        private ImageMagick.MagickImage Pixels() =>
            image != null ? (ImageMagick.MagickImage)image.Clone() : new ImageMagick.MagickImage(ImageMagick.MagickColors.Transparent, (uint)Width, (uint)Height);

        public sealed class CompressFormat : Java.Lang.Object
        {
            private CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();

            public static CompressFormat Png { get; } = new CompressFormat();
        }

        public sealed class Config : Java.Lang.Object
        {
            private Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Resource images aren't read here; every one is a 96 x 96 bitmap.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => Bitmap.CreateBitmap(96, 96, Bitmap.Config.Argb8888);

        /// <summary>The image in data[offset..offset+length], or null when it isn't one.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bytes = new byte[length];
            System.Array.Copy(data, offset, bytes, 0, length);
            try
            {
                return Bitmap.Decode(bytes);
            }
            catch (ImageMagick.MagickException)
            {
                return null;
            }
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public void SetBitmap(Bitmap bitmap)
        {
        }
    }

    public class Outline : Java.Lang.Object
    {
        public void SetRoundRect(int left, int top, int right, int bottom, float radius)
        {
        }
    }

    public class SurfaceTexture : Java.Lang.Object
    {
        public void SetDefaultBufferSize(int width, int height)
        {
        }
    }

    public enum ImageFormatType
    {
        Yuv420888 = 35,
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// Every drawable reports a fixed 96 x 96, whereas Android reports each drawable's own
        /// size.
        /// </summary>
        public virtual int IntrinsicHeight => 96;

        public virtual int IntrinsicWidth => 96;

        public void Draw(Canvas canvas)
        {
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public float[] CornerRadii { get; private set; }

        public void SetCornerRadii(float[] radii) => CornerRadii = radii;
    }
}
