/*
 * Shows the tracks of one stored favourite list, lets the user edit that list, and marks each
 * track that also appears in list 1. The list's order lives in `SongIndexes`, a comma-separated
 * string of track ids that may repeat. `LoadData` turns that string into `_soundTracks`, one row
 * per id whose track the database returns, and loads list 1 into `_mainFavoriteList`. Every edit
 * rewrites the id string, saves the list through `App.BellaNor.Database`, and only on success
 * changes the rows or reloads them. Row positions are mapped back to string entries with
 * `EntryIndex`, so `_soundTracks` must still match the saved string whenever an edit runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;

using QuanoRia.Resources;
using BellaNor;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;

using Xamarin.Forms;

namespace QuanoRia
{
    public partial class AllListsFavorites : ContentPage
    {
        /// <summary>
        /// The list shown on this page; its `SongIndexes` string is edited in place and then saved.
        /// </summary>
        FavoriteList _favoriteList;
        /// <summary>
        /// List 1, whose ids set each row's `IsFavorite` flag; it is assigned in `LoadData` and is
        /// the same object as `_favoriteList` when this page shows list 1.
        /// </summary>
        FavoriteList _mainFavoriteList;
        /// <summary>
        /// One row per loaded entry in `SongIndexes` order; it is replaced by a new collection on
        /// every `LoadData` run.
        /// </summary>
        ObservableCollection<SoundTrack> _soundTracks;
        /// <summary>
        /// Set at the end of every normal `LoadData` exit so `OnAppearing` loads only once on
        /// Android.
        /// </summary>
        bool _loaded;


        /// <summary>
        /// Loading starts here on iOS and in `OnAppearing` on Android, so on other platforms the
        /// list stays empty.
        /// </summary>
        public AllListsFavorites(FavoriteList favoriteList)
        { 
            InitializeComponent();

            _favoriteList = favoriteList;
            Title = favoriteList.Name;

            // Each cell gets the favourite-toggle and options callbacks, and each receives the
            // tapped cell as sender.
            lvSoundTracks.ItemTemplate = new DataTemplate(() => new SoundTrackSubListCell(FavoriteClicked, SoundTrackOptionsClicked));

            if (Device.RuntimePlatform == Device.iOS)
                LoadData();

        }

        /// <summary>
        /// List 1 can only be copied; any other list can also be deleted, renamed, sent to the
        /// player or loaded into its playlist, and each successful database change pops the page.
        /// </summary>
        async void ToolbarItemActionFavoriteList(object sender, EventArgs e)
        {
            string action;

            // Passing null as the destructive button hides Delete for list 1.
            if (_favoriteList.Id.Equals(1))
                action = await DisplayActionSheet(AppResources.ListOptions, AppResources.Cancel, null, AppResources.CopyList);
            else
                action = await DisplayActionSheet(AppResources.ListOptions, AppResources.Cancel, AppResources.DeleteList, AppResources.CopyList, AppResources.RenameList, AppResources.SendtoPlayer, AppResources.LoadtoPlayer);

            // A null result means the sheet was dismissed without any button.
            if (action == null || action.Equals(AppResources.Cancel))
                return;

            if (action.Equals(AppResources.DeleteList))
            {
                bool response = await DisplayAlert(AppResources.DeleteList, String.Format(AppResources.ConfirmDeleteList, _favoriteList.Name), AppResources.Yes, AppResources.No);
                if (response)
                {
                    // The page is popped only when the delete succeeds; on failure it stays open
                    // with a toast.
                    if (await App.BellaNor.Database.DeleteFavoriteList(_favoriteList))
                    {
                        UserDialogs.Instance.Toast(String.Format(AppResources.DeletedList, _favoriteList.Name));
                        await Navigation.PopAsync();
                    }
                    else
                        UserDialogs.Instance.Toast(String.Format(AppResources.CouldNotDeletedList, _favoriteList.Name));
                }

            }
            else if (action.Equals(AppResources.CopyList))
            {
                // Both a null and an empty id string stop the copy before any prompt appears.
                if (String.IsNullOrEmpty(_favoriteList.SongIndexes))
                {
                    await DisplayAlert(AppResources.CopyList, AppResources.NoSoundTracksInList, AppResources.Ok);
                    return;
                }

                PromptResult result = await UserDialogs.Instance.PromptAsync(AppResources.EnterNameCopyList, AppResources.CopyList, AppResources.Ok, AppResources.Cancel, AppResources.Name);
                if (!result.Ok)
                    return;

                // A blank or whitespace-only name falls back to the original list's name, so two
                // lists with the same name can exist.
                string name = String.IsNullOrWhiteSpace(result.Value) ? _favoriteList.Name : result.Value;

                // No `Id` is set, so `AddFavoriteList` stores this as a new record holding the
                // same id string and count.
                FavoriteList copy = new FavoriteList
                {
                    Name = name,
                    SongCount = _favoriteList.SongCount,
                    SongIndexes = _favoriteList.SongIndexes,
                };

                // The ids are fetched so their play time can be added to the copy; square brackets
                // are stripped first, as in `LoadData`.
                string[] indexes = _favoriteList.SongIndexes.Replace("[", "").Replace("]", "").Split(',');
                var tracks = await App.BellaNor.Database.GetSoundTracks(indexes.ToList());
                VellelorHelpers.AddSoundTrackPlayTimeToList(copy, tracks);

                if (await App.BellaNor.Database.AddFavoriteList(copy))
                {
                    UserDialogs.Instance.Toast(String.Format(AppResources.ListCreated, name));
                    await Navigation.PopAsync();
                }
                else
                    UserDialogs.Instance.Toast(String.Format(AppResources.CouldNotCreateList, name));

            }
            else if (action.Equals(AppResources.RenameList))
            {
                // The prompt starts with the current name filled in.
                PromptConfig config = new PromptConfig
                {
                    Title = AppResources.RenameList,
                    Message = AppResources.EnterNameList,
                    OkText = AppResources.Ok,
                    CancelText = AppResources.Cancel,
                    Placeholder = AppResources.Name,
                    Text = _favoriteList.Name
                };

                var result = await UserDialogs.Instance.PromptAsync(config);
                if (!result.Ok)
                    return;

                string name = String.IsNullOrWhiteSpace(result.Value) ? _favoriteList.Name : result.Value;

                string oldName = _favoriteList.Name;
                _favoriteList.Name = name;
                if (await App.BellaNor.Database.UpdateFavoriteList(_favoriteList))
                {
                    UserDialogs.Instance.Toast(String.Format(AppResources.ListRenamedTo, name));
                    await Navigation.PopAsync();
                }
                else
                {
                    _favoriteList.Name = oldName;
                    UserDialogs.Instance.Toast(String.Format(AppResources.CouldNotRenameToList, name));
                }
            }
            else if (action.Equals(AppResources.SendtoPlayer))
            {
                // Both player actions require the current player's `Favorits` flag.
                if (!App.BellaNor.CurrentPlayer.Favorits)
                {
                    await DisplayAlert(AppResources.SendtoPlayer, AppResources.FunctionNotActivated, AppResources.Ok);
                    return;
                }

                if (String.IsNullOrEmpty(_favoriteList.SongIndexes))
                {
                    await DisplayAlert(AppResources.SendtoPlayer, AppResources.NoSoundTracksInList, AppResources.Ok);
                    return;
                }

                bool response = await DisplayAlert(AppResources.SendtoPlayer, String.Format(AppResources.SendListtoPlayer, _favoriteList.Name), AppResources.Yes, AppResources.No);
                if (response)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    if (await App.BellaNor.Lists.SendListToPlayer(_favoriteList, SendToPlayerType.Add))
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Toast(String.Format(AppResources.SentToPlayer, _favoriteList.Name));
                        // Flags `ProgramLists` to refresh, presumably because its data changed on
                        // the player.
                        ProgramLists.Refresh = true;
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        UserDialogs.Instance.Toast(String.Format(AppResources.CouldNotSendToPlayer, _favoriteList.Name));
                    }
                }

            }
            else if (action.Equals(AppResources.LoadtoPlayer))
            {
                if (!App.BellaNor.CurrentPlayer.Favorits)
                {
                    await DisplayAlert(AppResources.LoadtoPlayer, AppResources.FunctionNotActivated, AppResources.Ok);
                    return;
                }

                if (String.IsNullOrEmpty(_favoriteList.SongIndexes))
                {
                    await DisplayAlert(AppResources.LoadtoPlayer, AppResources.NoSoundTracksInList, AppResources.Ok);
                    return;
                }


                string loadChoice = await DisplayActionSheet(AppResources.LoadtoPlayer, AppResources.Cancel, null, AppResources.AddToPlaylist, AppResources.ReplaceCurrentPlaylist);
                if (loadChoice == null)
                    return;

                if (loadChoice.Equals(AppResources.AddToPlaylist) || loadChoice.Equals(AppResources.ReplaceCurrentPlaylist))
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);
                    // "Add" maps to `AddAndPlay` and "Replace" to `ReplaceAndPlay`; the loading
                    // overlay is hidden before either outcome is reported.
                    bool sent = await App.BellaNor.Lists.SendListToPlayer(_favoriteList, loadChoice.Equals(AppResources.AddToPlaylist) ? SendToPlayerType.AddAndPlay : SendToPlayerType.ReplaceAndPlay);
                    UserDialogs.Instance.HideLoading();
                    if (sent)
                        UserDialogs.Instance.Toast(String.Format(AppResources.AddedToPlaylist, _favoriteList.Name));
                    else
                        await DisplayAlert(loadChoice, String.Format(AppResources.CouldNotSendToPlayer, _favoriteList.Name), AppResources.Ok);
                }

            }
        }

        /// <summary>
        /// The flag is flipped first and then `_mainFavoriteList` is changed to match; after a
        /// successful save the page either reloads or drops the row.
        /// </summary>
        async Task FavoriteClicked(SoundTrackSubListCell sender, EventArgs e)
        {
            if (sender == null)
                return;

            SoundTrack soundTrack = (SoundTrack)sender.BindingContext;

            soundTrack.IsFavorite = !soundTrack.IsFavorite;

            if (soundTrack.IsFavorite)
            {
                // An empty string gives an empty list rather than a single empty entry, so adding
                // to an empty list gives "42" and not ",42".
                List<string> songList = String.IsNullOrEmpty(_mainFavoriteList.SongIndexes) ? new List<string>() : _mainFavoriteList.SongIndexes.Split(',').ToList();
                songList.Add(soundTrack.Id.ToString());
                _mainFavoriteList.SongIndexes = String.Join(",", songList);

                VellelorHelpers.AddSoundTrackPlayTimeToList(_mainFavoriteList, soundTrack);

                // A reload rebuilds every row's `IsFavorite` from the saved list.
                if (await App.BellaNor.Database.UpdateFavoriteList(_mainFavoriteList))
                    UpdateSoundTrack();
            }
            else
            {
                // There is nothing to remove from an empty list, so the toggled flag is kept and
                // nothing is saved.
                if (String.IsNullOrEmpty(_mainFavoriteList.SongIndexes))
                    return;

                List<string> songList = _mainFavoriteList.SongIndexes.Split(',').ToList();
                // On list 1 the tapped row's own entry goes; elsewhere the first occurrence of the id.
                if (_favoriteList.Id.Equals(1))
                    songList.RemoveAt(EntryIndex(songList, _soundTracks.IndexOf(soundTrack)));
                else
                    songList.Remove(soundTrack.Id.ToString());
                _mainFavoriteList.SongIndexes = String.Join(",", songList);

                // Play time is subtracted whichever entry was removed.
                VellelorHelpers.SubtractSoundTrackPlayTimeToList(_mainFavoriteList, soundTrack);

                if (await App.BellaNor.Database.UpdateFavoriteList(_mainFavoriteList))
                {
                    // On list 1 an unfavourited track no longer belongs on this page, so only its
                    // row is removed; other pages reload to refresh the flags of any rows sharing
                    // the id.
                    if (_favoriteList.Id.Equals(1))
                        _soundTracks.Remove(soundTrack);
                    else
                        UpdateSoundTrack();
                }
            }
        }

        /// <summary>
        /// Shows the overlay that `LoadData` hides when it finishes.
        /// </summary>
        void UpdateSoundTrack()
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            LoadData();
        }


        /// <summary>
        /// Offers every stored list except this one and list 1, with a "new list" entry first, then
        /// adds the track to the chosen or newly created list.
        /// </summary>
        async Task AddListClicked(SoundTrack soundTrack)
        {
            var favLists = await App.BellaNor.Database.GetFavoriteLists(false);
            // `GetFavoriteLists(false)` is awaited once; the same filtered set is used for the
            // duplicate-name check and the name lookup.
            favLists = favLists.Where(x => !x.Id.Equals(_favoriteList.Id) && !x.Id.Equals(1)).ToList();

            var lists = favLists.Select(x => x.Name).ToList();
            lists.Insert(0, AppResources.NewList);

            String[] buttons = lists.ToArray();
            string result = await DisplayActionSheet(AppResources.AddToOwnList, AppResources.Cancel, null, buttons);

            if (result == null || result.Equals(AppResources.Cancel))
                return;

            if (result.Equals(AppResources.NewList))
            {
                var namePrompt = await UserDialogs.Instance.PromptAsync(AppResources.EnterNameNewList, AppResources.CreateList, AppResources.Create, AppResources.Cancel, AppResources.Name);
                // Both a cancelled prompt and a blank name end without creating anything.
                if (!namePrompt.Ok || String.IsNullOrWhiteSpace(namePrompt.Value))
                    return;

                // The duplicate check compares names exactly and only against the lists that were
                // offered.
                if (favLists.Any(x => x.Name.Equals(namePrompt.Value)))
                {
                    await DisplayAlert(AppResources.CreateList, String.Format(AppResources.ListExists, namePrompt.Value), AppResources.Ok);
                    return;
                }

                // A new list starts with a count of 1 and an id string holding only this track's
                // id.
                FavoriteList list = new FavoriteList
                {
                    Name = namePrompt.Value,
                    SongCount = 1,
                    SongIndexes = soundTrack.Id.ToString(),
                };

                VellelorHelpers.AddSoundTrackPlayTimeToList(list, soundTrack);

                if (await App.BellaNor.Database.AddFavoriteList(list))
                    UserDialogs.Instance.Toast(String.Format(AppResources.ListCreated, namePrompt.Value));
                else
                    UserDialogs.Instance.Toast(String.Format(AppResources.CouldNotCreateList, namePrompt.Value));
            }
            else
            {
                // The list is found by its displayed name, so the first list with that name is
                // used when names repeat.
                var found = favLists.FirstOrDefault(x => x.Name.Equals(result));

                if (found != null)
                {
                    List<string> songList = String.IsNullOrEmpty(found.SongIndexes) ? new List<string>() : found.SongIndexes.Split(',').ToList();
                    // A track already in the list is added again only if the user confirms, which
                    // produces a repeated id.
                    if (songList.Any(x => x.Equals(soundTrack.Id.ToString())))
                    {
                        bool response = await DisplayAlert(AppResources.AddToOwnList, String.Format(AppResources.ExistsInPlaylist, soundTrack.Title, found.Name), AppResources.Yes, AppResources.No);
                        if (!response)
                            return;
                    }

                    songList.Add(soundTrack.Id.ToString());
                    found.SongIndexes = String.Join(",", songList);

                    VellelorHelpers.AddSoundTrackPlayTimeToList(found, soundTrack);

                    if (await App.BellaNor.Database.UpdateFavoriteList(found))
                        UserDialogs.Instance.Toast(String.Format(AppResources.AddedToList, found.Name));
                    else
                        UserDialogs.Instance.Toast(String.Format(AppResources.CouldNotAddToList, found.Name));
                }
            }
        }

        /// <summary>
        /// Builds the options from the row's position and player flags; each list edit saves first
        /// and then changes `_soundTracks` the same way, so rows and entries stay aligned.
        /// </summary>
        async Task SoundTrackOptionsClicked(SoundTrackSubListCell sender, EventArgs e)
        {
            if (sender == null)
                return;

            var item = (SoundTrack)sender.BindingContext;
            // Row position; reordering and deletion act on the entry it shows (EntryIndex).
            var index = _soundTracks.IndexOf(item);

            List<string> options = new List<string>();
            options.Add(AppResources.AddToOwnList);

            if (index != 0)
                options.Add(AppResources.MoveUp);

            if (!(index + 1).Equals(_soundTracks.Count))
                options.Add(AppResources.MoveDown);

            options.Add(AppResources.Copy);

            // Adding to the playlist needs the player online and allowing playlist edits, the same
            // check as a row tap.
            if (App.BellaNor.CurrentPlayer.Online && App.BellaNor.CurrentPlayer.EditPlaylist)
                options.Add(AppResources.AddToPlaylist);

            if (App.BellaNor.CurrentPlayer.SongPreview)
                options.Add(AppResources.Preview);

            // Delete is passed as the destructive button, so it is offered for every row.
            string action = await DisplayActionSheet(item.Title + " - " + item.Artist, AppResources.Cancel, AppResources.Delete, options.ToArray());
            if (action == null)
                return;

            if (action.Equals(AppResources.AddToOwnList))
            {
                await AddListClicked(item);
            }
            else if (action.Equals(AppResources.Delete))
            {
                bool response = await DisplayAlert(AppResources.Delete, String.Format(AppResources.DeleteSoundTrack, item.Title + " - " + item.Artist), AppResources.Yes, AppResources.No);
                if (response)
                {
                    List<string> songList = _favoriteList.SongIndexes.Split(',').ToList();
                    // Removes the row's own entry, not the first with its id, because a list may
                    // hold the same id more than once.
                    songList.RemoveAt(EntryIndex(songList, index));

                    // The id string is saved before the row is removed, and the row stays if
                    // saving fails.
                    _favoriteList.SongIndexes = String.Join(",", songList);

                    VellelorHelpers.SubtractSoundTrackPlayTimeToList(_favoriteList, item);

                    if (await App.BellaNor.Database.UpdateFavoriteList(_favoriteList))
                        _soundTracks.Remove(item);
                }

            }
            else if (action.Equals(AppResources.MoveUp))
            {
                // Also guarded by the options list, which leaves out "Move up" for row 0.
                if (index == 0)
                    return;

                List<string> songList = _favoriteList.SongIndexes.Split(',').ToList();
                var songId = item.Id.ToString();
                // Both entry positions are taken before any change, because `EntryIndex` reads
                // `_soundTracks`, which is moved only after saving. Removing the later entry does
                // not shift the earlier one: "5,8,2" with index 2 gives above 1, removal gives
                // "5,8", and the insert gives "5,2,8".
                var above = EntryIndex(songList, index - 1);
                songList.RemoveAt(EntryIndex(songList, index));
                // Moves the entry to just before the entry of the row above.
                songList.Insert(above, songId);

                _favoriteList.SongIndexes = String.Join(",", songList);

                if (await App.BellaNor.Database.UpdateFavoriteList(_favoriteList))
                    _soundTracks.Move(index, index - 1);

            }
            else if (action.Equals(AppResources.MoveDown))
            {
                if (index == _soundTracks.Count - 1)
                    return;

                List<string> songList = _favoriteList.SongIndexes.Split(',').ToList();
                var songId = item.Id.ToString();
                // The removed entry lies before the entry below it, so inserting at that entry's
                // old position puts the id just after it: "5,8,2" with index 0 gives below 1,
                // removal gives "8,2", and the insert gives "8,5,2".
                var below = EntryIndex(songList, index + 1);
                songList.RemoveAt(EntryIndex(songList, index));
                songList.Insert(below, songId);

                _favoriteList.SongIndexes = String.Join(",", songList);

                if (await App.BellaNor.Database.UpdateFavoriteList(_favoriteList))
                    _soundTracks.Move(index, index + 1);

            }
            else if (action.Equals(AppResources.Copy))
            {
                // The copy is appended as a repeated id at the end of the string and shown as a
                // cloned row at the end of the list.
                List<string> songList = _favoriteList.SongIndexes.Split(',').ToList();
                songList.Add(item.Id.ToString());
                _favoriteList.SongIndexes = String.Join(",", songList);

                VellelorHelpers.AddSoundTrackPlayTimeToList(_favoriteList, item);

                if (await App.BellaNor.Database.UpdateFavoriteList(_favoriteList))
                    _soundTracks.Add(item.Clone());
            }
            else if (action.Equals(AppResources.AddToPlaylist))
            {
                bool response = await DisplayAlert(item.Title + " - " + item.Artist, AppResources.AddToPlaylist + "?", AppResources.Yes, AppResources.No);
                if (response)
                {
                    // Only the player's playlist changes; the stored list is left alone.
                    App.BellaNor.Playlist.PlayNext(item);
                }

            }
            else if (action.Equals(AppResources.Preview))
            {
                // The preview opens as a popup over this page.
                var popup = new Preview(item);
                await Navigation.PushPopupAsync(popup);
            }

        }

        /// <summary>
        /// Position in SongIndexes of the entry a row shows. An id whose track the database lacks
        /// has no row, so each row takes the next entry with its id after the row above's.
        /// </summary>
        int EntryIndex(List<string> songList, int row)
        {
            // Starts at -1 so the first search begins at entry 0. For "7,3,7,9" with no track for
            // 3, the rows are 7, 7 and 9; row 1 finds "7" at 0 and then at 2, and row 2 finds "9"
            // from 3 onward.
            int entry = -1;
            for (int i = 0; i <= row; i++)
                entry = songList.IndexOf(_soundTracks[i].Id.ToString(), entry + 1);
            return entry;
        }

        /// <summary>
        /// Tapping a row offers only "add to playlist", and only when the player is online and
        /// editable; otherwise it just clears the selection.
        /// </summary>
        async void LvSoundTracks_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            var item = (SoundTrack)e.Item;

            bool response = App.BellaNor.CurrentPlayer.Online && App.BellaNor.CurrentPlayer.EditPlaylist;

            if (response)
                response = await DisplayAlert(item.Title + " - " + item.Artist, AppResources.AddToPlaylist + "?", AppResources.Yes, AppResources.No);

            if (response)
                App.BellaNor.Playlist.PlayNext(item);

            // Clearing the selection removes the tap highlight, so the same row can be tapped
            // again.
            lvSoundTracks.SelectedItem = null;
        }

        /// <summary>
        /// Runs on a worker thread: it parses the id string, fetches the tracks, builds one row per
        /// id that has a track, marks the rows found in list 1, and hands the rows to the list view
        /// on the main thread.
        /// </summary>
        void LoadData()
        {
            Task.Run(async () =>
            {
                // No ids means an empty list and a track request for an empty list.
                string[] indexes = new string[] { };

                if (!String.IsNullOrEmpty(_favoriteList.SongIndexes))
                    indexes = _favoriteList.SongIndexes.Replace("[", "").Replace("]", "").Split(',');

                List<string> indexesList = indexes.ToList();

                // The overlay is shown only for lists of more than 50 entries, unless a caller has
                // already shown it; every exit below hides it.
                if (indexesList.Count > 50)
                    UserDialogs.Instance.ShowLoading(AppResources.Loading);

                var soundTracks = await App.BellaNor.Database.GetSoundTracks(indexesList);
                // A null result leaves the current rows and `ItemsSource` unchanged.
                if (soundTracks == null)
                {
                    UserDialogs.Instance.HideLoading();
                    _loaded = true;
                    return;
                }

                // Sorts the tracks by the first position of their id in the string.
                soundTracks = soundTracks.OrderBy(d => indexesList.IndexOf(d.Id.ToString())).ToList();

                _soundTracks = new ObservableCollection<SoundTrack>();

                // Rows follow the string's order, and ids with no returned track get no row, which
                // is the gap `EntryIndex` allows for.
                foreach (var index in indexesList)
                {
                    var item = soundTracks.FirstOrDefault(x => index.Equals(x.Id.ToString()));
                    if (item != null)
                    {
                        // An id that already has a row gets a clone, so each row has its own
                        // object and its own `IsFavorite` flag.
                        if (_soundTracks.Any(x => index.Equals(x.Id.ToString())))
                            _soundTracks.Add(item.Clone());
                        else
                            _soundTracks.Add(item);
                    }
                }

                // `GetFavoriteList(1)` is awaited for every page except list 1, which reuses its
                // own object so edits made through either field are the same.
                if (_favoriteList.Id.Equals(1))
                    _mainFavoriteList = _favoriteList;
                else
                    _mainFavoriteList = await App.BellaNor.Database.GetFavoriteList(1);

                // If list 1 is missing or empty, no row is marked, because new rows start
                // unflagged.
                if (_mainFavoriteList != null && !String.IsNullOrEmpty(_mainFavoriteList.SongIndexes))
                {
                    List<string> songList = _mainFavoriteList.SongIndexes.Split(',').ToList();
                    foreach (var sound in _soundTracks)
                    {
                        if (songList.Any(x => x.Equals(sound.Id.ToString())))
                            sound.IsFavorite = true;
                    }
                }

                // An empty result shows the "no results" label instead of the list, and
                // `ItemsSource` is left unchanged.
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

                // Android waits a further 100 ms before the rows are bound.
                if (Device.RuntimePlatform == Device.Android)
                    await Task.Delay(100);

                Device.BeginInvokeOnMainThread(() => {
                    lvSoundTracks.ItemsSource = _soundTracks;
                });

                UserDialogs.Instance.HideLoading();
                _loaded = true;
            });
        }

        /// <summary>
        /// On Android the load happens on the first appearance only; `_loaded` stops later
        /// appearances from reloading.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!_loaded && Device.RuntimePlatform == Device.Android)
                LoadData();
        }
    }
}
