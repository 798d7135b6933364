/*
 * Shows either one group's sub-lists or the user's favorite lists in a list view, opens the
 * matching page on tap, and in favorite mode lets the user create new lists. LoadData fills a
 * fresh collection on a background task and binds it on the main thread. On iOS it runs from the
 * constructor; on Android it runs on the first appearance. Favorite lists reload on every later
 * appearance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using QuanoRia.Resources;
using System.Threading.Tasks;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllListsMainGroups : ContentPage
    {
        private List<GroupListSub> _items;
        private ObservableCollection<ListContainer> _lists;
        private bool _isFavoriteLists;
        private bool _isBusy;
        private bool _loaded;

        public AllListsMainGroups(GroupList group, bool isFavorite = false)
        {
            InitializeComponent();
            _items = group.SubItems;
            _isFavoriteLists = isFavorite;
            Title = group.Name;
            if (App.BellaNor.CurrentPlayer.CanSearch)
                ToolbarItems.Add(new SearchButton(Navigation));
            if (_isFavoriteLists)
                ToolbarItems.Add(new ToolbarItem(AppResources.CreateList, Images.NavbarAdd, () =>
                {
                    CreateList();
                }));
            if (Device.RuntimePlatform == Device.iOS)
                LoadData();
        }

        private async void LvData_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The page's IsBusy flag stops a second tap from pushing another page while a push is
            // still awaited.
            if (e.Item == null || IsBusy)
                return;
            IsBusy = true;
            var item = (ListContainer)e.Item;
            if (item.IsFavoriteList)
                await Navigation.PushAsync(new AllListsFavorites(item.FavoriteList));
            else if (item.GroupList.DbId > 0 || item.GroupList.SongIds.Any())
                await Navigation.PushAsync(new AllListsSubGroups(item.GroupList));
            else if(item.GroupList.SubItems.Any())
                await Navigation.PushAsync(new AllListsMainGroups(item.GroupList));
            // Clearing the selection lets the same row be tapped again after coming back.
            lvData.SelectedItem = null;
            IsBusy = false;
        }

        private async void CreateList()
        {
            var namePrompt = await UserDialogs.Instance.PromptAsync(AppResources.EnterNameNewList, AppResources.CreateList,
                AppResources.Create, AppResources.Cancel, AppResources.Name);
            if (!namePrompt.Ok || string.IsNullOrWhiteSpace(namePrompt.Value))
                return;
            // Names are compared with case, so "Rock" and "rock" can both exist.
            if (_lists.Any(x => x.FavoriteList.Name.Equals(namePrompt.Value)))
            {
                await DisplayAlert(AppResources.CreateList,
                    string.Format(AppResources.ListExists, namePrompt.Value), AppResources.Ok);
                return;
            }
            var list = new FavoriteList { Name = namePrompt.Value };
            if (await App.BellaNor.Database.AddFavoriteList(list))
            {
                UserDialogs.Instance.Toast(string.Format(AppResources.ListCreated, namePrompt.Value));
                // The new list shows at once because _lists is the bound ObservableCollection.
                _lists.Add(new ListContainer(list));
            }
            else
                UserDialogs.Instance.Toast(string.Format(AppResources.CouldNotCreateList, namePrompt.Value));
        }

        private void LoadData()
        {
            // The _isBusy field stops overlapping loads. It is separate from the page's IsBusy
            // used for taps.
            if (_isBusy)
                return;
            _isBusy = true;
            // A new collection each time makes a reload replace the rows rather than add to them.
            _lists = new ObservableCollection<ListContainer>();
            Task.Run(async () =>
            {
                if (_isFavoriteLists)
                {
                    var favLists = await App.BellaNor.Database.GetFavoriteLists(false);
                    if (favLists != null)
                        foreach (var l in favLists)
                            _lists.Add(new ListContainer(l));
                }
                else
                    foreach (var l in _items)
                        if (l.DbId > 0 || l.SubItems.Any() || l.SongIds.Any())
                            _lists.Add(new ListContainer(l));
                Device.BeginInvokeOnMainThread(() =>
                {
                    lvData.ItemsSource = _lists;
                });
                _loaded = true;
                _isBusy = false;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The && checks bind before ||. For example, an Android page that has not loaded yet
            // loads now, and a favorites page that has loaded reloads.
            if(!_loaded && Device.RuntimePlatform == Device.Android || _loaded && _isFavoriteLists)
                LoadData();
        }
    }
}
