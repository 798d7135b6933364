// Stand-in for Xamarin.Essentials (the device): permissions, granted unless the phone stand-in's Handler says otherwise.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Func<string, PermissionStatus> Handler { get; set; }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Status<TPermission>();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Status<TPermission>();

        /// <summary>
        /// Check and request give the same answer and show no prompt; Xamarin.Essentials asks the
        /// operating system.
        /// </summary>
        static Task<PermissionStatus> Status<TPermission>() => Task.FromResult(Handler?.Invoke(typeof(TPermission).Name) ?? PermissionStatus.Granted);

        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }
    }
}
