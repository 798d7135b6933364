/*
 * Shows the soundtracks of one group and lets the user favourite them, add them to personal lists,
 * queue them to the player, preview them and save the whole group as a personal list. LoadData
 * runs on a worker thread and fills `_songIndexes`, `_soundTracks` and `_mainFavoriteList`, the
 * shared state that every handler reads. On iOS it runs from the constructor; on Android it runs
 * from OnAppearing until one load finishes. Each successful favourite toggle writes the favourites
 * list and then reloads the whole page through UpdateSoundTrack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using BellaNor;
using QuanoRia.Resources;
using Rg.Plugins.Popup.Extensions;

namespace QuanoRia
{
    public partial class AllListsSubGroups : ContentPage
    {
        /// <summary>
        /// The group being shown; a DbId above zero makes LoadData read song ids from the genre
        /// with that id, otherwise its own SongIds are used.
        /// </summary>
        private GroupListSub _group;
        /// <summary>
        /// The favourite list with id 1, set by LoadData; FavoriteClicked edits its comma-separated
        /// SongIndexes in place and writes the same object back.
        /// </summary>
        private FavoriteList _mainFavoriteList;
        /// <summary>
        /// Set only when a load reaches its end, with or without results; while false, Android
        /// retries LoadData each time the page appears.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Replaced as a new collection by each LoadData run, so the list view shows the instance
        /// bound by the latest load.
        /// </summary>
        private ObservableCollection<SoundTrack> _soundTracks;
        /// <summary>
        /// Song ids as strings, filled by LoadData and passed as is when the group is saved as a
        /// personal list.
        /// </summary>
        private List<string> _songIndexes; 
        public AllListsSubGroups(GroupListSub group)
        {
            InitializeComponent();
            _group = group;
            Title = group.Name;
            // Each row cell gets this page's favourite and options handlers, so its buttons call
            // back into the page with the cell as sender.
            lvSoundTracks.ItemTemplate = new DataTemplate(() => 
            {
                return new SoundTrackSubListCell(FavoriteClicked,
                                                 SoundTrackOptionsClicked);
            });
            lvSoundTracks.ItemTapped += LvSoundTracks_ItemTapped;
            
            ToolbarItems.Add(new ToolbarItem(AppResources.ListOptions, Images.NavbarListOptions, ToolbarItemActionGenre));
            // Android instead loads from OnAppearing.
            if (Device.RuntimePlatform == Device.iOS)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Offers a single action, saving the group's songs as a personal list named after the
        /// group; an existing list of that name is overwritten only after a Yes.
        /// </summary>
        private async void ToolbarItemActionGenre()
        {
            string action = await DisplayActionSheet(AppResources.ListOptionsGenre, 
                                                     AppResources.Cancel,
                                                     null,
                                                     AppResources.SaveAsPersonalList);
            // Covers both a dismissed sheet and an explicit Cancel.
            if (action == null || action.Equals(AppResources.Cancel))
                return;

            // Save as Favoriteslist
            if (action.Equals(AppResources.SaveAsPersonalList))
            {
                // _songIndexes is only set once LoadData has read the song ids. Before that, or when
                // the genre lookup returned null, there is nothing to save and the alert shows.
                if (_group == null || _songIndexes == null || _songIndexes.Count == 0)
                {
                    await DisplayAlert(AppResources.SaveAsPersonalList, AppResources.NoSoundTracksInList, AppResources.Ok);
                    return;
                }

                // Check existing
                var existing = await App.BellaNor.Database.GetFavoriteList(_group.Name);
                if (existing != null)
                {
                    if (!await DisplayAlert(AppResources.SaveAsPersonalList, AppResources.SaveAsPersonalListExists, AppResources.Yes, AppResources.No))
                        return;
                }

                // Save as personallist (create or update)
                if (await App.BellaNor.Database.SaveGroupListAsPlaylist(_group, _songIndexes, existing))
                {
                    UserDialogs.Instance.Toast(string.Format(AppResources.SavedAsPersonalList, _group.Name));
                }
                else
                {
                    await DisplayAlert(AppResources.SaveAsPersonalList, AppResources.GenericError, AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Flips IsFavorite first, then edits the id string to match; for example with SongIndexes
        /// "4,9", adding track 12 gives "4,9,12" and removing 9 from that gives "4,12".
        /// </summary>
        private async Task FavoriteClicked(SoundTrackSubListCell sender, EventArgs e)
        {
            if (sender == null)
                return;

            // The cell's BindingContext is the SoundTrack of its row.
            var soundtrack = (SoundTrack)sender.BindingContext;

            // Set favorite
            soundtrack.IsFavorite = !soundtrack.IsFavorite;

            // Add to fav
            if (soundtrack.IsFavorite)
            {
                // Copy to list
                var songIndexes = string.IsNullOrEmpty(_mainFavoriteList.SongIndexes)
                                              ? new List<string>()
                                              : _mainFavoriteList.SongIndexes.Split(',').ToList();

                // Not checked against existing ids, so a repeated add appends a second copy.
                songIndexes.Add(soundtrack.Id.ToString());

                _mainFavoriteList.SongIndexes = string.Join(",", songIndexes);
                VellelorHelpers.AddSoundTrackPlayTimeToList(_mainFavoriteList, soundtrack);

                // Update database
                if (await App.BellaNor.Database.UpdateFavoriteList(_mainFavoriteList))
                {
                    // Update soundtrack
                    UpdateSoundTrack();
                }
            }
            // Remove from fav
            else
            {
                // With no stored ids nothing is written and no reload happens, but the track keeps
                // its new IsFavorite value.
                if (string.IsNullOrEmpty(_mainFavoriteList.SongIndexes))
                    return;

                // Remove and copy to list
                var songIndexes = _mainFavoriteList.SongIndexes.Split(',').ToList();
                // List.Remove drops only the first matching id, so a duplicated id stays in the
                // list once.
                songIndexes.Remove(soundtrack.Id.ToString());

                _mainFavoriteList.SongIndexes = string.Join(",", songIndexes);
                VellelorHelpers.SubtractSoundTrackPlayTimeToList(_mainFavoriteList, soundtrack);

                // Update database
                if (await App.BellaNor.Database.UpdateFavoriteList(_mainFavoriteList))
                {
                    // Update soundtrack
                    UpdateSoundTrack();
                }
            }
        }

        /// <summary>
        /// LoadData hides this loading dialog on each of its exit paths: no genre, no tracks,
        /// success or exception.
        /// </summary>
        private void UpdateSoundTrack()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            LoadData();
        }

        /// <summary>
        /// Resolves the cell's track and forwards to the overload below.
        /// </summary>
        private async Task AddListClicked(SoundTrackSubListCell sender, EventArgs e)
        {
            if (sender == null)
                return;

            var soundtrack = (SoundTrack)sender.BindingContext;
            await AddListClicked(soundtrack);
        }

        /// <summary>
        /// The first sheet entry creates a new list; every other entry is an existing personal list
        /// by name. A new list holds just this track with SongCount 1, while adding to an existing
        /// list appends the id after asking about duplicates.
        /// </summary>
        private async Task AddListClicked(SoundTrack soundTrack)
        {
            // Personal lists
            var favLists = await App.BellaNor.Database.GetFavoriteLists(false);
            // The list with id 1 is the favourites list read by LoadData, so it is not offered
            // here.
            favLists = favLists.Where(x => !x.Id.Equals(1)).ToList();
            var addList = favLists.Select(x => x.Name).ToList();
            // Put at index 0 so creating a new list is the first choice in the sheet.
            addList.Insert(0, AppResources.NewList);

            string action = await DisplayActionSheet(AppResources.AddToOwnList, AppResources.Cancel, null, addList.ToArray());
            if (action == null || action.Equals(AppResources.Cancel))
                return;

            // Create new
            if (action.Equals(AppResources.NewList))
            {
                var namePrompt = await UserDialogs.Instance.PromptAsync(AppResources.EnterNameNewList, AppResources.CreateList,
                                                                     AppResources.Create, AppResources.Cancel, AppResources.Name);
                if (!namePrompt.Ok || string.IsNullOrWhiteSpace(namePrompt.Value))
                    return;

                // List exists
                if (favLists.Any(x => x.Name.Equals(namePrompt.Value)))
                {
                    await DisplayAlert(AppResources.CreateList, string.Format(AppResources.ListExists, namePrompt.Value), AppResources.Ok);
                    return;
                }

                // Create list
                var list = new FavoriteList()
                {
                    Name = namePrompt.Value,
                    SongCount = 1,
                    SongIndexes = soundTrack.Id.ToString(),
                };
                VellelorHelpers.AddSoundTrackPlayTimeToList(list, soundTrack);

                // Save
                if (await App.BellaNor.Database.AddFavoriteList(list))
                {
                    UserDialogs.Instance.Toast(string.Format(AppResources.ListCreated, namePrompt.Value));
                }
                else
                {
                    UserDialogs.Instance.Toast(string.Format(AppResources.CouldNotCreateList, namePrompt.Value));
                }
                return;
            }

            // Add to existing list
            var found = favLists.FirstOrDefault(x => x.Name.Equals(action));
            if (found != null)
            {
                var songList = string.IsNullOrEmpty(found.SongIndexes)
                                   ? new List<string>()
                                   : found.SongIndexes.Split(',').ToList();

                // Song exists, add anyway?
                if (songList.Any(x => x.Equals(soundTrack.Id.ToString())))
                {
                    if (!await DisplayAlert(AppResources.AddToOwnList, string.Format(AppResources.ExistsInPlaylist, soundTrack.Title, found.Name), AppResources.Yes, AppResources.No))
                        return;
                }

                songList.Add(soundTrack.Id.ToString());

                found.SongIndexes = string.Join(",", songList);
                VellelorHelpers.AddSoundTrackPlayTimeToList(found, soundTrack);

                if (await App.BellaNor.Database.UpdateFavoriteList(found))
                {
                    UserDialogs.Instance.Toast(string.Format(AppResources.AddedToList, found.Name));
                }
                else
                {
                    UserDialogs.Instance.Toast(string.Format(AppResources.CouldNotAddToList, found.Name));
                }
            }
        }
        
        /// <summary>
        /// Builds the sheet from the player's flags: adding to a personal list is always offered,
        /// queueing needs Online and EditPlaylist, and preview needs SongPreview.
        /// </summary>
        private async Task SoundTrackOptionsClicked(SoundTrackSubListCell sender, EventArgs e)
        {
            if (sender == null)
                return;

            var item = (SoundTrack)sender.BindingContext;

            var itemIndex = _soundTracks.IndexOf(item);

            var operations = new List<string>();
            operations.Add(AppResources.AddToOwnList);

            if (App.BellaNor.CurrentPlayer.Online && App.BellaNor.CurrentPlayer.EditPlaylist)
                operations.Add(AppResources.AddToPlaylist);

            if (App.BellaNor.CurrentPlayer.SongPreview)
                operations.Add(AppResources.Preview);

            string action = await DisplayActionSheet(item.Title + " - " + item.Artist, AppResources.Cancel, null, operations.ToArray());
            // Only null is checked; Cancel matches no branch below, so it falls through and does
            // nothing.
            if (action == null)
                return;

            if (action.Equals(AppResources.AddToOwnList))
            {
                await AddListClicked(item);
            }
            else if (action.Equals(AppResources.AddToPlaylist))
            {
                // After confirmation the track is queued to play next.
                if (await DisplayAlert(item.Title + " - " + item.Artist, AppResources.AddToPlaylist + "?", AppResources.Yes, AppResources.No))
                    App.BellaNor.Playlist.PlayNext(item);
            }
            else if (action.Equals(AppResources.Preview))
            {
                // Shown as a popup page through the Rg.Plugins.Popup extension, not pushed on the
                // navigation stack.
                var preview = new Preview(item);
                await Navigation.PushPopupAsync(preview);
            }
        }

        /// <summary>
        /// A tap only offers queueing when the player is online and allows playlist edits; in every
        /// case the row is deselected afterwards.
        /// </summary>
        private async void LvSoundTracks_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            var item = (SoundTrack)e.Item;

            var doAdd = App.BellaNor.CurrentPlayer.Online && App.BellaNor.CurrentPlayer.EditPlaylist;

            if (doAdd)
                doAdd = await DisplayAlert(item.Title + " - " + item.Artist, AppResources.AddToPlaylist + "?", AppResources.Yes, AppResources.No);

            if (doAdd)
                App.BellaNor.Playlist.PlayNext(item);

            // Deselect
            lvSoundTracks.SelectedItem = null;
        }

        /// <summary>
        /// Runs on a worker thread. UI changes go through BeginInvokeOnMainThread. Any exception is
        /// swallowed, which leaves the list empty and _loaded false and hides the loading dialog.
        /// </summary>
        private void LoadData()
        {
            // Reset before the worker starts, so code reading it during the load sees an empty
            // collection.
            _soundTracks = new ObservableCollection<SoundTrack>();

            Task.Run(async () => 
            {
                try
                {
                    List<SoundTrack> soundTracks;
                    // Database genres store ids in a bracketed string; groups without a DbId carry
                    // their ids directly.
                    if (_group.DbId > 0)
                    {
                        var genre = await App.BellaNor.Database.GetGenre(_group.DbId);
                        if (genre == null)
                        {
                            // Returning here leaves _songIndexes unchanged and _loaded false; the
                            // loading dialog a favourite reload showed is hidden.
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                        
                        // For example "[3,7,11]" becomes "3,7,11" and then "3","7","11"; spaces
                        // are not trimmed, so "[3, 7]" yields " 7".
                        var songIndexes = genre.SongIndexes.Replace("[", "").Replace("]", "").Split(',');
                        _songIndexes = songIndexes.ToList();
                    }
                    else
                    {
                        _songIndexes = new List<string>();
                        foreach (var index in _group.SongIds)
                        {
                            _songIndexes.Add(index.ToString());
                        }
                    }

                    // Only larger lists show the loading dialog here; a favourite reload has
                    // already shown one.
                    if (_songIndexes.Count > 50)
                        UserDialogs.Instance.ShowLoading(AppResources.Loading);

                    soundTracks = await App.BellaNor.Database.GetSoundTracks(_songIndexes, false);
                    _soundTracks = new ObservableCollection<SoundTrack>(soundTracks);

                    // The favourites list is always the list with id 1.
                    _mainFavoriteList = await App.BellaNor.Database.GetFavoriteList(1);

                    // Add favorite to soundtracks
                    if (_mainFavoriteList != null && !string.IsNullOrEmpty(_mainFavoriteList.SongIndexes))
                    {
                        // Ids are compared as strings against each track's Id.ToString().
                        var songIndexes = _mainFavoriteList.SongIndexes.Split(',').ToList();

                        foreach (var song in _soundTracks)
                        {
                            if (songIndexes.Any(x => x.Equals(song.Id.ToString())))
                                song.IsFavorite = true;
                        }
                    }
                    
                    // An empty result still counts as loaded, so Android does not retry on the
                    // next appearance.
                    if (_soundTracks.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            lbNoResults.IsVisible = true;
                            lvSoundTracks.IsVisible = false;
                        });
                        UserDialogs.Instance.HideLoading();
                        _loaded = true;
                        return;
                    }

                    // On Android the list is bound 100 ms later than on other platforms.
                    if (Device.RuntimePlatform == Device.Android)
                        await Task.Delay(100);

                    // ItemsSource must be set on the main thread because this code runs inside
                    // Task.Run.
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        lvSoundTracks.ItemsSource = _soundTracks;
                    });

                    UserDialogs.Instance.HideLoading();
                    _loaded = true;
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideLoading();
                }
            });
        }

        /// <summary>
        /// A missing genre or an exception leaves `_loaded` false, so the next appearance on
        /// Android loads again.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_loaded && Device.RuntimePlatform == Device.Android)
                LoadData();
        }
    }
}
