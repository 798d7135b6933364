/*
 * Shows the current player's playlist and shapes the page from that player's feature flags. The
 * constructor adds search and sound-effect toolbar items, then wires the list, playback buttons
 * and volume slider only when the playlist may be shown. LoadData fetches the playlist and always
 * hands the request groups to Requests, but fills the rows and slider only for a shown playlist.
 * OnAppearing reloads on each appearance and starts a three-second CustomTimer that keeps
 * reloading. Tapping a row or its options button opens an action sheet whose edits go to
 * App.BellaNor.Playlist and are followed by a reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using QuanoRia.Resources;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Playlist : ContentPage
    {
        /// <summary>
        /// Null until the first OnAppearing; OpenOptions stops and restarts it around the action
        /// sheet.
        /// </summary>
        CustomTimer timer;
        /// <summary>
        /// Set only while LoadData moves the slider, so SlVolume_ValueChanged skips sending that
        /// value back to the player.
        /// </summary>
        bool _settingVolume;

        public Playlist()
        {
            InitializeComponent();

            // Toolbar items are added before the ShowPlaylist check, so they appear even on a page
            // that shows only the not-available text.
            if (App.BellaNor.CurrentPlayer.CanSearch)
            {
                ToolbarItems.Add(new SearchButton(Navigation));
            }

            if (App.BellaNor.CurrentPlayer.SoundEffects)
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = AppResources.SoundEffects,
                    Command = new Command(async () => await Navigation.PushModalAsync(new NavigationPage(new SoundEffects())))
                });
            }

            // Returning here skips all the list, playback and volume setup below, so none of their
            // handlers are attached.
            if (!App.BellaNor.CurrentPlayer.ShowPlaylist)
            {
                lbNotAvailable.Text = string.Format(AppResources.NotAvailable, AppResources.TabPlaylist);
                return;
            }

            lvPlaylist.IsVisible = true;
            lbNotAvailable.IsVisible = false;

            // Each row gets OptionsClicked, so its options control opens the same sheet as tapping
            // the row.
            lvPlaylist.ItemTemplate = new DataTemplate(() => new SoundTrackPlaylistCell(OptionsClicked));
            lvPlaylist.ItemTapped += LvPlaylist_ItemTapped;
            lvPlaylist.Refreshing += (sender, e) => { LoadData(); };

            if (App.BellaNor.CurrentPlayer.PlayStop)
            {
                controlsLayout.IsVisible = true;
                btnPlay.Clicked += (sender, e) => App.BellaNor.Remote.Play();
                btnPause.Clicked += (sender, e) => App.BellaNor.Remote.Pause();
                btnStop.Clicked += (sender, e) => App.BellaNor.Remote.Stop();
                btnNext.Clicked += (sender, e) => App.BellaNor.Remote.Next();
            }

            if (App.BellaNor.CurrentPlayer.VolumeSettings)
            {
                volumeLayout.IsVisible = true;
                slVolume.ValueChanged += SlVolume_ValueChanged;
            }
        }

        void SlVolume_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Math.Round rounds halves to even by default, so 42.5 shows 42 and 43.5 shows 44; the
            // label follows every change, loads included.
            var volume = (int)Math.Round(e.NewValue);
            lbVolume.Text = AppResources.Volume + " " + volume;
            // Only a value the user sets is sent, not the one a load shows.
            if (_settingVolume || volume == App.BellaNor.CurrentPlayer.Volume)
                return;

            // Storing the value first means a drag through 42.3 and then 42.4 sends 42 only once,
            // because the second value rounds to the stored one.
            App.BellaNor.CurrentPlayer.Volume = volume;
            App.BellaNor.Remote.SetVolume(volume);
        }

        async void LoadData()
        {
            // Item1 of the result pairs the request list with the request queue list; Item2 holds
            // the rows for the list view.
            var playlist = await App.BellaNor.Playlist.GetPlaylist();
            Requests.RequestList = playlist.Item1.Item1;
            Requests.RequestQueueList = playlist.Item1.Item2;
            // The request groups are handed on for every online player; the rows only when shown.
            if (!App.BellaNor.CurrentPlayer.ShowPlaylist)
                return;

            lvPlaylist.ItemsSource = playlist.Item2;

            var volume = App.BellaNor.CurrentPlayer.Volume;
            _settingVolume = true;
            slVolume.Value = volume;
            _settingVolume = false;
            lbVolume.Text = AppResources.Volume + " " + volume;

            // Ends a pull-to-refresh spinner; the timer skips its reload while this is still true.
            lvPlaylist.IsRefreshing = false;
        }

        async void LvPlaylist_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            await OpenOptions((SoundTrackContainer)e.Item);
            lvPlaylist.SelectedItem = null;
        }

        async Task OptionsClicked(SoundTrackPlaylistCell sender, EventArgs e)
        {
            await OpenOptions((SoundTrackContainer)sender.BindingContext);
        }

        async Task OpenOptions(SoundTrackContainer item)
        {
            var soundTrack = item.SoundTrack;
            var actions = new List<string>();

            if (App.BellaNor.CurrentPlayer.EditPlaylist)
            {
                actions.AddRange(new[] { AppResources.PlayNext, AppResources.MoveUp, AppResources.MoveDown, AppResources.Delete });
            }

            if (App.BellaNor.CurrentPlayer.SongPreview)
            {
                actions.Add(AppResources.Preview);
            }

            // A player with neither EditPlaylist nor SongPreview gets no sheet at all.
            if (actions.Count == 0)
                return;

            // The reload timer waits while the sheet is open, so the rows stay as tapped.
            timer?.Stop();
            var action = await DisplayActionSheet(soundTrack.Title + " - " + soundTrack.Artist, AppResources.Cancel, null, actions.ToArray());
            timer?.Start();

            if (action == null)
                return;

            // Picking Cancel returns its text, which matches no branch and leaves through the
            // final else without reloading.
            if (action.Equals(AppResources.PlayNext))
                App.BellaNor.Playlist.PlayNext(soundTrack);
            else if (action.Equals(AppResources.MoveUp))
                App.BellaNor.Playlist.MoveUp(soundTrack);
            else if (action.Equals(AppResources.MoveDown))
                App.BellaNor.Playlist.MoveDown(soundTrack);
            else if (action.Equals(AppResources.Delete))
                App.BellaNor.Playlist.Delete(soundTrack);
            else if (action.Equals(AppResources.Preview))
            {
                // Preview leaves the playlist unchanged, so it returns before the reload below.
                await Navigation.PushPopupAsync(new Preview(soundTrack));
                return;
            }
            else
                return;

            LoadData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            LoadData();

            // Started on the first appearance only, so the unshown page an offline player gets
            // never polls.
            if (timer == null)
            {
                // Every three seconds the playlist reloads, except while the list's
                // pull-to-refresh spinner is showing.
                timer = new CustomTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (!lvPlaylist.IsRefreshing)
                    {
                        LoadData();
                    }
                });
                MainTabbedPage.ActiveTimers.Add(timer);
                timer.Start();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The override must answer at once, so it returns true to block the default back
            // action and asks the exit question afterwards on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var exitApp = await DisplayAlert(AppResources.Exit, AppResources.ExitApp, AppResources.Yes, AppResources.No);
                if (exitApp)
                {
                    App.DeviceTools.Exit();
                }
            });
            return true;
        }
    }
}
