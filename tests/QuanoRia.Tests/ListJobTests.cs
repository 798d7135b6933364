/*
 * Drives the app through a simulated phone (AppSession and its Phone) to run whole list jobs:
 * answering requests, starring songs, keeping personal lists, searching, uploading media and
 * previewing tracks. Each test picks a player, taps and types on the screen, and then checks the
 * outcome in three places: the screen's printed lines, the local database through Stored, and the
 * server's status or queue. Answers are set before the tap that brings up a sheet or prompt, and
 * when several are set the prompts use them in the order given. The static helpers Open, Stored
 * and Is are also used by ListRuleTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xunit;

namespace QuanoRia.Tests
{
    public class ListJobTests
    {
        /// <summary>
        /// Opens the All lists tab and then each named row in turn. It waits for each row to appear
        /// before tapping it, because a page may fill its rows only after the previous tap.
        /// </summary>
        internal static void Open(AppSession s, params string[] rows)
        {
            s.Phone.Tap("All lists");
            foreach (var row in rows)
            {
                Assert.True(s.Phone.WaitFor(row));
                s.Phone.Tap(row);
            }
        }

        /// <summary>
        /// An int key looks a favourite list up by id and any other key is cast to string and
        /// looked up by name. The call blocks on Result, and a name with no list gives null, which
        /// tests such as PersonalLists rely on.
        /// </summary>
        internal static FavoriteList Stored(object key) => key is int id
            ? App.BellaNor.Database.GetFavoriteList(id).Result : App.BellaNor.Database.GetFavoriteList((string)key).Result;

        // Asserts the value becomes the one wanted.
        internal static void Is<T>(T want, Func<T> get)
        {
            // The poll's own result is ignored. When the value never arrives, the Assert.Equal
            // below fails and reports both values, which a bare boolean would not.
            AppSession.Until(() => Equals(get(), want));
            Assert.Equal(want, get());
        }

        static void Upload(AppSession s)
        {
            // The file only has to exist for the picker to return its path; the three bytes are
            // not a real image.
            var photo = Path.Combine(s.DataDir, "photo.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            s.Phone.Tap("Add media");
            // The path and the two Yes answers are set before the tap so that the upload prompts
            // use them in that order.
            s.Phone.Answer(photo);
            s.Phone.Answer("Yes");
            s.Phone.Answer("Yes");
            s.Phone.Tap("Choose a photo");
            Assert.True(s.Phone.WaitFor("toast: Photo uploaded"));
        }

        [Fact]
        public void RequestsAlertPreviewAcceptDecline()
        {
            using var s = new AppSession();
            s.Pick();
            s.Phone.Tap("Requests");
            // The count in the alert comes from the server's waiting requests for this player when
            // the tab opens.
            Assert.True(s.Phone.WaitFor("alert: Requests | 2 requests are waiting for approval"));
            Assert.True(s.Phone.WaitFor("Duizend Keer"));
            s.Phone.Answer("Preview");
            s.Phone.Tap("Duizend Keer");
            Assert.Contains(s.Phone.Lines, l => l.StartsWith("sheet: Duizend Keer - Jonna Vos [Preview/Cancel]"));
            // Preview builds its URL from the server address, the song id and a type number; here
            // that gives preview/109?type=2.
            Assert.True(s.Phone.WaitFor($"playing {s.Url}preview/109?type=2"));
            s.Phone.Back();
            s.Phone.Answer("Accept");
            s.Phone.Tap("Glass Rivers");
            s.Phone.Answer("Decline");
            s.Phone.Tap("Duizend Keer");
            // Accepting and declining both take a request off the server, so its list ends up as
            // an empty JSON array.
            Is("[]", () => s.Status()["requests"].ToJsonString());
            // The accepted song, 105, is added after the existing queue 104,106,108,112.
            Assert.Equal("104,106,108,112,105", s.Queue());
            // A player whose playlist is hidden lists its own requests.
            s.Phone.Run(() => ((App)s.Phone.App).ResetToPlayers());
            s.Phone.Settle();
            s.Pick("LOUNGE05", "Lounge West", null);
            s.Phone.Tap("Requests");
            // The first alert is from CAFE01's tab earlier in the test, so a total of 2 shows that
            // LOUNGE05's own alert appeared.
            Assert.True(AppSession.Until(() => s.Phone.Lines.Count(l => l.StartsWith("alert: Requests |")) == 2));
            Assert.True(s.Phone.WaitFor("Satellite Heart"));
            s.Phone.Answer("Accept");
            s.Phone.Tap("Satellite Heart");
            // On LOUNGE05 the accepted song lands after that player's own queue, giving
            // 102,107,111.
            Is("102,107,111", () => s.Queue("LOUNGE05"));
        }

        [Fact]
        public void GroupSongsStarOwnListPersonalListPlaylistPreview()
        {
            using var s = new AppSession();
            s.Pick();
            // Starring Rode Lucht stores 101 in favourites list 1. The three answers set next are
            // then used by the options sheet of Blauwe Maandag, which is why the new list Mix
            // holds 107.
            Open(s, "Public lists", "Vrijdag hits");
            Assert.True(s.Phone.WaitFor("Rode Lucht"));
            s.Phone.Tap("listview_favorite_unselected.png", "Rode Lucht");
            s.Phone.Answer("Add to own list");
            s.Phone.Answer("New list");
            s.Phone.Answer("Mix");
            s.Phone.Tap("listview_options.png", "Blauwe Maandag");
            // Add to playlist with Yes puts the song second, right after the current 104, so the
            // queue becomes 104,111,106,108,112.
            s.Phone.Answer("Add to playlist");
            s.Phone.Answer("Yes");
            s.Phone.Tap("listview_options.png", "Satellite Heart");
            // The answer is set here and used by the List options tap that follows, which stores
            // the whole public list as a personal list under the same name.
            s.Phone.Answer("Save as personal list");
            s.Phone.Tap("List options");
            s.Phone.Answer("Preview");
            s.Phone.Tap("listview_options.png", "Nachtstroom");
            Assert.True(s.Phone.WaitFor($"playing {s.Url}preview/104?type=1"));
            s.Phone.Back();
            // The star icon of Rode Lucht's row has to switch to the selected image once the song
            // is in favourites.
            Assert.Contains("listview_favorite_selected.png", s.Phone.Screen().Split('\n').First(l => l.Contains("Rode Lucht")));
            Is("101", () => Stored(1).SongIndexes);
            Assert.Equal("107", Stored("Mix").SongIndexes);
            // The personal copy keeps the public list's songs in their shown order.
            Assert.Equal("101,104,107,111", Stored("Vrijdag hits").SongIndexes);
            Is("104,111,106,108,112", () => s.Queue());
        }

        [Fact]
        public void PersonalListsCreateCopyRenameSendLoadDelete()
        {
            using var s = new AppSession();
            // Saying Yes to the import brings in Mixtape from the bar (101,105,110), so the test
            // has an existing list to copy, rename and send.
            s.Pick(importAnswer: "Yes");
            Open(s, "My lists");
            s.Phone.Answer("Road");
            s.Phone.Tap("Create list");
            // Creating a list is checked in the database because the page may not show the new row
            // yet.
            Is(true, () => Stored("Road") != null);
            // Opens a list once My lists shows its row (a printed line may already hold its name).
            void OpenList(string list)
            {
                Assert.True(AppSession.Until(() => s.Phone.Screen().Contains("- " + list)));
                s.Phone.Tap(list);
            }
            // Opens the list, sets the sheet's option and the text or confirmation it asks for,
            // and then taps List options so that both answers are used.
            void Option(string list, string option, string answer)
            {
                OpenList(list);
                s.Phone.Answer(option);
                s.Phone.Answer(answer);
                s.Phone.Tap("List options");
            }
            OpenList("Mixtape from the bar");
            Assert.True(s.Phone.WaitFor("Glass Rivers"));
            s.Phone.Answer("Copy");
            s.Phone.Tap("listview_options.png", "Glass Rivers");
            // Copying a song adds a second entry for it at the end of the list: 101,105,110
            // becomes 101,105,110,105.
            Is("101,105,110,105", () => Stored("Mixtape from the bar").SongIndexes);
            s.Phone.Back();
            Option("Mixtape from the bar", "Copy list", "Copy");
            // A copied list matches its source in play time, so it holds the same songs.
            Is(Stored("Mixtape from the bar").PlayTime, () => Stored("Copy")?.PlayTime);
            Option("Mixtape from the bar", "Rename list", "Tape");
            // A rename to a taken name fails, and the list is sent under its own name.
            Option("Tape", "Rename list", "Copy");
            Assert.True(s.Phone.WaitFor("toast: Could not rename the list to Copy"));
            s.Phone.Answer("Send to player");
            s.Phone.Answer("Yes");
            s.Phone.Tap("List options");
            // Replace playlist swaps the whole player queue for the list's songs, which is why the
            // queue below equals Tape's four indexes.
            Option("Tape", "Load to player", "Replace playlist");
            s.Phone.Back();
            Option("Copy", "Delete list", "Yes");
            Assert.Equal("101,105,110,105", Stored("Tape").SongIndexes);
            Assert.Null(Stored("Mixtape from the bar"));
            Is(null, () => Stored("Copy"));
            // Only the sent list's name is checked in the server's program lists.
            Assert.Contains("\"Name\":\"Tape\"", s.ServerGet("players/CAFE01/data/proglists").ToJsonString());
            Is("101,105,110,105", () => s.Queue());
        }

        [Fact]
        public void SearchTextAndBpmThenStarOwnListPlaylistPreview()
        {
            using var s = new AppSession();
            s.Pick();
            s.Phone.Tap("Search");
            // A From bound of 125 together with the text AR leaves Lights Out and drops Satellite
            // Heart.
            s.Phone.Type("From", "125");
            s.Phone.Type("Search by title or artist", "AR");
            Assert.True(s.Phone.WaitFor("Lights Out"));
            Assert.DoesNotContain("Satellite Heart", s.Phone.Screen());
            s.Phone.Tap("listview_favorite_unselected.png", "Lights Out");
            s.Phone.Answer("Add to own list");
            s.Phone.Answer("New list");
            s.Phone.Answer("Mix");
            // The three answers set above are used by Nachtstroom's options sheet, so Mix holds
            // 104.
            s.Phone.Tap("listview_options.png", "Nachtstroom");
            s.Phone.Answer("Yes");
            // Tapping a result row with Yes puts it after the current song: 104,112,106,108,112.
            s.Phone.Tap("Live at the Harbour");
            s.Phone.Answer("Preview");
            s.Phone.Tap("listview_options.png", "Live at the Harbour");
            // Search results preview with type=0, unlike the type=1 used for list rows.
            Assert.True(s.Phone.WaitFor($"playing {s.Url}preview/112?type=0"));
            Is("108", () => Stored(1).SongIndexes);
            Assert.Equal("104", Stored("Mix").SongIndexes);
            Is("104,112,106,108,112", () => s.Queue());
        }

        [Fact]
        public void AddMediaUploadAndSendNoCameraNoUploadRight()
        {
            using var s = new AppSession();
            s.Pick();
            Upload(s);
            var status = s.Status();
            // The uploaded file is named from the player id and a counter, here CAFE01_1.jpg, and
            // it also shows up as a playlist track.
            Assert.Equal("[\"CAFE01_1.jpg\"]", status["media"].ToJsonString());
            Assert.Contains(status["playlist"].AsArray(), t => (string)t["title"] == "CAFE01_1.jpg");
            // IsCaptureSupported is static, so the finally block sets it back even if the
            // assertion fails; otherwise later tests would run with no camera.
            MediaPicker.IsCaptureSupported = false;
            try
            {
                s.Phone.Tap("Take a photo");
                Assert.Contains("alert: Camera | This device has no camera. [OK]", s.Phone.Lines);
            }
            finally
            {
                MediaPicker.IsCaptureSupported = true;
            }
            // Restarts the app so that a second player can be picked in the same session.
            s.Start();
            s.Pick("BAR02_P1234", "Bar Noord", null);
            s.Phone.Tap("Add media");
            // Bar Noord has no upload right, so the page shows a notice instead of the upload
            // buttons.
            Assert.Contains("Add media is not available for this player.", s.Phone.Screen());
        }

        [Fact]
        public void PreviewPlaysAndStopsOnCloseAndFailedStreamClosesIt()
        {
            using var s = new AppSession();
            s.Pick();
            // Uploading first puts an image into the playlist, which is needed later for the
            // failing preview.
            Upload(s);
            s.Phone.Tap("Playlist");
            Assert.True(s.Phone.WaitFor("CAFE01_1.jpg"));
            s.Phone.Answer("Preview");
            s.Phone.Tap("listview_options.png", "Northbound");
            Assert.True(s.Phone.WaitFor($"playing {s.Url}preview/106?type=1"));
            Assert.Contains("The Tidewalkers", s.Phone.Screen());
            s.Phone.Tap("navbar_close.png");
            // Closing the preview page with its navbar button stops the video and goes back to the
            // Playlist page.
            Assert.Contains("video stopped", s.Phone.Lines);
            Assert.Contains("== Playlist ==", s.Phone.Screen());
            s.Phone.Answer("Preview");
            s.Phone.Tap("listview_options.png", "CAFE01_1.jpg");
            // The uploaded image has no playable preview; its URL carries id 0 and the player
            // reports it cannot play it.
            Assert.True(s.Phone.WaitFor($"cannot play {s.Url}preview/0?type=1"));
            // The second stop comes from the failed stream, which closes the preview page just as
            // the button did.
            Is(2, () => s.Phone.Lines.Count(l => l == "video stopped"));
            Assert.Contains("== Playlist ==", s.Phone.Screen());
        }
    }
}
