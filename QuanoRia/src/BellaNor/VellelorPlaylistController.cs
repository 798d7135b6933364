/*
 * Reads a player's request queue and playlist from the server and sends playlist and request
 * commands back to it, always for bellaNor.CurrentPlayer and over the parent's HttpClient.
 * GetPlaylist parses the status JSON into two request groups and a list of track containers. As
 * side effects it updates the current player's settings and restrictions. It caches both the raw
 * body and the result, so an unchanged body is returned without parsing. The command methods post
 * form data with type, action, sender and senderid to the player's userdata endpoint and discard
 * the outcome.
 */
using QuanoRia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace BellaNor
{
    public class VellelorPlaylistController
    {
        BellaNorController bellaNor;
        /// <summary>
        /// Body of the last status response parsed to the end without error; compared with each new
        /// body to decide whether cachedPlayList can be reused.
        /// </summary>
        String cachedPlayListResponseString;
        /// <summary>
        /// Last tuple GetPlaylist returned, including empty or partial ones after errors; reused
        /// only while cachedPlayListResponseString matches.
        /// </summary>
        Tuple<Tuple<RequestGroup, RequestGroup>, List<SoundTrackContainer>> cachedPlayList;

        public VellelorPlaylistController(BellaNorController parent)
        {
            bellaNor = parent;
        }

        /// <summary>
        /// Returns the selectable and queued request groups paired with the playlist. CurrentPlayer
        /// is dereferenced inside the try, so a null player ends in the catch and an empty result.
        /// </summary>
        public async Task<Tuple<Tuple<RequestGroup, RequestGroup>, List<SoundTrackContainer>>> GetPlaylist()
        {
            var requests = new RequestGroup(QuanoRia.Resources.AppResources.RequestsSelectable);
            var requestsInQueue = new RequestGroup(QuanoRia.Resources.AppResources.RequestsInQueue);
            var playlist = new List<SoundTrackContainer>();

            try
            {
                using (var response = await bellaNor.HttpClient.GetAsync(
                String.Format("players/{0}/data/status",
                    bellaNor.CurrentPlayer.PlayerId)))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();

                        // The cache is used only when the body is identical, a previous result
                        // exists and the current player still has a Restriction. A null
                        // Restriction forces a full parse so SetRestrictions runs again. Settings
                        // are not reapplied on a cache hit.
                        if (responseString.Equals(cachedPlayListResponseString) && cachedPlayList != null && bellaNor.CurrentPlayer.Restriction != null)
                        {
                            return cachedPlayList;
                        }

                        // A missing key or a value that cannot be cast throws here or below,
                        // ending in the catch with whatever was collected so far.
                        var json = Newtonsoft.Json.Linq.JObject.Parse(responseString);

                        //request list
                        foreach (var request in json["requests"].Reverse())
                        {
                            // Requests are walked in reverse JSON order. An empty time becomes
                            // "0:00", and a bpm that does not parse becomes 0.
                            var timeText = (String)request["time"];

                            var bpm = (String)request["bpm"];
                            int bpmInt = 0;
                            int.TryParse(bpm, out bpmInt);

                            var req = new Request()
                            {
                                SenderId = (String)request["senderID"],
                                SongId = (int)request["songid"],
                                Artist = (String)request["artist"],
                                Title = (String)request["title"],
                                Type = (int)request["filetype"],
                                Status = (int)request["statusID"],
                                StatusText = (String)request["status"],
                                RequestCount = (int)request["requestCount"],
                                Time = String.IsNullOrEmpty(timeText) ? "0:00" : timeText,
                                BPM = bpmInt
                            };


                            // Only requests with status 0 are kept. The first one met in reversed
                            // order becomes the single selectable request, and every later one
                            // goes to the queue: statuses 0, 2, 0, 0 give one selectable, two
                            // queued, and the 2 is dropped.
                            if (req.Status.Equals(0))
                            {
                                if (requests.Count == 0)
                                {
                                    requests.Add(req);
                                }
                                else
                                {
                                    requestsInQueue.Add(req);
                                }
                            }

                        }

                        //playlist
                        foreach (var track in json["playlist"])
                        {
                            var timeText = (String)track["time"];
                            var bpm = (String)track["bpm"];

                            int bpmInt = 0;
                            int.TryParse(bpm, out bpmInt);

                            var soundTrack = new SoundTrack
                            {
                                Id = (int)track["id"],
                                Artist = (String)track["artist"],
                                Title = (String)track["title"],
                                Type = (int)track["filetype"],
                                Status = (int)track["statusid"],
                                PlaylistId = (String)track["playlistID"],
                                StatusText = (String)track["status"],
                                Time = String.IsNullOrEmpty(timeText) ? "0:00" : timeText,
                                BPM = bpmInt,
                              
                            };

                            // Tracks with status 0 are left out of the playlist.
                            if (soundTrack.Status != 0)
                            {
                                playlist.Add(new SoundTrackContainer(soundTrack, SoundTrackContainer.TrackType.Playlist));
                            }          
                        }

                        // Settings are optional, but when present all three values are copied onto
                        // CurrentPlayer, and each must be castable.
                        var settings = json["settings"];
                        if (settings != null)
                        {
                            bellaNor.CurrentPlayer.PincodeActivate = (Boolean)settings["pincodeactivate"];
                            bellaNor.CurrentPlayer.Pincode = (String)settings["pincode"];
                            bellaNor.CurrentPlayer.Volume = (int)settings["volume"];
                        }

                        // A missing restrictions key makes SetRestrictions throw, which resets the
                        // cache in the catch.
                        SetRestrictions(json["restrictions"]);

                        // Stored only after every step above succeeded, so a partial parse is
                        // never matched later.
                        cachedPlayListResponseString = responseString;
                    }
                    else
                        cachedPlayListResponseString = null;

                }
            }
            catch (Exception e)
            {
                // Both caches are reset, but the return below still assigns a new tuple holding
                // the items gathered before the failure.
                cachedPlayListResponseString = null;
                cachedPlayList = null;
            }
            // Every path that reaches here replaces cachedPlayList, so a non-2xx response caches
            // and returns empty groups and an empty playlist.
            return cachedPlayList = new Tuple<Tuple<RequestGroup, RequestGroup>, List<SoundTrackContainer>>(
                   new Tuple<RequestGroup, RequestGroup>(requests, requestsInQueue), playlist);

        }

        /// <summary>
        /// Builds a new Restriction from the token and puts it on CurrentPlayer. Any type other
        /// than "blacklist", including a missing one, means whitelist. type0, type1 and type2 set
        /// the audio, video and karaoke flags. The list value is split on commas as text: "12,15"
        /// gives two entries, while an empty string gives one empty entry.
        /// </summary>
        private void SetRestrictions(Newtonsoft.Json.Linq.JToken restrictions)
        {
            Restriction restriction = new Restriction();

            if ((String)restrictions["type"] == "blacklist")
            {
                restriction.Blacklist = true;
                restriction.Whitelist = false;
            }
            else
            {
                restriction.Blacklist = false;
                restriction.Whitelist = true;
            }

            restriction.AllowAudio = (bool)restrictions["type0"];
            restriction.AllowVideo = (bool)restrictions["type1"];
            restriction.AllowKaraoke = (bool)restrictions["type2"];

            restriction.Restrictions = restrictions["list"].ToString().Split(',').ToList();

            bellaNor.CurrentPlayer.Restriction = restriction;
        }

        public void PlayNext(SoundTrack soundTrack)
        {
            // Uses PlaylistId when set and falls back to the track Id; MoveUp, MoveDown and Delete
            // send PlaylistId as it is.
            SendSoundTrackRequest("playlist_playnext", String.IsNullOrEmpty(soundTrack.PlaylistId) ? soundTrack.Id.ToString() : soundTrack.PlaylistId);
        }
        public void MoveUp(SoundTrack soundTrack)
        {
            SendSoundTrackRequest("playlist_move_up", soundTrack.PlaylistId);
        }
        public void MoveDown(SoundTrack soundTrack)
        {
            SendSoundTrackRequest("playlist_move_down", soundTrack.PlaylistId);
        }
        public void Delete(SoundTrack soundTrack)
        {
            SendSoundTrackRequest("playlist_delete", soundTrack.PlaylistId);
        }

        /// <summary>
        /// Callers cannot await this method, and status codes and exceptions are ignored, so they
        /// get no signal of success or failure.
        /// </summary>
        async void SendSoundTrackRequest(string type, string playlistId)
        {
            try
            {
                var dict = new KeyValuePair<string, string>[]
                {
                        new KeyValuePair<string, string>("type", type),
                        new KeyValuePair<string, string>("action", playlistId),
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

        /// <summary>
        /// approved is sent as its .NET string form, "True" or "False". As with
        /// SendSoundTrackRequest, the outcome is not reported.
        /// </summary>
        public async void ApproveRequest(Request request, Boolean approved)
        {
            try
            {
                var dict = new KeyValuePair<string, string>[]
                {
                        new KeyValuePair<string, string>("type", "accept_request"),
                        new KeyValuePair<string, string>("songid", request.SongId.ToString()),
                        new KeyValuePair<string, string>("action", approved.ToString()),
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
