/*
 * Works against the current player on the server. It posts raw image bytes, then asks the player
 * through its userdata endpoint to fetch the stored file, and it builds preview links. The file
 * name that UploadMedia returns is the value to pass to DownloadMediaToPlayer as file.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BellaNor
{
    /// <summary>
    /// Uploads photos to the current player, hands them to it and builds preview stream links.
    /// </summary>
    public class VellelorMediaController
    {
        BellaNorController bellaNor;

        public VellelorMediaController(BellaNorController parent)
        {
            bellaNor = parent;
        }

        /// <summary>
        /// Posts the image bytes; the answer is the stored file's name.
        /// </summary>
        public async Task<Tuple<bool, string>> UploadMedia(byte[] image)
        {
            try
            {
                using (var response = await bellaNor.HttpClient.PostAsync(
                    String.Format("players/{0}/media", bellaNor.CurrentPlayer.PlayerId), new ByteArrayContent(image)))
                {
                    if (response.IsSuccessStatusCode)
                        return new Tuple<bool, string>(true, await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
            }
            // A failed status and an exception both give (false, null), so callers check Item1
            // before using the name.
            return new Tuple<bool, string>(false, null);
        }

        public async Task<bool> DownloadMediaToPlayer(string file, bool addToPlaylist)
        {
            return await VellelorHelpers.PutUserData(bellaNor, bellaNor.CurrentPlayer.PlayerId, new Dictionary<string, string>
            {
                { "type", "media_download" },
                { "action", file },
                { "playlist", addToPlaylist.ToString() }
            });
        }

        public string GetStreamUrl(int id, int type)
        {
            // Plain concatenation adds no separator: id 12 with type 1 appends "12?type=1"
            // directly to PreviewLocation.
            return bellaNor.CurrentPlayer.PreviewLocation + id + "?type=" + type;
        }
    }
}
