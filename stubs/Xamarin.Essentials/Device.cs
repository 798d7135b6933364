// Stand-in for Xamarin.Essentials (the device): app, device, network and display facts; the display is settable.
using System;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString => "1.0";
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
    }

    public enum NetworkAccess
    {
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet here; Xamarin.Essentials reports the live network.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; } = NetworkAccess.Internet;
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Settable here; read-only in Xamarin.Essentials.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 3);
    }
}
