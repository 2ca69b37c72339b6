// Stand-in for the Xamarin.Essentials package (its netstandard build only throws): Geolocation
// answering from the stand-in phone's position (StandIn.PhoneDevice).
using System;
using System.Threading;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; }

        public TimeSpan Timeout { get; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public static class Geolocation
    {
        // The device's current position, or null when location is off or the device has no fix.
        // Asking for the location asks the user for the permission first; the user allows.
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            PhoneDevice.LocationPermitted = true;
            if (!PhoneDevice.LocationOn || PhoneDevice.Latitude == null || PhoneDevice.Longitude == null)
                return Task.FromResult<Location>(null);
            return Task.FromResult(new Location(PhoneDevice.Latitude.Value, PhoneDevice.Longitude.Value));
        }
    }
}
