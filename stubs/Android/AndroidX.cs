// Stand-in for the AndroidX and Material libraries (part of the Android host, not available here):
// the compat helpers, window insets of the one screen, card and bottom-navigation views.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace AndroidX.Core.SplashScreen
{
    public sealed class SplashScreen : Java.Lang.Object
    {
        private SplashScreen()
        {
        }

        /// <summary>
        /// The activity is ignored and nothing is installed or shown, unlike AndroidX, which
        /// applies the splash-screen theme to the activity.
        /// </summary>
        public static SplashScreen InstallSplashScreen(Activity activity) => new SplashScreen();
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);

        /// <summary>Colour resources aren't read here; every one is opaque black.</summary>
        public static int GetColor(Context context, int id) => unchecked((int)0xFF000000);

        /// <summary>
        /// The id is not read: every call gives a new empty BitmapDrawable, while ContextCompat
        /// loads the drawable resource with that id.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id) => new BitmapDrawable();
    }

    /// <summary>Shares a local file as a content URI that names the file's path (the content resolver opens it).</summary>
    public static class FileProvider
    {
        /// <summary>
        /// Unlike AndroidX's FileProvider, which maps the file through the provider's configured
        /// path names, this stub appends the absolute path to the authority as it is.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
    }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        /// <summary>The screen's insets are given to the listener once, on the UI thread, as Android does at layout.</summary>
        public static void SetOnApplyWindowInsetsListener(global::Android.Views.View v, IOnApplyWindowInsetsListener listener) =>
            Looper.MainLooper.Post(() => listener?.OnApplyWindowInsets(v, WindowInsetsCompat.Screen()));
    }

    public interface IOnApplyWindowInsetsListener : IJavaObject
    {
        WindowInsetsCompat OnApplyWindowInsets(global::Android.Views.View v, WindowInsetsCompat insets);
    }

    /// <summary>A status bar of 24 dp on top and a navigation bar of 48 dp below; no display cutout.</summary>
    public class WindowInsetsCompat : Java.Lang.Object
    {
        private readonly int left;
        private readonly int right;
        private readonly int bottom;

        private WindowInsetsCompat(int left, int top, int right, int bottom, WindowInsetsCompat stable)
        {
            this.left = left;
            SystemWindowInsetTop = top;
            this.right = right;
            this.bottom = bottom;
            StableInsetLeft = stable?.left ?? left;
            StableInsetTop = stable?.SystemWindowInsetTop ?? top;
            StableInsetRight = stable?.right ?? right;
            StableInsetBottom = stable?.bottom ?? bottom;
        }

        public DisplayCutoutCompat DisplayCutout => null;

        public int StableInsetBottom { get; }

        public int StableInsetLeft { get; }

        public int StableInsetRight { get; }

        public int StableInsetTop { get; }

        public int SystemWindowInsetTop { get; }

        public WindowInsetsCompat Inset(int left, int top, int right, int bottom) =>
            new WindowInsetsCompat(System.Math.Max(0, this.left - left), System.Math.Max(0, SystemWindowInsetTop - top),
                System.Math.Max(0, this.right - right), System.Math.Max(0, this.bottom - bottom), this);

        public WindowInsetsCompat ReplaceSystemWindowInsets(int left, int top, int right, int bottom) =>
            new WindowInsetsCompat(left, top, right, bottom, this);

        internal static WindowInsetsCompat Screen()
        {
            var density = Resources.Instance.DisplayMetrics.Density;
            return new WindowInsetsCompat(0, (int)(24 * density), 0, (int)(48 * density), null);
        }
    }

    public class DisplayCutoutCompat : Java.Lang.Object
    {
        public int SafeInsetBottom { get; }

        public int SafeInsetLeft { get; }

        public int SafeInsetRight { get; }

        public int SafeInsetTop { get; }
    }
}

namespace AndroidX.CardView.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context)
        {
        }

        public float CardElevation { get; set; }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace Google.Android.Material.Card
{
    public class MaterialCardView : AndroidX.CardView.Widget.CardView
    {
        public MaterialCardView(Context context) : base(context)
        {
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : FrameLayout
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }

        public ColorStateList ItemIconTintList { get; set; }

        public LabelVisibilityMode LabelVisibilityMode { get; set; }
    }

    public class BottomNavigationMenuView : FrameLayout
    {
        public BottomNavigationMenuView(Context context) : base(context)
        {
        }
    }

    public class BottomNavigationItemView : FrameLayout
    {
        public BottomNavigationItemView(Context context) : base(context)
        {
        }
    }

    public enum LabelVisibilityMode
    {
        LabelVisibilityAuto = -1,
        LabelVisibilitySelected = 0,
        LabelVisibilityLabeled = 1,
        LabelVisibilityUnlabeled = 2,
    }
}

namespace Google.Android.Material.Internal
{
    public class BaselineLayout : FrameLayout
    {
        public BaselineLayout(Context context) : base(context)
        {
        }
    }
}
