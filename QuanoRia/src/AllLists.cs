/*
 * Shows a page of list categories to the current player, but only when the player's ShowCharts
 * setting allows it; otherwise a "not available" message is shown instead. The list is filled by
 * LoadData when the page appears, and also when the OnAllListsLoaded event fires for online
 * players. LoadData combines the public lists with personal lists and drops any entry whose Show
 * is false. Tapping a category opens its groups page, and the back button asks before exiting the
 * app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllLists
    {
        /// <summary>
        /// True only on Android, so the first-appearance skip in OnAppearing happens at most once
        /// and only on that platform.
        /// </summary>
        bool _androidFirstLoad = (Device.RuntimePlatform == Device.Android);

        /// <summary>
        /// Guards LoadData against re-entry; it is separate from the page's own IsBusy, which
        /// guards tap navigation.
        /// </summary>
        bool _isBusy;
        public bool IsOnlyPage;

        public AllLists()
        {
            InitializeComponent();
            if (App.BellaNor.CurrentPlayer.Online)
                App.EventHandlers.OnAllListsLoaded += HandleAllListsLoadedHandler;

            if (App.BellaNor.CurrentPlayer.CanSearch)
                ToolbarItems.Add(new SearchButton(Navigation));

            if (!App.BellaNor.CurrentPlayer.ShowCharts)
            {
                // Returning here leaves the list without an item template or tap handler.
                lbNotAvailable.Text = string.Format(QuanoRia.Resources.AppResources.NotAvailable, QuanoRia.Resources.AppResources.AllLists);
                return;
            }

            lvLists.IsVisible = true;
            lbNotAvailable.IsVisible = false;

            lvLists.ItemTemplate = new DataTemplate(typeof(AllListsCategoryCell));
            lvLists.ItemTapped += LvLists_ItemTapped;
        }

        public void HandleAllListsLoadedHandler()
        {
            LoadData();
        }

        async void LvLists_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null || _isBusy || IsBusy)
                return;

            IsBusy = true;
            var item = (GroupListMain)e.Item;
            // The second argument is true only for the category tagged as the personal lists.
            await Navigation.PushAsync(new AllListsMainGroups(item, item.Tag.Equals(BellaNor.VellelorConstants.PersonalListsTag)));
            // Clearing the selection after the push completes lets the same row be tapped again
            // later.
            lvLists.SelectedItem = null;
            IsBusy = false;
        }
        
        void LoadData()
        {
            if (_isBusy)
                return;

            _isBusy = true;

            // Only show what we have
            var newList = new HashSet<GroupListMain>();

            // Select Public lists
            foreach (var item in App.BellaNor.Lists.PublicLists.ToList())
            {
                newList.Add(item);
            }

            // Select personal lists
            foreach (var item in App.BellaNor.Database.playerListStructure.ToList())
            {
                // Add Personal lists if any
                if (item.SubItems.Count > 0 || item.Tag.Equals(BellaNor.VellelorConstants.PersonalListsTag))
                    newList.Add(item);
            }

            newList.RemoveWhere(x => !x.Show);

            lvLists.ItemsSource = newList;
            _isBusy = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Title = QuanoRia.Resources.AppResources.AllLists;
            if (!App.BellaNor.CurrentPlayer.ShowCharts)
                return;

            // Android gets this page loaded twice the first time after login. Skip the first load.
            if (_androidFirstLoad && !IsOnlyPage)
            {
                _androidFirstLoad = false;
                return;
            }

            LoadData();
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert(QuanoRia.Resources.AppResources.Exit, QuanoRia.Resources.AppResources.ExitApp,
                    QuanoRia.Resources.AppResources.Yes, QuanoRia.Resources.AppResources.No);
                if (result)
                    App.DeviceTools.Exit();
            });

            // Returning true cancels the default back action, so the app exits only after the user
            // answers Yes.
            return true;
        }

    }
}
