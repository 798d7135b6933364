/*
 * Persists two app settings through Xamarin.Essentials Preferences: a string-to-string database
 * name map stored as JSON text, and an integer database version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace QuanoRia.Helpers
{
    public static class SettingsHelpers
    {
        const string DatabaseKey = "database";
        static readonly string DatabaseNameDefault = "";

        const string DatabaseVersionKey = "database_version_key";
        static readonly int DatabaseVersionDefault = 0;

        public static Dictionary<string, string> DatabaseName
        {
            // Each read deserializes a fresh dictionary, so edits to it are lost unless the whole
            // dictionary is assigned back.
            get => JsonConvert.DeserializeObject<Dictionary<string, string>>( Preferences.Get(DatabaseKey, DatabaseNameDefault));
            set => Preferences.Set(DatabaseKey, JsonConvert.SerializeObject(value));
        }

        public static int DatabaseVersion
        {
            get => Preferences.Get(DatabaseVersionKey, DatabaseVersionDefault);
            set => Preferences.Set(DatabaseVersionKey, value);
        }
    }
}
