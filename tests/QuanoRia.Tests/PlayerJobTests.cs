/*
 * Runs player jobs through the simulated phone: adding and deleting players, picking one with or
 * without importing lists, offline players, program lists, playlist editing and controls, and
 * sound effects. Each test acts on screen and then checks the result on the server (Status, Queue,
 * ServerGet), in the local database, or in the app's static state. Get runs an app task on the
 * phone's thread and blocks for its result; PlayerRuleTests reuses it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BellaNor;
using QuanoRia.Helpers;
using Xunit;

namespace QuanoRia.Tests
{
    public class PlayerJobTests
    {
        /// <summary>
        /// The call is started by Run and awaited with Result, so the test thread blocks until the
        /// task ends.
        /// </summary>
        internal static T Get<T>(AppSession s, Func<Task<T>> call) => s.Phone.Run(call).Result;

        /// <summary>
        /// Reads one key of the settings object in the server's status and returns it as text, for
        /// example "70" for the volume.
        /// </summary>
        static string Setting(AppSession s, string key) => s.Status()["settings"][key].ToString();

        [Fact]
        public void AddPlayerWithAndWithoutPincode_WrongCodeAlerts()
        {
            using var s = new AppSession();
            // A code such as BAR02_P1234 carries a pincode; CAFE01 has none.
            s.Add("BAR02_P1234", "Bar Noord");
            s.Add("CAFE01", "Cafe Quano");
            Assert.Contains("- Bar Noord", s.Phone.Screen());
            s.AddPlayer("NOPE99");
            // An unknown code adds nothing and raises this alert.
            Assert.Contains("alert: Player not added | The player could not be added. Check the code and try again. [OK]", s.Phone.Lines);
        }

        [Fact]
        public void DeletePlayer()
        {
            using var s = new AppSession();
            s.Add("CAFE01", "Cafe Quano");
            // Answering No to the confirmation leaves the player on the list.
            s.Phone.Answer("No");
            s.Phone.Tap("Delete", "Cafe Quano");
            Assert.Contains("- Cafe Quano", s.Phone.Screen());
            s.Phone.Answer("Yes");
            s.Phone.Tap("Delete", "Cafe Quano");
            Assert.True(AppSession.Until(() => !s.Phone.Screen().Contains("Cafe Quano")));
            // After a restart the player is still gone, so the delete was stored and not only
            // taken off the page.
            s.Start();
            Assert.DoesNotContain("Cafe Quano", s.Phone.Screen());
        }

        [Fact]
        public void PickPlayer_ImportYes_ShowsTabs()
        {
            using var s = new AppSession();
            s.Pick(importAnswer: "Yes");
            // The stars mark the selected tab, so Playlist is open after the pick.
            Assert.True(s.Phone.WaitFor("tabs: Program lists | All lists | *Playlist* | Requests | Add media"));
            Assert.Equal(VellelorConstants.AppVersion, Setting(s, "appversion"));
            // The picked player's region decides the database file; CAFE01 uses the NL file.
            Assert.True(File.Exists(Path.Combine(s.DataDir, "soundtracks_NL.db3")));
            Assert.Equal(VellelorConstants.DatabaseVersion, SettingsHelpers.DatabaseVersion);
            Assert.NotNull(Get(s, () => App.BellaNor.Database.GetFavoriteList(1)));
            Assert.Equal("101,105,110", Get(s, () => App.BellaNor.Database.GetFavoriteList("Mixtape from the bar")).SongIndexes);
            // Once the import is done the server's import list for this user is empty.
            Assert.Empty(s.ServerGet("players/CAFE01/data/importlists/" + App.User.UUID).AsArray());
            s.Phone.Tap("All lists");
            Assert.True(s.Phone.WaitFor("- Public lists"));
        }

        [Fact]
        public void ImportLaterAsksAgain_NoDeclines()
        {
            using var s = new AppSession();
            s.Pick();
            Assert.True(s.Phone.WaitFor("*Playlist*"));
            // The first pick did not import, so after a restart picking the player asks again; the
            // No answer is shown after "->" in the sheet's line.
            s.Start();
            s.Phone.Answer("No");
            s.Phone.Tap("Cafe Quano");
            Assert.True(s.Phone.WaitFor("*Playlist*"));
            Assert.Contains("sheet: 1 lists are ready to import. Import them now? [Yes/No/Later] -> No", s.Phone.Lines);
            // Saying No also clears the server's import list, so the list is not stored locally
            // either.
            Assert.Empty(s.ServerGet("players/CAFE01/data/importlists/" + App.User.UUID).AsArray());
            Assert.Null(Get(s, () => App.BellaNor.Database.GetFavoriteList("Mixtape from the bar")));
        }

        [Fact]
        public void OfflinePlayerGetsAllListsOnly()
        {
            using var s = new AppSession();
            s.Pick("HALL04", "Hall Zuid", null);
            // The newline right after the tab shows that All lists is the only tab.
            Assert.True(s.Phone.WaitFor("tabs: *All lists*" + Environment.NewLine));
            Assert.Contains("alert: Notice | This player is offline. [OK]", s.Phone.Lines);
        }

        [Fact]
        public void ProgramLists_SubLists_AddAndReplace()
        {
            using var s = new AppSession();
            s.Pick();
            s.Phone.Tap("Program lists");
            Assert.True(s.Phone.WaitFor("- Evening"));
            s.Phone.Tap("Morning");
            s.Phone.Tap("Weekend");
            s.Phone.Answer("Add to playlist");
            s.Phone.Tap("Brunch");
            // Add to playlist appends Brunch's songs 105,107,110 after the queue.
            Assert.True(AppSession.Until(() => s.Queue() == "104,106,108,112,105,107,110"));
            s.Phone.Back();
            s.Phone.Back();
            s.Phone.Tap("Evening");
            s.Phone.Answer("Replace playlist");
            s.Phone.Tap("Dinner");
            // Replace playlist drops the queue and loads only Dinner's 102,105,110.
            Assert.True(AppSession.Until(() => s.Queue() == "102,105,110"));
            // Walk goes through every node of the program lists; only dinner is marked loaded.
            Assert.Equal(new[] { "dinner" }, AppSession.Walk(s.ServerGet("players/CAFE01/data/proglists")).Where(n => (bool)n["Color"]).Select(n => (string)n["LoadName"]));
        }

        [Fact]
        public void PlaylistTab_EditsControlsVolumeRequests()
        {
            using var s = new AppSession();
            s.Pick();
            Assert.True(s.Phone.WaitFor("Queued | Live at the Harbour"));
            // Sets the sheet's action, taps the song, and waits for the server queue to reach the
            // expected order, printing the actual queue if it never does.
            void Act(string title, string action, string queue)
            {
                s.Phone.Answer(action);
                s.Phone.Tap(title);
                Assert.True(AppSession.Until(() => s.Queue() == queue), action + ": " + s.Queue());
            }
            Act("Lights Out", "Move up", "104,108,106,112");
            Act("Lights Out", "Move down", "104,106,108,112");
            Act("Live at the Harbour", "Play next", "104,112,106,108");
            Act("Northbound", "Delete", "104,112,108");
            // Each button has to lead to its state in the server's settings before the next button
            // is tapped.
            foreach (var (button, state) in new[] { ("Pause", "Paused"), ("Stop", "Stopped"), ("Play", "Playing") })
            {
                s.Phone.Tap(button);
                Assert.True(AppSession.Until(() => Setting(s, "state") == state), button);
            }
            s.Phone.Tap("Next");
            // Next drops the current 104, leaving 112,108.
            Assert.True(AppSession.Until(() => s.Queue() == "112,108"));
            s.Phone.Type("slVolume", "70");
            Assert.True(AppSession.Until(() => Setting(s, "volume") == "70"));
            // The request lists are statics, so they are read on the phone's thread; each holds
            // one song here.
            Assert.Equal((105, 109), s.Phone.Run(() => (Requests.RequestList.Single().SongId, Requests.RequestQueueList.Single().SongId)));
        }

        [Fact]
        public void SoundEffects()
        {
            using var s = new AppSession();
            s.Pick();
            s.Phone.Tap("Sound effects");
            Assert.True(s.Phone.WaitFor("- Drums"));
            s.Phone.Tap("Horns");
            s.Phone.Tap("Air horn");
            Assert.Contains("toast: Playing Air horn", s.Phone.Lines);
            // The toast shows at once, but the server's sound effect setting is awaited.
            Assert.True(AppSession.Until(() => Setting(s, "soundeffect") == "airhorn"));
        }
    }
}
