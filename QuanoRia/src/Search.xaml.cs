/*
 * Runs a modal sound-track search page. The search bar and two BPM entries all lead to
 * SearchSoundTracks, which queries the database, marks tracks found in favorite list 1 as
 * favorites, and shows either the track list or a no-results label. Typing is throttled: each
 * change cancels the pending 500 ms delay and starts a new one, so a query runs only after the
 * user pauses. Favorite toggles and additions to lists rewrite a comma-separated SongIndexes
 * string, adjust play time through helpers and save to the database. _mainFavoriteList is assigned
 * only inside SearchSoundTracks, so favorite toggling depends on a search having loaded it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using QuanoRia.Resources;

using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace QuanoRia
{
    public partial class Search : ContentPage
    {
        /// <summary>
        /// Favorite list with Id 1, reloaded after each query that returns tracks; FavoriteClicked
        /// edits and saves this same instance.
        /// </summary>
        private FavoriteList _mainFavoriteList;
        /// <summary>
        /// Tracks currently bound to the list view, rebuilt from each query result.
        /// </summary>
        private ObservableCollection<SoundTrack> _soundTracks;
        /// <summary>
        /// Trimmed text of the latest query. SbSearch_TextChanged compares against it to skip
        /// repeats, UpdateSoundTrack reruns it, and clearing the search bar resets it to null.
        /// </summary>
        private string _lastSearch;

        /// <summary>
        /// Token source for the pending throttle delay; it is replaced and the old one cancelled on
        /// every search-bar text change.
        /// </summary>
        CancellationTokenSource throttleCts = new CancellationTokenSource();
        private int _bpmMaxLength = 3;


        /// <summary>
        /// Wires every event handler and builds cells that receive FavoriteClicked and
        /// SoundTrackOptionsClicked as callbacks, so cell buttons call back into this page.
        /// </summary>
        public Search()
        {
            InitializeComponent();

            ToolbarItems.Add(new ToolbarItem(AppResources.Close, Images.NavbarClose, () =>
            {
                Navigation.PopModalAsync();
            }));

            Title = AppResources.Search;
            sbSearch.Placeholder = AppResources.SearchBy;
            sbSearch.TextChanged += SbSearch_TextChanged;
            sbSearch.SearchButtonPressed += SbSearch_SearchButtonPressed;

            etBpmFilterMin.TextChanged += EtBpmFilter_TextChanged;
            etBpmFilterMax.TextChanged += EtBpmFilter_TextChanged;

            // Return in the min entry moves focus to the max entry, and return in the max entry
            // runs the filtered search just like the filter button.
            etBpmFilterMin.Completed += (sender, e) =>
            {
                etBpmFilterMax.Focus();
            };

            etBpmFilterMax.Completed += BtnBpmFilters_Clicked;

            btnBpmFilters.Clicked += BtnBpmFilters_Clicked;


            lvSoundTracks.ItemTemplate = new DataTemplate(() =>
            {
                return new SoundTrackSearchCell(FavoriteClicked, SoundTrackOptionsClicked);
            });
            lvSoundTracks.ItemTapped += LvSoundTracks_ItemTapped;

            lbNoResults.Text = AppResources.NoResults;
        }

        /// <summary>
        /// Shared by both BPM entries; the sender is the entry whose text changed.
        /// </summary>
        void EtBpmFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as Entry;

            // Rejects anything longer than _bpmMaxLength characters (3, so at most 999) or anything
            // non-numeric by putting the previous text back. An empty or whitespace value is
            // allowed so the field can be cleared. Setting Text raises TextChanged again with the
            // old value, which then passes.
            if (e.NewTextValue.Length > _bpmMaxLength || 
                (!string.IsNullOrWhiteSpace(e.NewTextValue) 
                && !int.TryParse(e.NewTextValue, out _)))
            {
                entry.Text = e.OldTextValue ?? string.Empty;
            }
        }


        /// <summary>
        /// Uses the current search text, which may be null or empty; SearchSoundTracks still
        /// queries when either BPM field has text.
        /// </summary>
        private async void BtnBpmFilters_Clicked(object sender, EventArgs e)
        {
            await SearchSoundTracks(sbSearch.Text?.Trim());
        }

        /// <summary>
        /// Unlike typing, this runs at once with no throttle and disables the search bar while the
        /// query runs. Blank text clears the list and hides the no-results label instead of
        /// querying.
        /// </summary>
        private async void SbSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(sbSearch.Text))
            {
                lvSoundTracks.ItemsSource = null;
                lvSoundTracks.IsVisible = true;
                lbNoResults.IsVisible = false;
                return;
            }

            sbSearch.IsEnabled = false;
            await SearchSoundTracks(sbSearch.Text.Trim());
            sbSearch.IsEnabled = true;
        }

        /// <summary>
        /// Interlocked.Exchange installs a fresh token source and cancels the previous one, so an
        /// earlier delay ends as cancelled and its OnlyOnRanToCompletion continuation never runs.
        /// Example: typing "a" then "b" quickly cancels the "a" delay, and only "ab" is searched,
        /// 500 ms after the last key.
        /// </summary>
        private void SbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();

            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                _lastSearch = null;
                lvSoundTracks.ItemsSource = null;
                lvSoundTracks.IsVisible = true;
                lbNoResults.IsVisible = false;
            }
            else
            {
                // The continuation is scheduled on the UI synchronization context captured here,
                // so SearchSoundTracks can update controls; its task is not awaited.
                Task.Delay(TimeSpan.FromMilliseconds(500), throttleCts.Token)
                    .ContinueWith(_ =>
                    {
                        if (!string.IsNullOrEmpty(e.NewTextValue))
                        {
                            // The search is skipped when the trimmed text matches the last search
                            // run, so adding or removing only surrounding spaces does not query
                            // again.
                            if (string.IsNullOrEmpty(e.OldTextValue) || !e.NewTextValue.Trim().Equals(_lastSearch))
                            {
                                SearchSoundTracks(e.NewTextValue.Trim());
                            }
                        }
                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// When the player is offline or playlist editing is off, the tap opens the options sheet;
        /// otherwise it only asks whether to queue the track to play next.
        /// </summary>
        private async void LvSoundTracks_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null) return;

            var item = (SoundTrack)e.Item;

            if (!App.BellaNor.CurrentPlayer.Online || !App.BellaNor.CurrentPlayer.EditPlaylist)
            {
                await OpenSoundTrackOptions(item);
            }
            else
            {
                bool playnext = await DisplayAlert(item.Title + " - " + item.Artist, $"{AppResources.AddToPlaylist}?", AppResources.Yes, AppResources.No);
                if (playnext)
                {
                    App.BellaNor.Playlist.PlayNext(item);
                }
            }

            lvSoundTracks.SelectedItem = null; //manual deselect in case of playing a song so it always get grey after the alert popup
        }

        /// <summary>
        /// Flips IsFavorite first, then edits list 1's ids. Adding appends the id; removing drops
        /// its first occurrence, e.g. "4,9" minus track 9 becomes "4". After a successful save the
        /// last search is rerun so favorite flags are recomputed from the stored list.
        /// </summary>
        private async Task FavoriteClicked(SoundTrackSearchCell sender, EventArgs e)
        {
            if (sender == null) return;

            var item = (SoundTrack)sender.BindingContext;
            item.IsFavorite = !item.IsFavorite;

            if (item.IsFavorite) //Add
            {
                // An empty SongIndexes becomes an empty list, because splitting an empty string
                // would yield one empty entry.
                var list = string.IsNullOrEmpty(_mainFavoriteList.SongIndexes) ? new List<string>() : _mainFavoriteList.SongIndexes.Split(',').ToList();
                list.Add(item.Id.ToString());

                _mainFavoriteList.SongIndexes = string.Join(",", list);
                BellaNor.VellelorHelpers.AddSoundTrackPlayTimeToList(_mainFavoriteList, item);
                var result = await App.BellaNor.Database.UpdateFavoriteList(_mainFavoriteList);
                if (result)
                    UpdateSoundTrack(item);
            }
            else //Remove
            {
                if (string.IsNullOrEmpty(_mainFavoriteList.SongIndexes))
                    return;

                var list = _mainFavoriteList.SongIndexes.Split(',').ToList();
                list.Remove(item.Id.ToString());

                _mainFavoriteList.SongIndexes = string.Join(",", list);
                BellaNor.VellelorHelpers.SubtractSoundTrackPlayTimeToList(_mainFavoriteList, item);
                var result = await App.BellaNor.Database.UpdateFavoriteList(_mainFavoriteList);
                if (result)
                    UpdateSoundTrack(item);
            }
        }

        /// <summary>
        /// Reruns the last query behind a loading overlay; being async void, callers continue
        /// without waiting for the refresh.
        /// </summary>
        private async void UpdateSoundTrack(SoundTrack soundTrack)
        {
            UserDialogs.Instance.ShowLoading(AppResources.Loading);
            await SearchSoundTracks(_lastSearch);
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Callback from a cell's options button; opens the same sheet a tap opens when queueing is
        /// unavailable.
        /// </summary>
        private async Task SoundTrackOptionsClicked(SoundTrackSearchCell sender, EventArgs e)
        {
            if (sender == null) return;

            var item = (SoundTrack)sender.BindingContext;
            await OpenSoundTrackOptions(item);
        }

        /// <summary>
        /// AddToOwnList is always offered; AddToPlaylist appears only when the player is online
        /// with playlist editing, and Preview only when SongPreview is set. The returned label is
        /// matched against these resource strings; a dismissed sheet returns null and does nothing.
        /// </summary>
        private async Task OpenSoundTrackOptions(SoundTrack item)
        {
            var options = new List<string>()
            {
                AppResources.AddToOwnList
            };

            if (App.BellaNor.CurrentPlayer.Online && App.BellaNor.CurrentPlayer.EditPlaylist)
            {
                options.Add(AppResources.AddToPlaylist);
            }

            if (App.BellaNor.CurrentPlayer.SongPreview)
            {
                options.Add(AppResources.Preview);
            }

            var action = await DisplayActionSheet(item.Title + " - " + item.Artist, AppResources.Cancel, null, options.ToArray());
            if (action == null) return;

            if (action.Equals(AppResources.AddToOwnList))
            {
                await AddListClicked(item);
            }
            else if (action.Equals(AppResources.AddToPlaylist))
            {
                var playnext = await DisplayAlert(item.Title + " - " + item.Artist, $"{AppResources.AddToPlaylist}?", AppResources.Yes, AppResources.No);
                if (playnext)
                {
                    App.BellaNor.Playlist.PlayNext(item);
                }
            }
            else if (action.Equals(AppResources.Preview))
            {
                await Navigation.PushPopupAsync(new Preview(item));
            }

        }

        /// <summary>
        /// Offers every favorite list except Id 1, which FavoriteClicked manages, with a NewList
        /// entry inserted first. A new list is created holding just this track; an existing list is
        /// updated and saved, with a toast reporting success or failure.
        /// </summary>
        private async Task AddListClicked(SoundTrack soundTrack)
        {
            var favLists = await App.BellaNor.Database.GetFavoriteLists();
            favLists = favLists.Where((x) => !x.Id.Equals(1)).ToList();

            var choices = favLists.Select(x => x.Name).ToList();
            choices.Insert(0, AppResources.NewList);

            var result = await DisplayActionSheet(AppResources.AddToPlaylist, AppResources.Cancel, null, choices.ToArray());
            if (result == null || result.Equals(AppResources.Cancel)) return;

            //Add to new playlist
            if (result.Equals(AppResources.NewList))
            {
                var nameResult = await UserDialogs.Instance.PromptAsync(AppResources.EnterNameNewList, AppResources.CreateList, AppResources.Create, AppResources.Cancel, AppResources.Name);

                if (!nameResult.Ok || string.IsNullOrWhiteSpace(nameResult.Value)) return;

                // The duplicate check is exact, case-sensitive equality against the names just
                // offered.
                if (favLists.Any(x => x.Name.Equals(nameResult.Value)))
                {
                    await DisplayAlert(AppResources.CreateList, string.Format(AppResources.ListExists, nameResult.Value), AppResources.Ok);
                    return;
                }
                // A new list holds only this track, so SongCount starts at 1 and SongIndexes is
                // just its id.
                var newFavoriteList = new FavoriteList()
                {
                    Name = nameResult.Value,
                    SongCount = 1,
                    SongIndexes = soundTrack.Id.ToString()
                };
                BellaNor.VellelorHelpers.AddSoundTrackPlayTimeToList(newFavoriteList, soundTrack);

                var created = await App.BellaNor.Database.AddFavoriteList(newFavoriteList);
                if (created)
                    UserDialogs.Instance.Toast(string.Format(AppResources.ListCreated, nameResult.Value));
                else
                    UserDialogs.Instance.Toast(string.Format(AppResources.CouldNotCreateList, nameResult.Value));
            }
            else
            {
                //Add to existing playlist
                var found = favLists.FirstOrDefault(x => x.Name.Equals(result));
                // The chosen list is found by its name, so when two lists share a name the first
                // one is used.
                if (found != null)
                {
                    var songList = string.IsNullOrEmpty(found.SongIndexes) ? new List<string>() : found.SongIndexes.Split(',').ToList();
                    // If the id is already present, the user is asked first; confirming appends it
                    // again, so the id then appears twice.
                    if (songList.Any(x => x.Equals(soundTrack.Id.ToString())))
                    {
                        var addAgain = await DisplayAlert(AppResources.AddToPlaylist, string.Format(AppResources.ExistsInPlaylist, soundTrack.Title, found.Name), AppResources.Yes, AppResources.No);
                        if (!addAgain)
                            return;
                    }

                    songList.Add(soundTrack.Id.ToString());
                    found.SongIndexes = string.Join(",", songList);
                    BellaNor.VellelorHelpers.AddSoundTrackPlayTimeToList(found, soundTrack);
                    var updated = await App.BellaNor.Database.UpdateFavoriteList(found);
                    if (updated)
                    {
                        UserDialogs.Instance.Toast(string.Format(AppResources.AddedToList, found.Name));
                    }
                    else
                        UserDialogs.Instance.Toast(string.Format(AppResources.CouldNotAddToList, found.Name));
                }
            }
        }

        /// <summary>
        /// Queries only when the text or either BPM field is non-empty; otherwise it shows
        /// no-results without querying. The BPM strings are passed through unparsed. _lastSearch is
        /// set before the query so refreshes and repeat checks use it.
        /// </summary>
        private async Task SearchSoundTracks(string text)
        {
            bool hasResults = false;

            var minBpmStr = etBpmFilterMin.Text;
            var maxBpmStr = etBpmFilterMax.Text;

            if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(minBpmStr) && string.IsNullOrEmpty(maxBpmStr))
            {
                hasResults = false;
                lbNoResults.IsVisible = true;
            }
            else
            {
                _lastSearch = text;
                var soundTracks = await App.BellaNor.Database.SearchSoundTracks(text, minBpmStr, maxBpmStr);
                if (soundTracks != null)
                {
                    _soundTracks = new ObservableCollection<SoundTrack>(soundTracks);

                    //Set isFavorite on tracks
                    _mainFavoriteList = await App.BellaNor.Database.GetFavoriteList(1);
                    if (_mainFavoriteList != null)
                    {
                        if (!string.IsNullOrEmpty(_mainFavoriteList.SongIndexes))
                        {
                            var songList = _mainFavoriteList.SongIndexes.Split(',').ToList();
                            foreach (var track in _soundTracks)
                            {
                                if (songList.Any(x => x.Equals(track.Id.ToString())))
                                {
                                    track.IsFavorite = true;
                                }
                            }
                        }
                    }

                    if (_soundTracks.Count > 0)
                    {
                        lvSoundTracks.ItemsSource = _soundTracks;
                        hasResults = true;
                        lbNoResults.IsVisible = false;
                    }
                    else
                    {
                        hasResults = false;
                        lbNoResults.IsVisible = true;
                    }
                }
                else
                {
                    hasResults = false;
                    lbNoResults.IsVisible = true;
                }
            }

            // The list view is shown only when tracks were found; every other path hides it behind
            // the no-results label.
            lvSoundTracks.IsVisible = hasResults;
        }
    }
}
