using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(QuanoRia.Droid.DBDownloader))]
namespace QuanoRia.Droid
{
    /// <summary>
    /// Downloads a region's database and its lists into the app's data folder.
    /// </summary>
    public class DBDownloader : IDBDownloader
    {
        public async Task<bool> Download(string dbUrl, string regionCode, string dbName)
        {
            try
            {
                // The app's client carries the login's session cookie.
                var client = App.BellaNor.HttpClient;
                var database = await client.GetByteArrayAsync(dbUrl + regionCode);
                var lists = await client.GetStringAsync(dbUrl + regionCode + "/lists");

                File.WriteAllBytes(Path.Combine(FileSystem.AppDataDirectory, dbName), database);
                File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, dbName + ".json"), lists);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
