// Stand-in for the Xamarin.Essentials package: Geolocation. The phone has no fix until the device
// gives it a position with Geolocation.SetDeviceLocation.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}";
    }

    public static class Geolocation
    {
        static volatile Location deviceLocation;

        // Null while the device has set no position.
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var location = deviceLocation;
            return Task.FromResult(location == null ? null : new Location(location.Latitude, location.Longitude));
        }

        // Device hook: where the phone is from now on (null: no fix).
        public static void SetDeviceLocation(Location location) => deviceLocation = location;
    }
}
