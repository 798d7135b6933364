using System.Threading.Tasks;
using Xamarin.Essentials;

namespace QuanoRia
{
    /// <summary>
    /// Asks for a permission only when it is not granted yet; true when it is granted.
    /// </summary>
    public static class PermissionsHelpers
    {
        public static async Task<bool> RequestCameraPermissions()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Camera>();

            return status == PermissionStatus.Granted;
        }

        public static async Task<bool> RequestMediaPickPermissions()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.StorageRead>();

            return status == PermissionStatus.Granted;
        }
    }
}
