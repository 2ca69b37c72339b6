// Stand-in for the Xamarin.Essentials package (its netstandard build only throws): DeviceInfo and
// AppInfo as the app reads them, describing the stand-in phone.
namespace Xamarin.Essentials
{
    public struct DevicePlatform
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => name ?? "";
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string Name => "Stand-in Phone";

        public static string Model => "StandIn";

        public static string VersionString => "10";
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0";
    }
}
