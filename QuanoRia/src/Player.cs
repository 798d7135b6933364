/*
 * Describes a player's account state and feature switches, stored as one SQLite row per PlayerId.
 * The JSON constructor reads the flags from the UserInformation object and turns the POPUP and
 * Menu arrays into lists, which it stores back as JSON text in Popup and Menu. GetPopups,
 * GetMenuItems and SetMenuItems convert that text to and from lists on demand, so the text is the
 * only stored copy. Display properties derive an icon and a color from Online and are not
 * persisted.
 */
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace QuanoRia
{
    public class Player
    {
        public bool Online { get; set; }
        public string Provider { get; set; }

        public string RegionCode { get; set; }

        /// <summary>
        /// PlayerId identifies the row, so each stored player needs a distinct id.
        /// </summary>
        [PrimaryKey]
        public string PlayerId { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public bool ShowPlaylist { get; set; }
        public bool EditPlaylist { get; set; }
        public bool CanSearch { get; set; }
        public int MaxSearchResults { get; set; }
        public bool ShowCharts { get; set; }

        public bool UploadMedia { get; set; }
        public string MediaPath { get; set; }
        public bool SongPreview { get; set; }
        public string PreviewLocation { get; set; }
        public bool PlayStop { get; set; }
        public bool LoadProgList { get; set; }
        public bool LoadProgListRadio { get; set; }
        public bool SoundEffects { get; set; }
        public bool VELLELORRequest { get; set; }
        public bool Favorits { get; set; }
        public bool VolumeSettings { get; set; }
        public int Volume { get; set; }
        public bool SearchListSettings { get; set; }
        public bool PlaylistSettings { get; set; }
        public bool PlayerSettings { get; set; }
        public bool RequestSettings { get; set; }
        public bool VideoSettings { get; set; }
        public bool NumberGenerator { get; set; }

        public string Popup { get; set; }
        public string Menu { get; set; }


        public bool PincodeActivate { get; set; }
        public string Pincode { get; set; }

        /// <summary>
        /// Restriction is not stored, so it must be filled in again after a player is loaded from
        /// the database.
        /// </summary>
        [Ignore]
        public Restriction Restriction { get; set; }

        #region NotSavingToDB

        [Ignore]
        public string StatusIcon
        {
            get
            {
                return Online ? Images.ListviewPlayerOnline : Images.ListviewPlayerOffline;
            }
        }

        [Ignore]
        public Color TextColor
        {
            get
            {
                return Online ? Colors.TextColor : Colors.TextColorDisabled;
            }
        }

        /// <summary>
        /// True as soon as RegionCode holds any text; null or empty reads as not accepted.
        /// </summary>
        [Ignore]
        public bool Accepted
        {
            get
            {
                return !string.IsNullOrEmpty(RegionCode);
            }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Leaves every field at its default; SQLite-net uses a parameterless constructor when it
        /// builds objects from rows.
        /// </summary>
        public Player()
        {

        }

        public Player(JObject jObject)
        {
            // Each key read below must be present: a missing boolean or integer key makes its cast
            // throw, while a missing string key just yields null. Key casing varies, as with
            // CanSearch versus showCharts, and must match the incoming JSON exactly.
            JToken information = jObject["UserInformation"];
            Online = (bool)information["online"];
            Provider = (string)information["provider"];
            RegionCode = (string)information["regiocode"];
            PlayerId = (string)information["playerid"];
            Name = (string)information["name"];
            Location = (string)information["location"];
            ShowPlaylist = (bool)information["showplaylist"];
            EditPlaylist = (bool)information["editplaylist"];
            CanSearch = (bool)information["CanSearch"];
            MaxSearchResults = (int)information["maxsearchresults"];
            ShowCharts = (bool)information["showCharts"];
            UploadMedia = (bool)information["uploadmedia"];
            MediaPath = (string)information["mediapath"];
            SongPreview = (bool)information["songpreview"];
            PreviewLocation = (string)information["previewlocation"];
            PlayStop = (bool)information["playstop"];
            LoadProgList = (bool)information["loadproglist"];
            LoadProgListRadio = (bool)information["loadproglistradio"];
            SoundEffects = (bool)information["soundeffects"];
            // VELLELORRequest is filled from the "bcmrequest" key, not from a key matching its own
            // name.
            VELLELORRequest = (bool)information["bcmrequest"];
            Favorits = (bool)information["favorits"];
            // VolumeSettings comes from the "volume" key; the Volume number itself is not set here
            // and stays 0.
            VolumeSettings = (bool)information["volume"];
            SearchListSettings = (bool)information["SettingsSearchlist"];
            PlaylistSettings = (bool)information["PlaylistSettings"];
            PlayerSettings = (bool)information["PlayerSettings"];
            RequestSettings = (bool)information["RequestSettings"];
            VideoSettings = (bool)information["VideoSettings"];
            NumberGenerator = (bool)information["NumberGenerator"];

            List<PlayerPopup> popups = new List<PlayerPopup>();
            // The POPUP and Menu arrays must both exist. Each element is converted by the helper,
            // and the whole list is serialized to a string so the player row can keep it as text.
            foreach (JToken jToken in (JArray)jObject["POPUP"])
            {
                popups.Add(BellaNor.VellelorHelpers.JsonToPlayerPopup(jToken));
            }

            Popup = Newtonsoft.Json.JsonConvert.SerializeObject(popups);

            List<PlayerMenuItem> menuItems = new List<PlayerMenuItem>();
            foreach (JToken jToken in (JArray)jObject["Menu"])
            {
                menuItems.Add(BellaNor.VellelorHelpers.JsonToPlayerMenuItem(jToken));
            }

            Menu = Newtonsoft.Json.JsonConvert.SerializeObject(menuItems);
        }

        #endregion

        /// <summary>
        /// Rebuilds the popup list from Popup on each call, so edits to the returned list do not
        /// change Popup; a null or malformed string gives null instead of an exception.
        /// </summary>
        public List<PlayerPopup> GetPopups()
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<PlayerPopup>>(Popup);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Works like GetPopups but reads Menu, so callers must handle a null result.
        /// </summary>
        public List<PlayerMenuItem> GetMenuItems()
        {
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<PlayerMenuItem>>(Menu);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the stored menu text, and true means serialization succeeded. Passing null
        /// stores the text "null", which GetMenuItems later reads back as null.
        /// </summary>
        public bool SetMenuItems(List<PlayerMenuItem> list)
        {
            try
            {
                Menu = Newtonsoft.Json.JsonConvert.SerializeObject(list);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
