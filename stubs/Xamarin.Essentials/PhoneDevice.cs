// Stand-in for the phone's own hardware state (no package): the one device state that the
// Xamarin.Essentials and Plugin.* stand-ins read and that the phone stand-in sets.
namespace StandIn
{
    public static class PhoneDevice
    {
        // The device's position; null means the device has no fix.
        public static double? Latitude, Longitude;

        // The device's location setting.
        public static bool LocationOn = true;

        // Whether the app has been granted the location permission.
        public static bool LocationPermitted;
    }
}
