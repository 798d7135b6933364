// Stand-in for Xamarin.Essentials (the device): preferences kept in preferences.json in the app's data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        public static string Get(string key, string defaultValue) => Get<string>(key, defaultValue);

        public static int Get(string key, int defaultValue) => Get<int>(key, defaultValue);

        public static void Set(string key, string value) => Set(key, (object)value);

        public static void Set(string key, int value) => Set(key, (object)value);

        static Dictionary<string, JToken> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path)) ?? new Dictionary<string, JToken>()
                : new Dictionary<string, JToken>();
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (Gate)
                return Load().TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
        }

        static void Set(string key, object value)
        {
            lock (Gate)
            {
                var values = Load();
                // A null string is stored as JSON null, so a later Get returns null;
                // Xamarin.Essentials removes the key instead, so Get then gives the default.
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }
    }
}
