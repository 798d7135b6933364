/*
 * Builds a grouped side menu and routes taps on its items by matching each tapped item's title
 * against localized resource strings. The constructor sets up the list's grouping and templates
 * and then fills it once through LoadData. A home entry calls the app's ResetToPlayers, while the
 * Settings and About entries each open a modal navigation page. A flag that is cleared half a
 * second after a handled tap makes the page ignore repeat taps in between.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuanoRia.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// True from a handled tap until the delayed continuation clears it, so repeat taps in that
        /// window return early.
        /// </summary>
        private bool itemSelected;

        public Menu()
        {
            InitializeComponent();
            Title = AppResources.Menu;
            if (Device.RuntimePlatform == Device.iOS)
            {
                IconImageSource = Images.NavbarMenu;
            }
            // Grouping must be on because ItemsSource is an array of groups, and each group's
            // header text comes from its Text property.
            lvMenu.GroupDisplayBinding = new Binding("Text");
            lvMenu.GroupHeaderTemplate = new DataTemplate(typeof(MenuHeaderCell));
            lvMenu.IsGroupingEnabled = true;
            lvMenu.ItemTemplate = new DataTemplate(typeof(MenuCell));
            lvMenu.ItemTapped += LvMenu_ItemTapped;
            LoadData();
        }

        private async void LvMenu_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // to make it easier to read, implemented it like this with nested
            // if's instead one big statement using && operator
            if (e.Item == null)
            {
                return;
            }

            if (itemSelected)
            {
                return;
            }

            itemSelected = true;
            // The continuation runs on the captured UI context, so the flag is reset on the UI
            // thread. For example, a tap at 0 ms is handled, a tap at 300 ms is dropped, and a tap
            // at 600 ms is handled.
            Task.Delay(TimeSpan.FromMilliseconds(500)).ContinueWith(d =>
            {
                itemSelected = false;
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.FromCurrentSynchronizationContext());

            var selectedItem = (MenuListviewItem)e.Item;

            // Items are told apart only by title, so these checks must use the same resource
            // strings that LoadData assigns.
            if (selectedItem.Title.Equals(AppResources.BackToHome))
            {
                ((App)App.Current).ResetToPlayers();
            }
            else if (selectedItem.Title.Equals(AppResources.Settings))
            {
                await Navigation.PushModalAsync(new NavigationPage(new Settings())
                {
                    BarTextColor = Color.White,
                    BarBackgroundColor = Colors.BaseOrange
                });
            }
            else if (selectedItem.Title.Equals(AppResources.About))
            {
                await Navigation.PushModalAsync(new NavigationPage(new About())
                {
                    BarTextColor = Color.White,
                    BarBackgroundColor = Colors.BaseOrange
                });
            }

            // This runs after any modal push has been awaited, and it clears the row highlight.
            lvMenu.SelectedItem = null;
        }

        private void LoadData()
        {
            var menuGroup = new MenuGroup(AppResources.MenuTitle);

            menuGroup.Add(new MenuListviewItem
            {
                Icon = Images.MenuHome,
                Title = AppResources.BackToHome
            });

            // The Settings entry is added only when the current player is both online and has
            // PlayerSettings set.
            if (App.BellaNor.CurrentPlayer.Online && App.BellaNor.CurrentPlayer.PlayerSettings)
            {
                menuGroup.Add(new MenuListviewItem
                {
                    Icon = Images.MenuSettings,
                    Title = AppResources.Settings
                });
            }

            menuGroup.Add(new MenuListviewItem
            {
                Icon = Images.NavbarInfo,
                Title = AppResources.About
            });

            lvMenu.ItemsSource = new[] { menuGroup };
        }
    }
}
