/*
 * Shows the user's players in a list, lets them add a player by code, delete one after
 * confirmation, and tap one to select it. Selecting runs a fixed sequence: send the app version,
 * download the sound track database for the player's region (stopping on failure), upgrade the
 * local database, fetch public lists, then offer to import any pending lists. It ends by replacing
 * the application's main page on the main thread. The ignoreUpdate flag is consumed once by
 * OnAppearing to skip a reload.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using QuanoRia.Resources;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    public partial class Players : ContentPage
    {
        /// <summary>
        /// When true, the next OnAppearing clears it and skips reloading the list.
        /// </summary>
        private bool ignoreUpdate = false;
        /// <summary>
        /// Set true on each appearance and set false just before SelectPlayer swaps the main page.
        /// </summary>
        public static bool IsActive = false;

        public Players()
        {
            InitializeComponent();

            // Each cell gets RemovePlayerClicked as its callback, so deletions go through this
            // page's confirmation dialog.
            lvPlayers.ItemTemplate = new DataTemplate(() =>
            {
                return new PlayerCell(RemovePlayerClicked);
            });

            lvPlayers.ItemTapped += LvPlayers_ItemTapped;
            // LoadPlayers clears IsRefreshing itself once the fetch finishes.
            lvPlayers.Refreshing += (sender, e) => LoadPlayers();

            lbDebugMode.IsVisible = App.DEBUG_MODE;
        }

        private void TiInfo_Clicked(object sender, EventArgs e)
        {
            // Returning from the modal About page raises OnAppearing, and this flag stops that
            // from refetching the players.
            ignoreUpdate = true;
            this.Navigation.PushModalAsync(new NavigationPage(new About())
            { BarTextColor = Color.White, BarBackgroundColor = Colors.BaseOrange });
        }

        private async void BtnAddPlayer_Clicked(object sender, EventArgs e)
        {
            var codePrompt = await UserDialogs.Instance.PromptAsync(AppResources.EnterPlayerCode, AppResources.AddPlayer, AppResources.Ok, AppResources.Cancel);
            // Cancel or blank input does nothing, and the code is trimmed before it is sent.
            if (codePrompt.Ok && !string.IsNullOrWhiteSpace(codePrompt.Value))
            {
                UserDialogs.Instance.ShowLoading(AppResources.AddingPlayer);
                var added = await App.BellaNor.AddPlayer(codePrompt.Value.Trim());
                if (added)
                {
                    // LoadPlayers is async void, so HideLoading runs as soon as the reload starts,
                    // not after it finishes.
                    await Task.Delay(500);
                    LoadPlayers();
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // The loading overlay is hidden first so it does not cover the failure alert.
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert(AppResources.AddPlayerFailedTitle, AppResources.AddPlayerFailed, AppResources.Ok);
                }
            }
        }

        private async Task RemovePlayerClicked(PlayerCell sender, EventArgs e)
        {
            if (sender == null)
                return;

            // The cell's binding context must be a Player, or this cast throws.
            var player = (Player)sender.BindingContext;

            var confirmed = await DisplayAlert(player.Name, String.Format(AppResources.DeletePlayer, player.Name), AppResources.Yes, AppResources.No);
            if (confirmed)
            {
                // After the delete, the list is rebuilt from GetPlayers rather than edited in
                // place.
                await App.BellaNor.Database.DeletePlayer(player);
                LoadPlayers();
            }
        }

        private async void LvPlayers_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var player = (Player)e.Item;

            // Debug mode changes the bound object itself, so the player is treated as online with
            // both settings flags enabled.
            if (App.DEBUG_MODE)
            {
                player.Online = true;
                player.PlayerSettings = true;
                player.VolumeSettings = true;
            }

            // An offline player only triggers a warning, and selection continues once the alert is
            // dismissed.
            if (!player.Online)
                await DisplayAlert(AppResources.TitleAlert, AppResources.PlayerOffline, AppResources.Ok);

            await SelectPlayer(player);
        }

        private async Task SelectPlayer(Player player)
        {
            UserDialogs.Instance.ShowLoading(AppResources.UpdatingDatabase);

            // The current version must be sent to the Player
            await App.BellaNor.SendAppVersionToPlayer(player.PlayerId);

            // If the download fails, selection stops and the user stays on this page with a server
            // alert.
            var result = await App.BellaNor.Database.DownloadSoundTrackDatabase(player.RegionCode);
            if (!result)
            {
                UserDialogs.Instance.HideLoading();
                Device.BeginInvokeOnMainThread(() => { DisplayAlert(AppResources.TitleAlert, AppResources.NoServer, AppResources.Ok); });
                return;
            }

            // Check if the App Database needs to be upgraded
            await App.BellaNor.Database.UpgradeDatabaseIfRequired();

            // Calling ShowLoading again only changes the message on the overlay that is already
            // shown.
            UserDialogs.Instance.ShowLoading(AppResources.RetrievingData);

            // Get Public Channels for this player
            await App.BellaNor.Lists.GetPublicLists(player.PlayerId, App.User.UUID);

            // Check and get Private Lists
            var importLists = await App.BellaNor.Lists.GetImportLists(player.PlayerId, App.User.UUID);

            UserDialogs.Instance.HideLoading();

            // A null or empty result skips the import prompt entirely.
            if (importLists != null && importLists.Count > 0)
            {
                var answer = await Device.InvokeOnMainThreadAsync(async () =>
                {
                    return await DisplayActionSheet(string.Format(AppResources.ImportListsFound, importLists.Count), null, null, AppResources.Yes, AppResources.No, AppResources.Later);
                });

                // Yes imports the lists and reports true only if the import succeeded; No reports
                // false; Later or a dismissed sheet sends nothing.
                if (answer == AppResources.Yes)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.ImportingLists);
                    var imported = await App.BellaNor.Database.ImportLists(importLists);

                    if (imported)
                    {
                        await App.BellaNor.Lists.SetImportListsReady(player.PlayerId, true);
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {
                            await DisplayAlert(AppResources.ImportLists, AppResources.GenericError, AppResources.Ok);
                        });
                    }
                }
                else if (answer == AppResources.No)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    await App.BellaNor.Lists.SetImportListsReady(player.PlayerId, false);
                    UserDialogs.Instance.HideLoading();
                }
            }

            // Set "IsActive" to false as to not "mis-trigger" an update
            IsActive = false;

            // The page swap runs on the main thread, and LoadProgListRadio decides whether the
            // Settings page or the flyout with tabs becomes the root.
            Device.BeginInvokeOnMainThread(() =>
            {
                App.BellaNor.CurrentPlayer = player;

                if (player.LoadProgListRadio)
                {
                    App.Settings = new Settings(null, null, true);
                    Application.Current.MainPage = new NavigationPage(App.Settings)
                        { BarBackgroundColor = Colors.BaseOrange, BarTextColor = Color.White };
                }
                else
                {
                    App.MainTabbedPage = new MainTabbedPage();
                    Application.Current.MainPage = new FlyoutPage() { Flyout = new Menu(), Detail = App.MainTabbedPage };
                }

                // Clearing the selection lets the same row be tapped again.
                lvPlayers.SelectedItem = null;
            });
        }

        /// <summary>
        /// Callers do not await this method, so IsRefreshing and ignoreUpdate are only reset after
        /// the background fetch completes.
        /// </summary>
        private async void LoadPlayers()
        {
            lvPlayers.IsRefreshing = true;

            // Set Update to false
            ignoreUpdate = true;

            await Task.Run(async () =>
            {
                var players = await App.BellaNor.GetPlayers(App.User.UUID);

                // A null result means the fetch failed, and the existing ItemsSource is left
                // unchanged.
                if (players == null)
                    await UserDialogs.Instance.AlertAsync(AppResources.CouldNotConnectServer, AppResources.ConnectionFailed,  AppResources.Ok);
                else
                    await Device.InvokeOnMainThreadAsync(() =>
                    {
                        lvPlayers.ItemsSource = players;
                    });

                // An empty list adds a 250 ms pause before the refresh indicator is cleared.
                if (players?.Count == 0)
                    await Task.Delay(250);

            });

            lvPlayers.IsRefreshing = false;

            // Set Update to "back" to true after the Task is complete
            ignoreUpdate = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsActive = true;

            // The flag is used once: a single skipped appearance, and the next one reloads as
            // normal.
            if (ignoreUpdate)
            {
                ignoreUpdate = false;
                return;
            }

            LoadPlayers();
        }
    }
}
