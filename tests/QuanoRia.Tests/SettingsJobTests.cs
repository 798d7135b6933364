/*
 * Runs the settings pages: every item type, check lists with lower and upper limits, a radio
 * player that shows only settings, the menu's About and Back to players, and the stored database
 * names. Item fetches the player's menu from the server as the app receives it and finds an item
 * by type, so each edit can be checked by the value the server kept. Beside reads the screen line
 * just below a label, where the page prints a switch state or a list value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using QuanoRia.Helpers;
using Xunit;

namespace QuanoRia.Tests
{
    public class SettingsJobTests
    {
        // A menu item as the server hands the player's menu to the app.
        static JsonNode Item(AppSession s, string player, string type)
        {
            // The user id is read on the phone's thread, and it selects this user's data for the
            // player.
            var uuid = s.Phone.Run(() => App.User.UUID);
            // Walk covers nested menu items, so an item inside a category such as Player is found
            // too.
            return AppSession.Walk(s.ServerGet($"players/{player}/data/{uuid}")["Menu"]).First(n => (string)n["Type"] == type);
        }

        static void OpenSettings(AppSession s)
        {
            s.Pick();
            s.Phone.Tap("Menu");
            s.Phone.Tap("Settings");
        }

        // What the page shows beside a label (a switch's "(on)"/"(off)", a list's value).
        static string Beside(AppSession s, string label)
        {
            var lines = s.Phone.Screen().Split(Environment.NewLine).ToList();
            // The value is printed on the line right below its label.
            return lines[lines.IndexOf(label) + 1];
        }

        [Fact]
        public void SettingsSendEveryItemTypeAndCloseKeepsTheMenu()
        {
            using var s = new AppSession();
            OpenSettings(s);
            var p = s.Phone;
            p.Type("Allow karaoke", "on");
            // The answer is set before tapping Restriction mode, which opens the choice.
            p.Answer("whitelist");
            p.Tap("Restriction mode");
            p.Type("Blocked artists", "Echo Parade");
            p.Type("Requests per guest", "5");
            p.Tap("Genres played");
            p.Type("Rock", "on");
            p.Back();
            p.Tap("Player");
            Assert.Contains("== Player ==", p.Screen());
            p.Type("Volume", "55");
            p.Settle(TimeSpan.FromSeconds(1));
            p.Tap("Skip song");
            p.Back();
            p.Tap("Close");

            // Each item type keeps its value in its own field: a switch in ValueType1, a number in
            // ValueType2, text in ValueType3, a choice in ValueType7 and a check list in
            // ValueType8.
            Assert.True((bool)Item(s, "CAFE01", "type2")["ValueType1"]);
            Assert.Equal(1, (int)Item(s, "CAFE01", "restrictiontype")["ValueType7"]["whitelist"]);
            Assert.Equal("Echo Parade", (string)Item(s, "CAFE01", "restrictionlist")["ValueType3"]);
            Assert.Equal("5", (string)Item(s, "CAFE01", "maxrequests")["ValueType3"]);
            Assert.Equal(1, (int)Item(s, "CAFE01", "genres")["ValueType8"]["Rock"]);
            Assert.Equal(55, (int)Item(s, "CAFE01", "volume")["ValueType2"]);
            // Skip song marks the first playlist track as Played.
            Assert.Equal("Played", (string)s.Status()["playlist"][0]["status"]);

            // Close puts the edited menu back into the current player and leaves the settings.
            var kept = p.Run(() => App.BellaNor.CurrentPlayer.GetMenuItems());
            Assert.True(kept.First(i => i.Type == "type2").ValueType1);
            Assert.Equal(55, kept.First(i => i.DisplayName == "Player").SubItems.First(i => i.Type == "volume").ValueType2);
            Assert.DoesNotContain("== Settings ==", p.Screen());
        }

        [Fact]
        public void CheckListPageRefusesBelowMinimumAndAboveMaximum()
        {
            using var s = new AppSession();
            OpenSettings(s);
            var p = s.Phone;
            p.Tap("Genres played");
            p.Type("Rock", "on");
            p.Type("Jazz", "on");
            // Rock brings the count to three with Pop and Dance, so Jazz goes over the maximum and
            // stays off.
            Assert.Contains("alert: Limit | Select at most 3 [OK]", p.Lines);
            Assert.Equal("(off)", Beside(s, "Jazz"));
            p.Type("Pop", "off");
            p.Type("Dance", "off");
            p.Type("Rock", "off");
            // With only Rock left, turning it off would go below one, so the alert shows and Rock
            // stays on.
            Assert.Contains("alert: Limit | Select at least 1 [OK]", p.Lines);
            Assert.Equal("(on)", Beside(s, "Rock"));
            p.Back();

            // The list's row shows how many are selected.
            Assert.Equal("1", Beside(s, "Genres played"));
            var genres = Item(s, "CAFE01", "genres")["ValueType8"];
            Assert.Equal(new[] { 0, 0, 1, 0 }, new[] { "Pop", "Dance", "Rock", "Jazz" }.Select(g => (int)genres[g]));
        }

        [Fact]
        public void RadioPlayerShowsSettingsAloneAndItsBackAsksToExit()
        {
            using var s = new AppSession();
            s.AddPlayer("RADIO03");
            var p = s.Phone;
            p.Tap("Radio Ria");
            var screen = p.Screen();
            Assert.Contains("== Settings ==", screen);
            Assert.Contains("Allow audio", screen);
            // No tabs are shown, so the settings page stands alone.
            Assert.DoesNotContain("tabs:", screen);

            // Coming back from a category keeps the page as it is: no second load.
            p.Tap("Player");
            // The number of loading lines is counted before going back so that any new load would
            // show as a rise.
            var loads = p.Lines.Count(l => l == "loading: Loading...");
            p.Back();
            Assert.Contains("Allow audio", p.Screen());
            Assert.Equal(loads, p.Lines.Count(l => l == "loading: Loading..."));

            p.Answer("No");
            p.Back();
            // The Exit alert's line ends with the answer given, here No, and the page stays.
            Assert.Contains(p.Lines, l => l.StartsWith("alert: Exit |") && l.EndsWith("-> No"));
            Assert.Contains("Allow audio", p.Screen());

            p.Tap("Close");
            // Close from this page goes back to the player list.
            Assert.Contains("Choose a player to connect to", p.Screen());
        }

        [Fact]
        public void MenuLeadsToAboutAndBackToPlayersWhichStopsTheTimers_TabBackAsksToExit()
        {
            using var s = new AppSession();
            s.Pick();
            var p = s.Phone;
            p.Answer("No");
            // Back on the tabs asks to exit; No keeps the Playlist page and the app does not quit.
            p.Back();
            Assert.Contains("== Playlist ==", p.Screen());
            Assert.DoesNotContain("app quit", p.Lines);
            p.Answer("Yes");
            p.Back();
            Assert.Contains("app quit", p.Lines);

            p.Tap("Menu");
            p.Tap("About");
            Assert.Contains("== About ==", p.Screen());
            p.Tap("Close");
            // The menu drops a tap within 500 ms of the last one (About): tap once it takes taps again.
            var menu = p.TopPage;
            // The private itemSelected field is read by reflection on the phone's thread. The test
            // waits for it to clear so that the next tap is not dropped.
            var guard = typeof(Menu).GetField("itemSelected", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(AppSession.Until(() => !p.Run(() => (bool)guard.GetValue(menu))));
            p.Tap("Back to players");
            Assert.Contains("Choose a player to connect to", p.Screen());
            // Going back to players leaves no timers active.
            Assert.Empty(MainTabbedPage.ActiveTimers);

            // The Playlist tab's timer refills the requests' lists on each tick: no tick comes any more.
            p.Run(() => Requests.RequestList = null);
            // The list is nulled and the test waits; a timer still running would have refilled it
            // by now.
            Thread.Sleep(3500);
            Assert.Null(p.Run(() => Requests.RequestList));
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            using var s = new AppSession();
            s.Phone.Tap("About");
            // The version text comes from Xamarin.Essentials.
            Assert.Contains("Version " + Xamarin.Essentials.AppInfo.VersionString, s.Phone.Screen());
            s.Phone.Tap("Close");
            Assert.Contains("Choose a player to connect to", s.Phone.Screen());
        }

        [Fact]
        public void DatabaseNamesAndVersionLastAcrossRestarts()
        {
            using var s = new AppSession();
            s.Pick();
            s.Start();
            // After a restart a BE player is added, so both regions' database names are stored.
            s.AddPlayer("BAR02_P1234");
            s.Phone.Tap("Bar Noord");
            Assert.Contains("tabs:", s.Phone.Screen());
            var names = SettingsHelpers.DatabaseName;
            Assert.Equal("soundtracks_NL.db3", names["NL"]);
            Assert.Equal("soundtracks_BE.db3", names["BE"]);
            // The database version is still the constant after the restart and a second player.
            Assert.Equal(BellaNor.VellelorConstants.DatabaseVersion, SettingsHelpers.DatabaseVersion);
            Assert.True(File.Exists(Path.Combine(s.DataDir, "soundtracks_NL.db3")));
        }
    }
}
