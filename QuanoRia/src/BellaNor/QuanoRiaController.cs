/*
 * Sends remote-control commands to the player named by the parent's CurrentPlayer as form-encoded
 * PUTs to players/{id}/userdata, and reads that player's sound-effect list with a GET. Every call
 * reads bellaNor.HttpClient and CurrentPlayer at the moment it runs, so a later login that
 * replaces the client is picked up by the next command. No login check or wait is made here,
 * unlike the parent's player methods. Each form carries sender and senderid from App.User, and any
 * exception, including one from a null CurrentPlayer, is caught inside the method.
 */
using QuanoRia;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BellaNor
{
    /// <summary>
    /// Sends playback, volume and sound-effect commands to the current player through the parent's
    /// shared HttpClient.
    /// </summary>
    public class QuanoRiaController
    {
        /// <summary>
        /// Parent that owns the shared client and current player; it is only read here, never
        /// reassigned after construction.
        /// </summary>
        BellaNorController bellaNor;

        public QuanoRiaController(BellaNorController parent)
        {
            bellaNor = parent;
        }

        public void Play()
        {
            // Returns as soon as SendControlRequest reaches its first await, because that helper
            // is async void; the PUT finishes later and its outcome cannot be observed.
            SendControlRequest("player_play");
        }

        public void Pause()
        {
            // The server expects the command name "player_pauze" exactly as written.
            SendControlRequest("player_pauze");
        }
        public void Stop()
        {
            SendControlRequest("player_stop");
        }
        public void Next()
        {
            SendControlRequest("player_next");
        }
        /// <summary>
        /// The volume value is sent unchanged, with no range check on the client.
        /// </summary>
        public async void SetVolume(int volume)
        {
            try
            {
                // The volume goes in the action field as its decimal text, so SetVolume(35) posts
                // type=volume and action=35.
                var dict = new KeyValuePair<string, string>[]
                {
                        new KeyValuePair<string, string>("type", "volume"),
                        new KeyValuePair<string, string>("action", volume.ToString()),
                        new KeyValuePair<string, string>("sender", App.User.SenderName),
                        new KeyValuePair<string, string>("senderid", App.User.UUID)
                    };

                var content = new FormUrlEncodedContent(dict);

                // The player id is inserted into the path as given, so an id of "abc" targets
                // players/abc/userdata relative to the client's BaseAddress.
                using (var response = await bellaNor.HttpClient.PutAsync(
                String.Format("players/{0}/userdata", bellaNor.CurrentPlayer.PlayerId), content))
                {
                    if (response.IsSuccessStatusCode)
                    {


                    }
                    else
                    {

                    }
                }
            }
            catch (Exception e)
            {
            }
        }



        /// <summary>
        /// Shared by play, pause, stop and next: only type, sender and senderid are posted, without
        /// an action field.
        /// </summary>
        async void SendControlRequest(String type)
        {
            try
            {
                // Play, pause, stop and next differ only in the type value passed in here.
                var dict = new KeyValuePair<string, string>[]
                {
                        new KeyValuePair<string, string>("type", type),
                        new KeyValuePair<string, string>("sender", App.User.SenderName),
                        new KeyValuePair<string, string>("senderid", App.User.UUID)
                    };


                var content = new FormUrlEncodedContent(dict);

                // Same userdata endpoint as the volume, sound-effect and playlist commands; the
                // type field alone tells the server which command this is.
                using (var response = await bellaNor.HttpClient.PutAsync(
                String.Format("players/{0}/userdata", bellaNor.CurrentPlayer.PlayerId), content))
                {
                    if (response.IsSuccessStatusCode)
                    {     

                    }
                    else
                    {
                   
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns an empty list on a non-success status but null on any exception, so callers must
        /// handle both.
        /// </summary>
        public async Task<List<SoundEffect>> GetSoundEffects()
        {
            try
            {
                List<SoundEffect> soundEffects = new List<SoundEffect>();

                // Unlike the commands, this reads from players/{id}/data/soundeffects with a GET
                // rather than a PUT.
                using (var response = await bellaNor.HttpClient.GetAsync(
                    String.Format("players/{0}/data/soundeffects",
                        bellaNor.CurrentPlayer.PlayerId)))
                {
                    if (response.IsSuccessStatusCode)
                    {

                        using (var responseStream = new StreamReader(await response.Content.ReadAsStreamAsync()))
                        {
                            // The body must be a JSON array; an object or malformed text throws,
                            // and the method then returns null.
                            var json = JArray.Parse(responseStream.ReadToEnd());

                            foreach (var item in json)
                            {
                                // If converting any single item throws, the effects already
                                // collected are discarded and null is returned rather than a
                                // partial list.
                                soundEffects.Add(VellelorHelpers.JsonToSoundEffectItem(item));
                            }

                        }


                    }
                    else
                    {
                    }

                }

                // A successful response holding an empty array also ends here, giving an empty
                // list.
                return soundEffects;
            }
            catch (Exception e)
            {
            }

            return null;
        }


        /// <summary>
        /// The effect is named by the string passed in; outcome is not reported.
        /// </summary>
        public async void PlaySoundEffect(String name)
        {
            try
            {
                // The effect name goes in the action field in the same form layout as the volume
                // command.
                var dict = new KeyValuePair<string, string>[]
                {
                        new KeyValuePair<string, string>("type", "soundeffect"),
                        new KeyValuePair<string, string>("action", name),
                        new KeyValuePair<string, string>("sender", App.User.SenderName),
                        new KeyValuePair<string, string>("senderid", App.User.UUID)
                    };


                var content = new FormUrlEncodedContent(dict);

                using (var response = await bellaNor.HttpClient.PutAsync(
                String.Format("players/{0}/userdata", bellaNor.CurrentPlayer.PlayerId), content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                    }
                    else
                    {
                    }
                }

            }
            catch (Exception e)
            {
            }
        }
    }
}
