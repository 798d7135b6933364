using BellaNor;
using QuanoRia.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuanoRia
{
    public class App : Application
    {
        public static bool DEBUG_MODE = false;

        public static BellaNorController BellaNor;
        public static User User;
        public static IDeviceTools DeviceTools;
        public static IImageTools ImageTools;
        public static EventHandlers EventHandlers;
        public static MainTabbedPage MainTabbedPage;
        public static Settings Settings;

        /// <summary>
        /// The players page is kept so ResetToPlayers can show it again.
        /// </summary>
        readonly NavigationPage _players;

        public App()
        {
            DeviceTools = DependencyService.Get<IDeviceTools>();
            ImageTools = DependencyService.Get<IImageTools>();
            var localize = DependencyService.Get<ILocalize>();
            AppResources.Culture = localize.GetCurrentCultureInfo();

            // The controller logs in at once, so the user and the device tools come first.
            User = new User(VellelorConstants.UserName, VellelorConstants.Password, DeviceTools.GetIdentifier(), DeviceInfo.Name);
            EventHandlers = new EventHandlers();
            BellaNor = new BellaNorController();

            _players = new NavigationPage(new Players())
            {
                BarBackgroundColor = Colors.BaseOrange,
                BarTextColor = Color.White
            };
            MainPage = _players;
        }

        /// <summary>
        /// Stops the player's timers and shows the players page again.
        /// </summary>
        public void ResetToPlayers()
        {
            MainTabbedPage?.Exit();
            MainPage = _players;
        }
    }
}
