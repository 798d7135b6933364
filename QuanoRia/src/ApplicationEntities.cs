/*
 * Declares the contracts shared code uses to reach platform-specific services: downloading,
 * opening and deleting SQLite databases, device identity and HTTP handling, locale, image resizing
 * and media streaming. It also defines an enum for placing an image relative to other content.
 */
using System.Globalization;
using System.Net.Http;
using Xamarin.Forms;
using SQLite;

namespace QuanoRia
{
    public interface IDBDownloader
    {
        System.Threading.Tasks.Task<bool> Download(string dbUrl, string regionCode, string dbName);
    }

    public interface ISQLite
    {
        SQLiteAsyncConnection GetConnection();

        /// <summary>
        /// This overload takes a database name, so callers can open a particular database rather
        /// than the one returned by the parameterless overload.
        /// </summary>
        SQLiteAsyncConnection GetConnection(string dbName);

        bool DeleteDatabase(string dbName);

        System.Collections.Generic.List<GroupListMain> GetJson(string dbName);

        bool JsonExists(string dbName);
    }

    public interface IDeviceTools
    {
        string GetIdentifier();

        HttpMessageHandler GetHttpMessageHandler();

        void Exit();

        void DeleteFile(string path);
    }

    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }

    public interface IImageTools
    {
        /// <summary>
        /// Takes and returns raw image bytes, with the target dimensions given as a Xamarin.Forms
        /// Size.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, Size size);
    }

    public enum ImageOrientation
    {
        ImageToLeft = 0,

        ImageOnTop = 1,

        ImageToRight = 2,

        ImageOnBottom = 3,

        ImageCentered = 4
    }

    public interface IMediaStreamer
    {
        void Play(string url);

        void Stop();

        bool IsKeepingUp();

        int GetDuration();
    }
}
