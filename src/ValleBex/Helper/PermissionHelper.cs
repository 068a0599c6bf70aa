/*
 * Reports whether the location-when-in-use and camera permissions are already granted. It only
 * checks status and does not prompt, so Denied, Unknown or any other non-Granted value gives
 * false.
 */
namespace ValleBex.Helper;

public static class PermissionHelper
{
    public static async Task<bool> Location()
    {
        var res = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        if (res != PermissionStatus.Granted)
        {
            return false;
        }

        return true;
    }

    public static async Task<bool> Camera()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        if (status != PermissionStatus.Granted)
        {
            return false;
        }

        return true;
    }
} 
