using Android.Content;
using Android.Locations;

namespace EvmeZa.Droid
{
    /// <summary>
    /// The phone's location switch for SystemInfo: whether location is on, the settings page that
    /// turns it on, and whether the app is asking for position updates (the positions themselves
    /// come through Xamarin.Essentials' Geolocation).
    /// </summary>
    public class LocationServices
    {
        public static LocationServices Instance { get; } = new LocationServices();

        public bool IsRequestingUpdates { get; private set; }

        public bool IsLocationEnabled
        {
            get
            {
                var manager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
                return manager.IsProviderEnabled(LocationManager.GpsProvider);
            }
        }

        public void TurnOnGPS()
        {
            if (!IsLocationEnabled)
            {
                var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
        }

        public void StartLocationUpdate()
        {
            IsRequestingUpdates = true;
        }

        public void StopLocationUpdate()
        {
            IsRequestingUpdates = false;
        }
    }
}
