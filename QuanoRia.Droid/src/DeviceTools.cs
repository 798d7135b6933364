using System;
using System.IO;
using System.Net.Http;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(QuanoRia.Droid.DeviceTools))]
namespace QuanoRia.Droid
{
    /// <summary>
    /// Android device services: a lasting identifier, the HTTP handler, exit and file removal.
    /// </summary>
    public class DeviceTools : IDeviceTools
    {
        const string IdentifierKey = "device_identifier";

        public string GetIdentifier()
        {
            var identifier = Preferences.Get(IdentifierKey, null);
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = Guid.NewGuid().ToString();
                Preferences.Set(IdentifierKey, identifier);
            }
            return identifier;
        }

        public HttpMessageHandler GetHttpMessageHandler()
        {
            return new HttpClientHandler();
        }

        public void Exit()
        {
            // Android ends the app through the platform's quit.
            Xamarin.Forms.Application.Current.Quit();
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
