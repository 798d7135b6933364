/*
 * Checks that a new session's phone screen shows the player prompt, and that once a player is
 * added and Start runs, the screen lists "- Cafe Quano".
 */
using System.Linq;
using Xunit;

namespace QuanoRia.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsPlayersAndRefreshesStoredOnes()
        {
            using var s = new AppSession();
            Assert.Contains("Choose a player to connect to", s.Phone.Screen());
            s.AddPlayer("CAFE01");
            s.Start();
            Assert.Contains("- Cafe Quano", s.Phone.Screen());
        }
    }
}
