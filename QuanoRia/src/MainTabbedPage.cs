/*
 * Builds the app's tab bar from the current player: when it is online it shows program lists, all
 * lists, playlist, requests and add media, and when offline it shows only all lists. Each page is
 * wrapped in an orange NavigationPage and the third tab starts selected. On Android the AllLists
 * and Requests tabs trigger their first load when first selected. Exit raises OnExitPlayer, whose
 * subscribers release page events and timers, and then clears the static timer list.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using QuanoRia.Resources;

namespace QuanoRia
{
    public class MainTabbedPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Static, so it is shared by every instance of the page; Exit empties it.
        /// </summary>
        public static List<CustomTimer> ActiveTimers = new List<CustomTimer>();
        
        public delegate void ExitPlayerEventHandler();
        /// <summary>
        /// InitializeTabs subscribes to it to unhook the all-lists handler and stop the requests
        /// timer.
        /// </summary>
        public event ExitPlayerEventHandler OnExitPlayer;

        /// <summary>
        /// True only on Android, and cleared the first time the tab is selected, so the load runs
        /// at most once per page.
        /// </summary>
        private bool _skipFirstAllLists = Device.RuntimePlatform == Device.Android;
        private bool _skipFirstRequests = Device.RuntimePlatform == Device.Android;


        /// <summary>
        /// One entry per tab position; a null entry shows no badge.
        /// </summary>
        public List<string> Badges = new List<string>();


        public MainTabbedPage()
        {
            InitializeTabs();
            BarBackgroundColor = Color.White;
            SelectedTabColor = Colors.BaseOrange;
            UnselectedTabColor = Colors.TextColor;
            // On Android the tabs sit at the bottom and swiping between them is turned off.
            this.On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(ToolbarPlacement.Bottom).SetIsSwipePagingEnabled(false);
        }
        
        public void InitializeTabs()
        {
            var pages = new List<Page>();
            
            if (App.BellaNor.CurrentPlayer.Online)
            {
                pages.Add(new ProgramLists
                {
                    IconImageSource = Images.TabbarProgLists,
                    Title = AppResources.TabProgramLists
                });
            }
            else
            {
                var playlist = new Playlist();
            }

            var allLists = new AllLists
            {
                IconImageSource = Images.TabbarAllLists, 
                Title = AppResources.TabAllLists,
                IsOnlyPage = !App.BellaNor.CurrentPlayer.Online,
            };
            pages.Add(allLists);
            // Leaving the player lets go of the page's app-wide event.
            OnExitPlayer += () => App.EventHandlers.OnAllListsLoaded -= allLists.HandleAllListsLoadedHandler;

            if (App.BellaNor.CurrentPlayer.Online)
            {
                var playlist = new Playlist()
                {
                    IconImageSource = Images.TabbarPlaylist, 
                    Title = AppResources.TabPlaylist
                };
                pages.Add(playlist);

                var requests = new Requests
                {
                    IconImageSource = Images.TabbarRequests, 
                    Title = AppResources.TabRequests
                };
                // The requests page timers and event are stopped through Exit.
                OnExitPlayer += requests.StopTimer;

                pages.Add(requests);

                pages.Add(new AddMedia
                {
                    IconImageSource = Images.TabbarAddMedia, 
                    Title = AppResources.TabAddMedia
                });
            }

            AddTabPages(pages);
        }

        public void AddTabPages(List<Page> _pages)
        {
            foreach (Page page in _pages)
            {
                var navPage = new NavigationPage(page)
                {
                    Title = page.Title,
                    BarTextColor = Color.White,
                    BarBackgroundColor = Colors.BaseOrange,
                    IconImageSource = page.IconImageSource
                };
                Children.Add(navPage);
            }

            // Select Playlist
            if (Children.Count > 2)
            {
                SelectedItem = Children[2];
            }
        }

        public void SetiOSRequestBadge(int count)
        {
            // Five slots, with the count in slot 3, where Requests sits when online; for example 4
            // gives "4", and 0 gives null, which shows no badge.
            Badges = new List<string>() { null, null, null, count == 0 ? null : count.ToString(), null };
        }
        
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            
            // Load AllLists when opened. Only once.
            if (_skipFirstAllLists && CurrentPage.Icon.File.Equals(Images.TabbarAllLists))
            {
                _skipFirstAllLists = false;
                App.EventHandlers.LoadAllLists();
            }
            else if (_skipFirstRequests && CurrentPage.Icon.File.Equals(Images.TabbarRequests))
            {
                _skipFirstRequests = false;
                App.EventHandlers.LoadRequests();
            }
        }

        /// <summary>
        /// Stops the requests timer, lets go of the pages' app-wide events and forgets all tracked
        /// timers when leaving the player.
        /// </summary>
        public void Exit()
        {
            // Subscribers run before the timer list is cleared.
            OnExitPlayer?.Invoke();
            ActiveTimers.Clear();
        }
    }
}
