/*
 * Shared helpers. They turn JSON tokens into player objects by property name, keep a favourite
 * list's PlayTime in step with tracks added or removed, and send a form to a player's userdata
 * endpoint. Adding and subtracting parse each track's Time the same way, so adding and then
 * subtracting the same track leaves PlayTime unchanged.
 */
using QuanoRia;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BellaNor
{
    public static class VellelorHelpers
    {
        // JSON keys are the property names.
        public static PlayerMenuItem JsonToPlayerMenuItem(JToken token)
        {
            return token.ToObject<PlayerMenuItem>();
        }

        public static PlayerPopup JsonToPlayerPopup(JToken token)
        {
            return token.ToObject<PlayerPopup>();
        }

        public static SoundEffect JsonToSoundEffectItem(JToken token)
        {
            return token.ToObject<SoundEffect>();
        }

        /// <summary>
        /// Only PlayTime changes; SongCount is left to the caller.
        /// </summary>
        public static void AddSoundTrackPlayTimeToList(FavoriteList list, SoundTrack track)
        {
            // A Time that does not parse adds nothing.
            list.PlayTime += ParseTime(track.Time);
        }

        public static void AddSoundTrackPlayTimeToList(FavoriteList list, List<SoundTrack> tracks)
        {
            foreach (var track in tracks)
                AddSoundTrackPlayTimeToList(list, track);
        }

        public static void SubtractSoundTrackPlayTimeToList(FavoriteList list, SoundTrack track)
        {
            list.PlayTime -= ParseTime(track.Time);
        }

        /// <summary>
        /// "m:ss" or "h:mm:ss"; anything else counts as no time.
        /// </summary>
        static TimeSpan ParseTime(string time)
        {
            int seconds = 0;
            // A null or empty time splits into one empty part, which fails to parse and gives
            // zero, as does any non-numeric part.
            foreach (var part in (time ?? "").Split(':'))
            {
                int value;
                if (!int.TryParse(part, out value))
                    return TimeSpan.Zero;
                // Each earlier part is multiplied by 60: "1:02:03" gives (1*60+2)*60+3 = 3723
                // seconds and "4:05" gives 245.
                seconds = seconds * 60 + value;
            }
            return TimeSpan.FromSeconds(seconds);
        }

        /// <summary>
        /// PUT players/{id}/userdata with the form plus sender and senderid; true on a success status.
        /// </summary>
        internal static async Task<bool> PutUserData(BellaNorController bellaNor, string playerId, Dictionary<string, string> form)
        {
            try
            {
                // These two keys are written into the caller's dictionary, overwriting any sender
                // or senderid it already held.
                form["sender"] = App.User.SenderName;
                form["senderid"] = App.User.UUID;

                // The path is relative, so the HttpClient's BaseAddress completes it; the response
                // is disposed once its status is read.
                using (var response = await bellaNor.HttpClient.PutAsync(
                    String.Format("players/{0}/userdata", playerId), new FormUrlEncodedContent(form)))
                {
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                // Network errors and a null App.User both end here as false.
                return false;
            }
        }
    }
}
