/*
 * Checks the finer rules behind the list pages: favourites list 1 comes before imported lists,
 * list names are unique, play time follows the stars, row actions act on the tapped row even when
 * a song appears twice or a stored song has no track, and search takes text and bpm bounds. The
 * helpers read the screen's "- " rows and work buttons by row position, reaching the page's
 * ListView cells on the phone's thread. They build on Open, Stored and Is from ListJobTests,
 * brought in with using static.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using static QuanoRia.Tests.ListJobTests;

namespace QuanoRia.Tests
{
    public class ListRuleTests
    {
        /// <summary>
        /// Takes each screen line that starts with "- ", drops that prefix and keeps the part
        /// before " | ". For example "- Favorites | 3 min" gives "Favorites". The names are joined
        /// with commas.
        /// </summary>
        static string Rows(AppSession s) => string.Join(",", s.Phone.Screen().Split('\n').Where(l => l.StartsWith("- ")).Select(l => l.Substring(2).Split(" | ")[0]));

        // Taps a button of the list row at that position (rows may show the same song): 0 the star, 1 the options.
        static void Row(AppSession s, int row, int button, params string[] answers)
        {
            // Answers are set before the click because the sheet it opens uses them in order.
            foreach (var answer in answers)
                s.Phone.Answer(answer);
            // The top page is read here, before Run, and then searched on the phone's thread.
            // Buttons are counted within the row's ViewCell: 0 is the star and 1 is the options
            // button.
            var page = s.Phone.TopPage;
            s.Phone.Run(() =>
            {
                var list = ((IElementController)page).Descendants().OfType<ListView>().First();
                var cell = (ViewCell)((ITemplatedItemsList<Cell>)list.TemplatedItems)[row];
                ((IElementController)cell.View).Descendants().OfType<Button>().ElementAt(button).SendClicked();
            });
            // Settle lets the click's work finish before the test reads the database or the
            // screen.
            s.Phone.Settle();
        }

        /// <summary>
        /// The sheet checked is the one opened by the last row tap, so its buttons show which moves
        /// that row offered.
        /// </summary>
        static string LastSheet(AppSession s) => s.Phone.Lines.Last(l => l.StartsWith("sheet:"));

        [Fact]
        public void FavouritesListOneComesBeforeImportsNamesAreUniquePlayTimeFollowsStars()
        {
            using var s = new AppSession();
            s.Pick(importAnswer: "Yes");
            Open(s, "Charts", "Audio");
            Assert.True(s.Phone.WaitFor("Live at the Harbour"));
            s.Phone.Tap("listview_favorite_unselected.png", "Rode Lucht");
            s.Phone.Tap("listview_favorite_unselected.png", "Live at the Harbour");
            // Two stars give a play time of 1:05:51. Removing Live at the Harbour leaves 0:03:41,
            // so that track lasted 1:02:10.
            Is(TimeSpan.Parse("1:05:51"), () => Stored(1).PlayTime);
            s.Phone.Tap("listview_favorite_selected.png", "Live at the Harbour");
            Is("101", () => Stored(1).SongIndexes);
            Assert.Equal(TimeSpan.Parse("0:03:41"), Stored(1).PlayTime);
            s.Phone.Back();
            s.Phone.Back();
            Open(s, "My lists");
            // The row shows play time in whole minutes, so 0:03:41 appears as 3 min.
            Assert.True(s.Phone.WaitFor("- Favorites | 3 min"));
            s.Phone.Answer("Mixtape from the bar");
            s.Phone.Tap("Create list");
            Assert.Contains("alert: Create list | A list named Mixtape from the bar already exists [OK]", s.Phone.Lines);
            s.Phone.Tap("Favorites");
            s.Phone.Answer("Copy list");
            // An empty name for the copy is refused with a toast and no list is created.
            s.Phone.Answer("");
            s.Phone.Tap("List options");
            Assert.True(s.Phone.WaitFor("toast: Could not create Favorites"));
            // Only the two lists remain, and Favorites, list 1, comes first even though Mixtape
            // from the bar was imported.
            Assert.Equal("Favorites,Mixtape from the bar", string.Join(",", App.BellaNor.Database.GetFavoriteLists().Result.Select(l => l.Name)));
        }

        [Fact]
        public void TrackOptionsAndUnstarInTheFavouritesWithARepeatedSongOrAMissingTrackActOnTheTappedRow()
        {
            using var s = new AppSession();
            s.Pick();
            // A favourite starred on a player of another region has no track here and no row.
            var favorites = Stored(1);
            // Song 201 is written straight into list 1 before any page opens; it has no track in
            // this player's region.
            favorites.SongIndexes = "201";
            Assert.True(App.BellaNor.Database.UpdateFavoriteList(favorites).Result);
            Open(s, "Public lists", "Vrijdag hits");
            Assert.True(s.Phone.WaitFor("Nachtstroom"));
            // Rows 0 and 1 are Rode Lucht (101) and Nachtstroom (104). Their stars add them after
            // 201.
            Row(s, 0, 0);
            Row(s, 1, 0);
            Is("201,101,104", () => Stored(1).SongIndexes);
            s.Phone.Back();
            s.Phone.Back();
            Open(s, "My lists", "Favorites");
            // The page fills its rows off the main thread.
            Assert.True(s.Phone.WaitFor("- Rode Lucht"));
            // The hidden 201 has no row, so row 0 is 101. Copy puts a second 101 at the end, and
            // the play time grows by 3:41 to 0:12:52.
            Row(s, 0, 1, "Copy");
            Is("201,101,104,101", () => Stored(1).SongIndexes);
            Assert.Equal(TimeSpan.Parse("0:12:52"), Stored(1).PlayTime);
            s.Phone.Back();
            Open(s, "Favorites");
            Is("Rode Lucht,Nachtstroom,Rode Lucht", () => Rows(s));
            // Moving up the last row (the second 101) swaps it with 104. Its sheet offered no Move
            // down because it was the last row.
            Row(s, 2, 1, "Move up");
            Assert.DoesNotContain("Move down", LastSheet(s));
            Is("201,101,101,104", () => Stored(1).SongIndexes);
            Row(s, 1, 1, "Move down");
            Is("201,101,104,101", () => Stored(1).SongIndexes);
            // Deleting row 2 removes the 101 at the end, not the first one, and the time falls
            // back to 0:09:11.
            Row(s, 2, 1, "Delete", "Yes");
            Is("201,101,104", () => Stored(1).SongIndexes);
            Assert.Equal(TimeSpan.Parse("0:09:11"), Stored(1).PlayTime);
            Row(s, 0, 1, "Copy");
            // Row 0 is the first row, so its sheet offers no Move up.
            Assert.DoesNotContain("Move up", LastSheet(s));
            Is("Rode Lucht,Nachtstroom,Rode Lucht", () => Rows(s));
            // Unstarring row 2 removes that copy of 101 and keeps the first, so the screen keeps
            // one Rode Lucht.
            Row(s, 2, 0);
            Is("201,101,104", () => Stored(1).SongIndexes);
            Assert.Equal("Rode Lucht,Nachtstroom", Rows(s));
        }

        [Fact]
        public void SearchMatchesTextAnyCaseWithinBpmBoundsAnEmptyBoundOpenAtMostMaxResults()
        {
            using var s = new AppSession();
            s.Pick();
            s.Phone.Tap("Search");
            s.Phone.Type("Search by title or artist", "AR");
            // Lowercase text AR finds titles and artists in any case; here four tracks match.
            Is("Nachtstroom,Lights Out,Satellite Heart,Live at the Harbour", () => Rows(s));
            // Typed without a search tap: a trailing space within the throttle still searches the word.
            s.Phone.Run(() =>
            {
                var bar = ((IElementController)s.Phone.TopPage).Descendants().OfType<SearchBar>().First();
                bar.Text = "Rode";
                // Both texts are set within the throttle, so only the last one is searched, and
                // the trailing space is trimmed: only Rode Lucht matches.
                bar.Text = "Rode ";
            });
            Is("Rode Lucht", () => Rows(s));
            s.Phone.Type("Search by title or artist", "AR");
            // An upper bound of 126 drops Nachtstroom.
            s.Phone.Type("To", "126");
            Is("Lights Out,Satellite Heart,Live at the Harbour", () => Rows(s));
            s.Phone.Type("From", "125");
            // Adding a lower bound of 125 and tapping Filter drops Satellite Heart as well.
            s.Phone.Tap("Filter");
            Is("Lights Out,Live at the Harbour", () => Rows(s));
            s.Phone.Type("Search by title or artist", "");
            s.Phone.Type("From", "1");
            s.Phone.Type("To", "");
            // With no text and no upper bound nearly every track qualifies, and the page shows
            // exactly 10 rows.
            Is(10, () => Rows(s).Split(',').Length);
            s.Phone.Type("From", "200");
            s.Phone.Tap("Filter");
            // No track reaches 200 bpm, so the page shows its empty text.
            Assert.True(s.Phone.WaitFor("No results"));
        }

        [Fact]
        public void BpmEntriesTakeOnlyNumbersOfAtMostThreeDigits()
        {
            using var s = new AppSession();
            s.Pick();
            s.Phone.Tap("Search");
            s.Phone.Type("From", "12");
            // Letters are refused, so the entry keeps its earlier 12.
            s.Phone.Type("From", "abc");
            // Four digits are refused, so To stays empty.
            s.Phone.Type("To", "1234");
            Assert.Contains("{From: 12}", s.Phone.Screen());
            Assert.Contains("{To: }", s.Phone.Screen());
            s.Phone.Type("To", "999");
            // Clearing an entry is allowed; an empty bound counts as open.
            s.Phone.Type("From", "");
            Assert.Contains("{From: }", s.Phone.Screen());
            Assert.Contains("{To: 999}", s.Phone.Screen());
        }
    }
}
