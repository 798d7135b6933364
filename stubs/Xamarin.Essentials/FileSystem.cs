// Stand-in for Xamarin.Essentials (the device): the app's data folder.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                // An environment variable can redirect it here, unlike Xamarin.Essentials.
                var dir = Environment.GetEnvironmentVariable("QUANORIA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuanoRia");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }
}
