/*
 * Reads a player's public, import and program lists from the server and sends list commands back.
 * Reads go through GetString, which turns any failed status or exception into null. Each public
 * reader then maps null to its own result: PublicLists left empty, or a null return. Writes go
 * through VellelorHelpers.PutUserData with a type and action pair. Most of them address
 * bellaNor.CurrentPlayer, so a current player must be set first.
 */
using QuanoRia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BellaNor
{
    /// <summary>
    /// Public, import and program lists of a player, and sending lists to it.
    /// </summary>
    public class VellelorListsController
    {
        BellaNorController bellaNor;

        public List<GroupListMain> PublicLists = new List<GroupListMain>();

        public VellelorListsController(BellaNorController parent)
        {
            bellaNor = parent;
        }

        /// <summary>
        /// Replaces PublicLists; a failure leaves them empty.
        /// </summary>
        public async Task GetPublicLists(string playerId, string uuid)
        {
            // Cleared before the request, so a failed or empty answer never leaves the previous
            // player's lists in place.
            PublicLists = new List<GroupListMain>();
            try
            {
                var json = await GetString(String.Format("players/{0}/data/publiclists/{1}", playerId, uuid));
                // A body of JSON null deserializes to null, and the ?? then keeps the empty list.
                if (json != null)
                    PublicLists = JsonConvert.DeserializeObject<List<GroupListMain>>(json) ?? PublicLists;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The lists waiting for this sender; null on failure.
        /// </summary>
        public async Task<List<ImportList>> GetImportLists(string playerId, string uuid)
        {
            try
            {
                var json = await GetString(String.Format("players/{0}/data/importlists/{1}", playerId, uuid));
                if (json == null)
                    return null;

                var lists = new List<ImportList>();
                // Each array element must be an object; any other element fails the cast, and the
                // whole call returns null instead of a partial list.
                foreach (JObject item in JArray.Parse(json))
                    lists.Add(new ImportList(item));
                return lists;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<bool> SetImportListsReady(string playerId, bool ready)
        {
            // action carries ready as "True" or "False", the text that bool.ToString gives.
            return await VellelorHelpers.PutUserData(bellaNor, playerId,
                new Dictionary<string, string> { { "type", "importlists_ready" }, { "action", ready.ToString() } });
        }

        /// <summary>
        /// The current player's program lists; null on failure.
        /// </summary>
        public async Task<List<ProgramList>> GetProglists()
        {
            try
            {
                var json = await GetString(String.Format("players/{0}/data/proglists", bellaNor.CurrentPlayer.PlayerId));
                return json == null ? null : JsonConvert.DeserializeObject<List<ProgramList>>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns to the caller before the send completes, and whether it succeeded is not passed
        /// back.
        /// </summary>
        public async void AddToPlaylist(string loadName)
        {
            await SendProglist("proglist_add", loadName);
        }

        public async void ReplacePlaylist(string loadName)
        {
            await SendProglist("proglist_replace", loadName);
        }

        /// <summary>
        /// Sends the list's song ids; mode is the number of the SendToPlayerType.
        /// </summary>
        public async Task<bool> SendListToPlayer(FavoriteList list, SendToPlayerType mode)
        {
            // mode is sent as the enum's number; SongIndexes goes as stored, the comma-joined id
            // string that SaveGroupListAsPlaylist builds.
            return await VellelorHelpers.PutUserData(bellaNor, bellaNor.CurrentPlayer.PlayerId, new Dictionary<string, string>
            {
                { "type", "favoritelist" },
                { "action", list.SongIndexes },
                { "name", list.Name },
                { "mode", ((int)mode).ToString() }
            });
        }

        /// <summary>
        /// Shared by AddToPlaylist and ReplacePlaylist, which differ only in the type value.
        /// </summary>
        Task<bool> SendProglist(string type, string loadName)
        {
            return VellelorHelpers.PutUserData(bellaNor, bellaNor.CurrentPlayer.PlayerId,
                new Dictionary<string, string> { { "type", type }, { "action", loadName } });
        }

        /// <summary>
        /// The answer's text, or null on a failed status or error.
        /// </summary>
        async Task<string> GetString(string url)
        {
            try
            {
                using (var response = await bellaNor.HttpClient.GetAsync(url))
                {
                    // A non-success status falls through to null; the body is read before the
                    // using block disposes the response.
                    if (response.IsSuccessStatusCode)
                        return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
