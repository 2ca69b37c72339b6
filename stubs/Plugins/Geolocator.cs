// Stand-in for the Xam.Plugin.Geolocator package (not served here): the device's position from
// the stand-in phone's state (StandIn.PhoneDevice).
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using StandIn;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message) { }
    }
}

namespace Plugin.Geolocator
{
    public class GeolocatorImplementation
    {
        // Fails like a device that cannot get a fix when location is off, the permission is
        // missing, or the device has no position.
        public Task<Position> GetPositionAsync()
        {
            if (!PhoneDevice.LocationPermitted)
                throw new GeolocationException("Location permission is not granted.");
            if (!PhoneDevice.LocationOn || PhoneDevice.Latitude == null || PhoneDevice.Longitude == null)
                throw new GeolocationException("Position unavailable.");
            return Task.FromResult(new Position(PhoneDevice.Latitude.Value, PhoneDevice.Longitude.Value));
        }
    }

    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }
}
