/*
 * Holds the shared HTTP session to the music server, the sub-controllers that use it, and the
 * players registered to this app. The constructor builds each sub-controller with a back-reference
 * and then starts Login without awaiting it. Login rebuilds HttpClient and, when the body reads
 * "Login successful", copies the returned cookies into the default headers and sets IsLoggedIn.
 * AddPlayer, GetPlayers and UpdatePlayer share one gate: they start a login only when none has
 * happened or is running, poll isLoggingIn every 250 ms, and give up while IsLoggedIn stays false.
 * Player data fetched from the server is written back through Database.
 */
using QuanoRia;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace BellaNor
{
    public class BellaNorController
    {
        /// <summary>
        /// Replaced on every Login call; the sub-controllers in this document read it through their
        /// bellaNor reference at each request, so they use the current instance.
        /// </summary>
        public HttpClient HttpClient;
         
        /// <summary>
        /// Values of the Set-Cookie response header from the last successful login, copied into the
        /// default request headers.
        /// </summary>
        IEnumerable<string> cookieHeader;

        public bool IsLoggedIn;
        /// <summary>
        /// True while a Login call is running; the gated methods poll it instead of starting a
        /// second login.
        /// </summary>
        bool isLoggingIn = false;
        /// <summary>
        /// Once true, the login gate in AddPlayer, GetPlayers and UpdatePlayer no longer starts a
        /// login by itself; those methods then rely on IsLoggedIn alone.
        /// </summary>
        bool cookiesSet = false;

        public Player CurrentPlayer;
        public List<Player> Players;

        public VellelorDatabaseController Database;
        public QuanoRiaController Remote;
        public VellelorPlaylistController Playlist;
        public VellelorMediaController Media;
        public VellelorListsController Lists;
        public VellelorSettingsController Settings;

        public BellaNorController()
        {
            this.Database = new VellelorDatabaseController(this);
            this.Remote = new QuanoRiaController(this);
            this.Playlist = new VellelorPlaylistController(this);
            this.Media = new VellelorMediaController(this);
            this.Lists = new VellelorListsController(this);
            this.Settings = new VellelorSettingsController(this);

            // Not awaited: the constructor normally returns with isLoggingIn already true, and the
            // gated methods wait for this login to finish.
            Login();
        }

        void InitializeHttpClient()
        {
            // Requests pass through RetryHandler wrapped around the platform handler from
            // App.DeviceTools, resolve relative paths such as "user/login" against
            // VellelorConstants.BaseUrl, and time out after 30 seconds.
            HttpClient = new HttpClient(new RetryHandler(App.DeviceTools.GetHttpMessageHandler()))
            {            
                BaseAddress = new Uri(VellelorConstants.BaseUrl),
                Timeout = TimeSpan.FromSeconds(30)
            };         

            // Sends a fixed Host header instead of the one derived from BaseAddress.
            HttpClient.DefaultRequestHeaders.Host = "musicserver.example";
            HttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // On the freshly built client both headers are unset. As a result, no-cache and an
            // If-Modified-Since of the login moment go with every later request until the next
            // Login.
            if (HttpClient.DefaultRequestHeaders.CacheControl == null)
            {
                HttpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() { NoCache = true };
            }
            if (!HttpClient.DefaultRequestHeaders.IfModifiedSince.HasValue)
            {
                HttpClient.DefaultRequestHeaders.IfModifiedSince = new DateTimeOffset(DateTime.Now);
            }
        }


        public async Task<bool> Login()
        {
            // Reset before the client is replaced so the waiting loops in the gated methods keep
            // polling until this attempt ends, instead of going ahead with the old session.
            IsLoggedIn = false;
            isLoggingIn = true;

            try
            {
                InitializeHttpClient();

                var dict = new KeyValuePair<string, string>[]
                {
                        new KeyValuePair<string, string>("u", App.User.Name),
                        new KeyValuePair<string, string>("p", App.User.Password)
                };

                var content = new FormUrlEncodedContent(dict);

                // Credentials go as form fields u and p. Success needs both a 2xx status and a
                // body of exactly "Login successful"; anything else leaves IsLoggedIn false.
                using (var response = await HttpClient.PostAsync("user/login", content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        var responsestring = await response.Content.ReadAsStringAsync();

                        if (responsestring == "Login successful")
                        {
                            response.Headers.TryGetValues("Set-Cookie", out cookieHeader);
                            // The cookie values are stored under the name Set-Cookie in the
                            // default headers, so every later request on this client carries them.
                            HttpClient.DefaultRequestHeaders.Add("Set-Cookie", cookieHeader);
                            cookiesSet = true;

                            IsLoggedIn = true;
                        }
                    }

                }
            }
            catch (Exception) { }

            // Any exception, including a timeout, also ends here with IsLoggedIn false. The flag
            // is cleared last so waiters read the final IsLoggedIn.
            isLoggingIn = false;
            return IsLoggedIn;
        }

        /// <summary>
        /// Registers a player code with the server and, on an "OK" body, stores it through
        /// Database.AddPlayer, whose result becomes the return value. A code such as "ABC_X1234"
        /// yields pincode "1234", which is sent as a form field. The code and pincode then go
        /// through RemoveFromEnd, and the result is used as the player id in the URL.
        /// </summary>
        public async Task<Boolean> AddPlayer(String code)
        {
            try
            {
                // Starts a login only when none has succeeded, none is running and no cookies were
                // ever set; if that login fails, the method returns false at once.
                if (!IsLoggedIn && !cookiesSet && !isLoggingIn && !await Login())
                {
                    return false;
                }

                // Waits in 250 ms steps for a login started elsewhere, such as the constructor's.
                // The loop itself has no cap; it ends when Login clears isLoggingIn.
                while (!IsLoggedIn && isLoggingIn)
                {
                    await Task.Delay(250);// wait till logged in
                }

                // Also covers the case where cookies were set earlier but the latest login failed,
                // since the gate above then skips logging in.
                if (!IsLoggedIn)
                {
                    return false;
                }
                               

                var dict = new List<KeyValuePair<string, string>>() {
                        new KeyValuePair<string, string>("type", "add_unit"),
                        new KeyValuePair<string, string>("sender", App.User.SenderName),
                        new KeyValuePair<string, string>("senderid", App.User.UUID)
                    };

                
                String pincode = GetPincode(code);
                if (!String.IsNullOrEmpty(pincode))
                {
                    dict.Add(new KeyValuePair<string, string>("pincode", pincode));
                    code = code.RemoveFromEnd(pincode);
                }


                var content = new FormUrlEncodedContent(dict);
                using (var response = await HttpClient.PutAsync(String.Format("players/{0}/userdata", code), content))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        if ((await response.Content.ReadAsStringAsync()).Equals("OK"))
                        {
                           return await Database.AddPlayer(new Player() { PlayerId = code });
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return false;
        }

        /// <summary>
        /// Refreshes every player stored in Database from the server for the given device and
        /// returns the refreshed list. Returns null when not logged in, on an outer error, or when
        /// any request failed to connect.
        /// </summary>
        public async Task<List<Player>> GetPlayers(String deviceId)
        {
            try
            {
                if (!IsLoggedIn && !cookiesSet && !isLoggingIn && !await Login())
                {
                    return null;
                }

                while (!IsLoggedIn && isLoggingIn)
                {
                    await Task.Delay(250);// wait till logged in
                }

                if (!IsLoggedIn)
                {
                    return null;
                }

                List<Player> updatedPlayers = new List<Player>();
                List<Player> players = await Database.GetPlayers();
                Boolean connectionFailed = false;

                // Each player is fetched on its own. A failure other than a connection failure
                // just leaves that player out: three stored players with one 404 yield a list of
                // two.
                foreach (Player player in players)
                {
                    try
                    {
                        using (var response = await HttpClient.GetAsync(String.Format("players/{0}/data/{1}", player.PlayerId, deviceId)))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                using (var responseStream = new StreamReader(await response.Content.ReadAsStreamAsync()))
                                {
                                    JObject json = JObject.Parse(responseStream.ReadToEnd());
                                    updatedPlayers.Add(new Player(json));
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Connection failures are recognised only by the text ConnectFailure in
                        // the exception message.
                        if (e.Message.Contains("ConnectFailure"))
                        {
                            connectionFailed = true;
                        }
                    }

                }

                // One failed connection discards the whole result, so the database is not updated
                // with a partial list.
                if (connectionFailed)
                {
                    return null;
                }

                await Database.UpdatePlayers(updatedPlayers);
                return updatedPlayers;
            }
            catch (Exception e)
            {
            }
            return null;
        }



        /// <summary>
        /// CurrentPlayer must be set, because it is dereferenced outside any try. A null result
        /// from UpdatePlayer leaves the previous CurrentPlayer in place.
        /// </summary>
        public async Task UpdateCurrentPlayer(string deviceId)
        {
            var player = await UpdatePlayer(CurrentPlayer.PlayerId, deviceId);

            if (player != null)
                CurrentPlayer = player;
        }


        /// <summary>
        /// Fetches one player's data for the device, saves it with Database.UpdatePlayer and
        /// returns the new Player. Returns null if not logged in, if playerId is null or empty, on
        /// a non-2xx status, or on any exception.
        /// </summary>
        public async Task<Player> UpdatePlayer(string playerId, string deviceId)
        {
            try
            {
                if (!IsLoggedIn && !cookiesSet && !isLoggingIn &&  !await Login())
                {
                    return null;
                }

                while(!IsLoggedIn && isLoggingIn)
                {
                    await Task.Delay(250);// wait till logged in
                }
                
            
                if(!IsLoggedIn || string.IsNullOrEmpty(playerId))
                {
                    return null;
                }

                try
                {
                    using (var response = await HttpClient.GetAsync(String.Format("players/{0}/data/{1}", playerId, deviceId)))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            using (var responseStream = new StreamReader(await response.Content.ReadAsStreamAsync()))
                            {
                                JObject json = JObject.Parse(responseStream.ReadToEnd());
                                Player player = new Player(json);

                                await Database.UpdatePlayer(player);

                                return player;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }
            }
            catch (Exception e)
            {
               
            }
            return null;
        }

        /// <summary>
        /// Sends the app version as the action of an app_version message. Makes no login check,
        /// ignores the response and swallows every exception.
        /// </summary>
        public async Task SendAppVersionToPlayer(string playerId)
        {
            try
            {
                var dict = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("type", "app_version"),
                    new KeyValuePair<string, string>("action", VellelorConstants.AppVersion),
                    new KeyValuePair<string, string>("sender", App.User.SenderName),
                    new KeyValuePair<string, string>("senderid", App.User.UUID)
                };

                var content = new FormUrlEncodedContent(dict);

                using (var response = await HttpClient.PutAsync(String.Format("players/{0}/userdata", playerId), content))
                {

                }	
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the text after the last underscore minus its first character, or null when there
        /// is no underscore. A code ending in "_X" gives an empty string, which AddPlayer treats as
        /// no pincode. A code ending in "_" makes Substring throw, which AddPlayer catches and
        /// reports as false.
        /// </summary>
        string GetPincode(string code)
        {
            if (!code.Contains("_"))
            {
                return null;
            }
            else
            {
                return code.Split('_').LastOrDefault().Substring(1);
            }
        }

    }
}
