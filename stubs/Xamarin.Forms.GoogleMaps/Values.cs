// Stand-in for the Xamarin.Forms.GoogleMaps package (not served here): the map's value types as
// the app uses them.
namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        /// <summary>
        /// Latitude and longitude are kept exactly as given in this stub, unlike the library's
        /// Position, which clamps them to ±90 and ±180 degrees.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    public sealed class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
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

    public sealed class CameraIdledEventArgs : System.EventArgs
    {
        public CameraIdledEventArgs(CameraPosition position) => Position = position;

        public CameraPosition Position { get; }
    }

    public sealed class MyLocationButtonClickedEventArgs : System.EventArgs
    {
    }
}

namespace Xamarin.Forms.GoogleMaps.Internals
{
    // The app imports this namespace but uses nothing from it.
    internal static class Unused
    {
    }
}
