// Stand-in for the Plugin.Permissions package (not served here): the location permission, kept
// in the stand-in phone's state (StandIn.PhoneDevice.LocationPermitted).
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using StandIn;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // The permission argument is ignored here and the answer is always the location
            // permission's, whereas the real plugin reports the status of the permission asked
            // for.
            return Task.FromResult(PhoneDevice.LocationPermitted ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        // The system asks the user, and the user allows.
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (permission == Permission.Location)
                    PhoneDevice.LocationPermitted = true;
                results[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
