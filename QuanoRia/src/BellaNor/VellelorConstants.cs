/*
 * Static settings for talking to the server: base address, app version, the personal-lists tag,
 * the login account and the local database version.
 */
using System;

namespace BellaNor
{
    public static class VellelorConstants
    {
        /// <summary>
        /// A setting: QUANORIA_BASE_URL, else the music server's own address; always ends with "/".
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("QUANORIA_BASE_URL");
                // A set, non-empty variable wins; trailing slashes are trimmed and exactly one is
                // added.
                return (String.IsNullOrEmpty(url) ? "http://musicserver.example/" : url).TrimEnd('/') + "/";
            }
        }

        public static string AppVersion => Xamarin.Essentials.AppInfo.VersionString;

        public const string PersonalListsTag = "personal";

        public const string UserName = "quanoria";
        public const string Password = "quanoria-app";

        /// <summary>
        /// UpgradeDatabaseIfRequired compares the stored version with this one.
        /// </summary>
        public const int DatabaseVersion = 1;
    }
}
