// Stand-in for the Android-only parts of Xamarin.Essentials and Xamarin.Forms.GoogleMaps (not served
// here; their shared parts are separate stand-ins): Platform.Init and the map's platform set-up.
using Android.App;
using Android.Content.PM;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>The activity the user sees.</summary>
        public static Activity CurrentActivity => HostDevice.CurrentActivity;

        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>The shared Essentials here asks for nothing through the activity, so there is nothing to complete.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        /// <summary>The platform settings the map was set up with (its pin bitmaps).</summary>
        public static Xamarin.Forms.GoogleMaps.Android.PlatformConfig Config { get; private set; }

        public static void Init(Activity activity, Bundle bundle, Xamarin.Forms.GoogleMaps.Android.PlatformConfig config) => Config = config;
    }
}

namespace Xamarin.Forms.GoogleMaps.Android
{
    public sealed class PlatformConfig
    {
        public Factories.IBitmapDescriptorFactory BitmapDescriptorFactory { get; set; }
    }
}

namespace Xamarin.Forms.GoogleMaps.Android.Factories
{
    public interface IBitmapDescriptorFactory
    {
        global::Android.Gms.Maps.Model.BitmapDescriptor ToNative(Xamarin.Forms.GoogleMaps.BitmapDescriptor descriptor);
    }
}

namespace Xamarin.Forms.GoogleMaps.Logics.Android
{
    /// <summary>Marks the map's Android logic namespace; the map draws nothing here.</summary>
    public static class AndroidLogic
    {
    }
}
