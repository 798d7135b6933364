/*
 * Opens SQLite connections, deletes database files and reads the JSON list file kept beside each
 * database, all under the app data folder. A database named X has its lists in X.json, the pair
 * DBDownloader writes.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(QuanoRia.Droid.SQLite_Android))]
namespace QuanoRia.Droid
{
    /// <summary>
    /// Databases and their list files live in the app's data folder.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        const string LocalDatabaseName = "quanoria.db3";

        static string GetPath(string fileName) => Path.Combine(FileSystem.AppDataDirectory, fileName);

        public SQLiteAsyncConnection GetConnection()
        {
            return GetConnection(LocalDatabaseName);
        }

        public SQLiteAsyncConnection GetConnection(string dbName)
        {
            // Each call opens a new connection to the path, and the caller keeps it.
            return new SQLiteAsyncConnection(GetPath(dbName));
        }

        public bool DeleteDatabase(string dbName)
        {
            var path = GetPath(dbName);
            // A missing file gives false instead of an exception.
            if (!File.Exists(path))
                return false;

            File.Delete(path);
            return true;
        }

        public List<GroupListMain> GetJson(string dbName)
        {
            // Throws if the .json file is missing or is not valid JSON, so callers can check
            // JsonExists first.
            return JsonConvert.DeserializeObject<List<GroupListMain>>(File.ReadAllText(GetPath(dbName + ".json")));
        }

        public bool JsonExists(string dbName)
        {
            return File.Exists(GetPath(dbName + ".json"));
        }
    }
}
