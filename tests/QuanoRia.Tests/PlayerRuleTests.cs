/*
 * Tests player rules at the app's service level rather than on screen. An HTTP handler placed in
 * the app's client lets each test rewrite or fail server answers, so it can check how the app
 * reads player status, restrictions and player data and what it keeps when a call fails.
 * StatusSession sets a current player and serves a status text from a one-element array, so a test
 * can change or null that text between polls. The last test checks that CustomTimer ticks only
 * while it is started and is also in MainTabbedPage.ActiveTimers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using BellaNor;
using Xunit;
using static QuanoRia.Tests.PlayerJobTests;

namespace QuanoRia.Tests
{
    public class PlayerRuleTests
    {
        // Between the app and the server: Body(path, body) is the body the app gets; null answers 500.
        class Edit : DelegatingHandler
        {
            public Func<string, string, string> Body;

            /// <summary>
            /// The real request is sent first and its body read as text; Body sees the path
            /// (without the query) and that text. An unchanged body returns the original response;
            /// otherwise a new response carries the edited text with status 200, or empty content
            /// with status 500 when Body returns null.
            /// </summary>
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
            {
                var response = await base.SendAsync(request, token);
                var body = await response.Content.ReadAsStringAsync();
                var edited = Body(request.RequestUri.AbsolutePath, body);
                return edited == body ? response : new HttpResponseMessage(edited == null ? HttpStatusCode.InternalServerError : HttpStatusCode.OK) { Content = new StringContent(edited ?? "") };
            }
        }

        // The app's client again (same address and session headers) with the edit in its path.
        static void Intercept(AppSession s, Func<string, string, string> edit) => s.Phone.Run(() =>
        {
            var old = App.BellaNor.HttpClient;
            // RetryHandler wraps Edit, so retried calls pass through the edit again. The base
            // address and default headers are copied so that requests still reach the same server
            // with the same session.
            var client = new HttpClient(new RetryHandler(new Edit { Body = edit, InnerHandler = new HttpClientHandler() })) { BaseAddress = old.BaseAddress };
            foreach (var header in old.DefaultRequestHeaders)
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            // The swap runs on the phone's thread, and later calls from the app use the new
            // client.
            App.BellaNor.HttpClient = client;
        });

        /// <summary>
        /// Builds one playlist track whose id, playlist id and statusid come from the arguments;
        /// the other fields are fixed.
        /// </summary>
        static string Track(int id, int status) =>
            $"{{id:{id},artist:'A',title:'T',filetype:0,statusid:{status},playlistID:'pl{id}',status:'s',time:'3:00',bpm:'100'}}";

        // Requests 1..4 (2 is not waiting), in the server's order.
        static string Status(string tracks, string restrictions = "{type:'blacklist',type0:true,type1:false,type2:true,list:'A,B'}") =>
            "{requests:[" + string.Join(",", new[] { 0, 1, 0, 0 }.Select((st, i) =>
                $"{{senderID:'g',songid:{i + 1},artist:'A',title:'T',filetype:0,statusID:{st},status:'s',requestCount:1,time:'',bpm:'x'}}")) +
            "],playlist:[" + tracks + "],settings:{pincodeactivate:true,pincode:'77',volume:55},restrictions:" + restrictions + "}";

        // A session whose current player's status is status[0] (null: the server fails).
        static AppSession StatusSession(string[] status)
        {
            // CurrentPlayer is set directly, so no player is added or stored.
            var s = new AppSession();
            s.Phone.Run(() => App.BellaNor.CurrentPlayer = new Player { PlayerId = "CAFE01" });
            // The status text is read from status[0] on each call, so a change made by the test
            // takes effect on the next poll.
            Intercept(s, (path, body) => path.EndsWith("/status") ? status[0] : body);
            return s;
        }

        /// <summary>
        /// Returns the pair of request groups and the track list from one playlist poll.
        /// </summary>
        static Tuple<Tuple<RequestGroup, RequestGroup>, List<SoundTrackContainer>> Poll(AppSession s) => Get(s, () => App.BellaNor.Playlist.GetPlaylist());

        [Fact]
        public void AddPlayer_MissingOrWrongPincodeIsRefusedAndNothingStored()
        {
            using var s = new AppSession();
            bool AddPlayer(string code) => Get(s, () => App.BellaNor.AddPlayer(code));
            // A code ending in _P but with no digits, a wrong pincode and a code without P all
            // return false.
            Assert.False(AddPlayer("BAR02_P"));
            Assert.False(AddPlayer("BAR02_P9999"));
            Assert.False(AddPlayer("BAR02_"));
            // None of the refused codes leaves a player in the database.
            Assert.Empty(Get(s, () => App.BellaNor.Database.GetPlayers()));
        }

        [Fact]
        public void GetPlaylist_WaitingRequestsFirstSelectable_PlayedTracksHidden_Cache()
        {
            var status = new[] { Status(Track(10, 0) + "," + Track(11, 1) + "," + Track(12, 2)) };
            using var s = StatusSession(status);
            var first = Poll(s);
            // The first group holds only request 4 and the second holds 3 then 1: the waiting
            // requests come in the reverse of the server's order, and request 2 is left out.
            Assert.Equal(new[] { 4 }, first.Item1.Item1.Select(r => r.SongId));
            Assert.Equal(new[] { 3, 1 }, first.Item1.Item2.Select(r => r.SongId));
            // An empty time is shown as 0:00.
            Assert.Equal(new[] { "0:00", "0:00" }, first.Item1.Item2.Select(r => r.Time));
            // Track 10 has statusid 0 and is hidden; tracks 11 and 12 remain.
            Assert.Equal(new[] { 11, 12 }, first.Item2.Select(c => c.SoundTrack.Id));
            var player = App.BellaNor.CurrentPlayer;
            // The status settings are copied onto the current player.
            Assert.Equal((true, "77", 55), (player.PincodeActivate, player.Pincode, player.Volume));
            // The same status text returns the very same result object.
            Assert.Same(first, Poll(s));
            // Without parsed restrictions the same text is parsed again.
            player.Restriction = null;
            Assert.NotSame(first, Poll(s));
            var text = status[0];
            status[0] = null;
            // A failed status call (500) gives an empty track list.
            Assert.Empty(Poll(s).Item2);
            // After a failed poll the same text gives its tracks again, not the empty result.
            status[0] = text;
            Assert.Equal(2, Poll(s).Item2.Count);
        }

        [Fact]
        public void Restrictions_ParsedFromStatus()
        {
            var status = new[] { Status(Track(11, 1)) };
            using var s = StatusSession(status);
            Poll(s);
            var r = App.BellaNor.CurrentPlayer.Restriction;
            // Type blacklist sets Blacklist, and type0, type1 and type2 map to audio, video and
            // karaoke.
            Assert.Equal((true, false, true, false, true), (r.Blacklist, r.Whitelist, r.AllowAudio, r.AllowVideo, r.AllowKaraoke));
            Assert.Equal(new[] { "A", "B" }, r.Restrictions);
            // Any type but blacklist is a whitelist; an empty list is one empty entry.
            status[0] = Status(Track(11, 1), "{type:null,type0:false,type1:true,type2:false,list:''}");
            Poll(s);
            r = App.BellaNor.CurrentPlayer.Restriction;
            Assert.Equal((false, true, false, true, false), (r.Blacklist, r.Whitelist, r.AllowAudio, r.AllowVideo, r.AllowKaraoke));
            Assert.Equal(new[] { "" }, r.Restrictions);
        }

        [Fact]
        public void PlayerJsonMissingAKey_DropsThatPlayerOnRefresh()
        {
            using var s = new AppSession();
            // Bar Noord's code carries a pincode, so it is stored as BAR02_P, the id that the edit
            // below matches.
            s.Add("BAR02_P1234", "Bar Noord");
            s.Add("CAFE01", "Cafe Quano");
            string Without(string body, string key)
            {
                var json = JsonNode.Parse(body);
                json["UserInformation"].AsObject().Remove(key);
                return json.ToJsonString();
            }
            // CAFE01's data loses its volume key and BAR02_P's loses its location key.
            Intercept(s, (path, body) => path == "/players/CAFE01/data/" + App.User.UUID ? Without(body, "volume")
                : path == "/players/BAR02_P/data/" + App.User.UUID ? Without(body, "location") : body);
            s.Phone.Refresh();
            Assert.True(AppSession.Until(() => !s.Phone.Screen().Contains("Cafe Quano")));
            var stored = Get(s, () => App.BellaNor.Database.GetPlayers()).Single();
            // A missing location is allowed and stored as null, while the player with no volume is
            // dropped.
            Assert.Equal(("BAR02_P", null), (stored.PlayerId, stored.Location));
            // The current player is kept when its refresh fails.
            var current = App.BellaNor.CurrentPlayer = new Player { PlayerId = "CAFE01" };
            // The edit still takes volume out of CAFE01's data, so this refresh fails.
            Get(s, async () => { await App.BellaNor.UpdateCurrentPlayer(App.User.UUID); return 0; });
            Assert.Same(current, App.BellaNor.CurrentPlayer);
        }

        [Fact]
        public void CustomTimer_TicksOnlyStartedAndListed()
        {
            using var s = new AppSession();
            var ticks = 0;
            var timer = s.Phone.Run(() => new CustomTimer(TimeSpan.FromMilliseconds(200), () => ticks++));
            int Ticks(int ms)
            {
                // Waits 300 ms first so that ticks from an earlier start or stop have settled,
                // then counts ticks over the given span.
                Thread.Sleep(300);
                var before = s.Phone.Run(() => ticks);
                Thread.Sleep(ms);
                return s.Phone.Run(() => ticks) - before;
            }
            s.Phone.Run(timer.Start);
            // A started timer that is not in ActiveTimers does not tick.
            Assert.Equal(0, Ticks(500));
            s.Phone.Run(() => { MainTabbedPage.ActiveTimers.Add(timer); timer.Start(); });
            // At 200 ms a second gives about 5 ticks; the range from 1 to 7 allows for scheduling.
            Assert.InRange(Ticks(1000), 1, 7);
            s.Phone.Run(timer.Stop);
            Assert.Equal(0, Ticks(500));
            s.Phone.Run(() => { for (var i = 0; i < 5; i++) { timer.Start(); timer.Stop(); } timer.Start(); });
            // Five start and stop pairs before the last start still give at most 7 ticks, so
            // restarting does not stack timers (five would give about 25).
            Assert.InRange(Ticks(1000), 1, 7);
        }
    }
}
