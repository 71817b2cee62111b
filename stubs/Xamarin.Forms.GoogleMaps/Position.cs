// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): positions, spans and camera
// updates.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        /// <summary>
        /// Latitude and longitude are stored exactly as given in this stub, whereas
        /// Xamarin.Forms.GoogleMaps clamps latitude to -90..90 and longitude to -180..180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public sealed class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(Position target, double? zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        internal Position Target { get; }
        /// <summary>Null keeps the current zoom.</summary>
        internal double? Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position target)
        {
            return new CameraUpdate(target, null);
        }

        public static CameraUpdate NewPositionZoom(Position target, double zoom)
        {
            return new CameraUpdate(target, zoom);
        }
    }
}
