// Stand-in for Xamarin.Essentials (the device): photo capture and pick; the phone stand-in supplies the file through Handler.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        /// <summary>
        /// Settable here; read-only in Xamarin.Essentials.
        /// </summary>
        public static bool IsCaptureSupported { get; set; } = true;

        public static Func<string, Task<FileResult>> Handler { get; set; }

        public static Task<FileResult> CapturePhotoAsync() => Pick("CapturePhoto");

        public static Task<FileResult> PickPhotoAsync() => Pick("PickPhoto");

        /// <summary>
        /// With no Handler, no picker opens and the result is null.
        /// </summary>
        static Task<FileResult> Pick(string action) => Handler?.Invoke(action) ?? Task.FromResult<FileResult>(null);
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
