// Stand-in for the Xam.Plugin.Connectivity package (not served here): connected when this machine
// has a network interface up other than loopback.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public class ConnectivityImplementation
    {
        public bool IsConnected =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
    }

    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
