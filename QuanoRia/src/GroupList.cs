/*
 * JSON-mapped group menu items whose display name follows the UI language; main groups add a
 * visibility flag and a tag, sub groups a database id and song ids.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuanoRia.Resources;
using System.Collections.Generic;

namespace QuanoRia
{
    public class GroupList
    {
        public string Name
        {
            get
            {
                // Only Dutch picks NameNL; every other language uses NameEN.
                if(AppResources.Culture.TwoLetterISOLanguageName == "nl")
                {
                    return NameNL;
                }
                else
                {
                    return NameEN;
                }
            }
        }
        [JsonProperty("Name_NL")]
        public string NameNL;
        [JsonProperty("Name_EN")]
        public string NameEN;
        public List<GroupListSub> SubItems;
    }

    public class GroupListMain : GroupList
    {
        public bool Show;
        public string Tag;

        /// <summary>
        /// Tags compare case-insensitively, e.g. "Rock" equals "rock"; the hash lowercases too, so
        /// sets and dictionaries agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Tag.ToLower() == ((GroupListMain)obj).Tag.ToLower();
        }

        public override int GetHashCode()
        {
            return this.Tag.ToLower().GetHashCode();
        }
    }

    public class GroupListSub : GroupList
    {
        public int DbId;
        public List<int> SongIds;
    }
}
