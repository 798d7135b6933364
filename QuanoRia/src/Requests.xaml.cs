using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using QuanoRia.Resources;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public partial class Requests : ContentPage
    {
        List<Request> knownRequests = new List<Request>();

        bool _timerStarted = false;
        bool _alertPresented = false;
        public static RequestGroup RequestList;
        public static RequestGroup RequestQueueList;

        RequestGroup requestList;
        RequestGroup requestQueueList;

        CustomTimer timer;
        CustomTimer badgeTimer;

        public Requests()
        {
            InitializeComponent();

            if (App.BellaNor.CurrentPlayer.CanSearch)
            {
                ToolbarItems.Add(new SearchButton(Navigation));
            }

            if (!App.BellaNor.CurrentPlayer.VELLELORRequest)
            {
                lbNotAvailable.Text = string.Format(AppResources.NotAvailable, AppResources.Requests);
                return;
            }

            lvRequests.IsVisible = true;
            lbNotAvailable.IsVisible = false;

            App.EventHandlers.OnRequestsLoaded += LoadData;

            lvRequests.GroupDisplayBinding = new Binding("Text");
            lvRequests.GroupHeaderTemplate = new DataTemplate(typeof(ListviewHeaderCell));
            lvRequests.IsGroupingEnabled = true;
            lvRequests.Refreshing += LvRequests_Refreshing;

            lvRequests.ItemTemplate = new DataTemplate(() =>
            {
                return new RequestCell();
            });

            lvRequests.ItemTapped += LvRequests_ItemTapped;

            badgeTimer = new CustomTimer(TimeSpan.FromSeconds(2), () =>
            {
                // The static lists are filled elsewhere; until both are set there is nothing to
                // count.
                if (RequestList == null || RequestQueueList == null)
                    return;

                var totalCount = RequestList.Count + RequestQueueList.Count;
                // iOS shows the total on the tab badge and returns, so the alert below only runs
                // on Android.
                if (Device.RuntimePlatform == Device.iOS && App.MainTabbedPage != null)
                {
                    App.MainTabbedPage.SetiOSRequestBadge(totalCount);
                    return;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    // Not awaited, so a tick does not wait for the alert to be closed.
                    NotifyNewRequest();
                }
            });
            badgeTimer.Start();
            MainTabbedPage.ActiveTimers.Add(badgeTimer);
        }

        /// <summary>
        /// Diffs the combined accepted and queued lists against knownRequests by SongId, so a
        /// song counts as new only once until it leaves both lists. Example: knownRequests holds
        /// songs 1 and 2, lists now hold 2 and 3, so 1 is dropped and 3 is added.
        /// </summary>
        async Task NotifyNewRequest()
        {

                var totalRequests = RequestList.ToList();
                totalRequests.AddRange(RequestQueueList);

                var newRequests = totalRequests.Where(p => !knownRequests.Any(p2 => p2.SongId == p.SongId)).ToList();
                var oldRequests = knownRequests.Where(p => !totalRequests.Any(p2 => p2.SongId == p.SongId)).ToList();

                if (oldRequests.Count > 0)
                {
                    knownRequests = knownRequests.Except(oldRequests).ToList();
                }

                if (newRequests.Count > 0)
                {

                    knownRequests.AddRange(newRequests);

                    // At most one alert is open at a time; new songs still go into
                    // knownRequests, so the next alert's count includes them.
                    if (_alertPresented)
                        return;

                    _alertPresented = true;

                    // The count shown is every tracked request, not only the newly found ones.
                    await DisplayAlert(AppResources.Requests, String.Format(AppResources.RequestsWaitingApproval, knownRequests.Count), AppResources.Ok);

                    _alertPresented = false;

                }
            
        }

        void LvRequests_Refreshing(object sender, EventArgs e)
        {
            LoadData();
            lvRequests.IsRefreshing = false;
        }

        /// <summary>
        /// Only the head of requestList may be accepted; any other song gets a toast and no change.
        /// </summary>
        void AcceptRequest(Request request)
        {
            var firstRequest = requestList.FirstOrDefault();
            if (firstRequest == null || !firstRequest.SongId.Equals(request.SongId))
            {
                UserDialogs.Instance.Toast(AppResources.ApproveFirstRequest);
                return;
            }

            // After the service call, the local lists are advanced at once instead of waiting for
            // the next reload.
            App.BellaNor.Playlist.ApproveRequest(request, true);
            SelectNextInQueue();
        }

        void DeclineRequest(Request request)
        {
            var firstRequest = requestList.FirstOrDefault();
            if (firstRequest == null || !firstRequest.SongId.Equals(request.SongId))
            {
                UserDialogs.Instance.Toast(AppResources.ApproveFirstRequest);
                return;
            }

            App.BellaNor.Playlist.ApproveRequest(request, false);
            SelectNextInQueue();
        }

        async void PreviewRequest (Request request)
        {
            var previewPage = new Preview(request);
            await Navigation.PushPopupAsync(previewPage);
        }

        async void LvRequests_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            // Pausing the reload timer keeps LoadData from replacing the lists while the action
            // sheet is open, so the tapped request still matches requestList.
            timer.Stop();

            Request request = (Request)e.Item;
            var actions = new List<string>();

            // Accept and Decline are offered only for the first request, matching the check in
            // AcceptRequest and DeclineRequest.
            if (request.Equals(requestList.FirstOrDefault()))
            {
                actions.AddRange(new List<string>() { AppResources.Accept, AppResources.Decline });
            }

            if (App.BellaNor.CurrentPlayer.SongPreview)
            {
                actions.Add(AppResources.Preview);
            }

            if (actions.Count > 0)
            {
                var action = await DisplayActionSheet(request.Title + " - " + request.Artist, AppResources.Cancel, null, actions.ToArray());
                // A null result means the sheet was closed without a choice, so the timer and
                // selection are reset here before returning.
                if (action == null)
                {
                    timer.Start();
                    lvRequests.SelectedItem = null;
                    return;
                }

                if (action.Equals(AppResources.Accept))
                {
                    AcceptRequest(request);
                }
                else if (action.Equals(AppResources.Decline))
                {
                    DeclineRequest(request);
                }
                else if (action.Equals(AppResources.Preview))
                {
                    PreviewRequest(request);
                }
            }

            // Also runs when no actions were offered, so the timer is always restarted after a
            // tap.
            timer.Start();
            lvRequests.SelectedItem = null;
        }

        void LoadData()
        {
            // On Android the lists may still be null here; on iOS ItemsSource may be set to null
            // groups.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (RequestList == null || RequestQueueList == null)
                    return;
            }
            
            requestList = RequestList;
            requestQueueList = RequestQueueList;
            // The two groups are shown in order: accepted requests first, then the waiting queue.
            lvRequests.ItemsSource = new[] { requestList, requestQueueList };
        }

        /// <summary>
        /// Moves the head of the queue into the request list so that a new first request can be
        /// accepted.
        /// </summary>
        void SelectNextInQueue()
        {
            var firstRequest = requestList.FirstOrDefault();
            if (firstRequest != null)
            {
                requestList.Remove(firstRequest);
            }

            var next = requestQueueList.FirstOrDefault();
            if (next != null)
            {
                requestQueueList.Remove(next);
                requestList.Add(next);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
         
            Title = AppResources.Requests;

            // Runs only on the first appearance; later tab switches do not create a second timer.
            if (!_timerStarted)
            {
                _timerStarted = true;
                
                // When requests are not available for this player the list stays hidden and no
                // reload timer starts.
                if (!lvRequests.IsVisible)
                    return;
                
                if (Device.RuntimePlatform == Device.iOS && !lvRequests.IsRefreshing)
                {
                    LoadData(); //Because on Android if I load data before the timer, it not opens the requests page. I dont know why.
                }

                timer = new CustomTimer(TimeSpan.FromSeconds(3), () =>
                {
                    // Skips the reload while a pull-to-refresh is in progress.
                    if (!lvRequests.IsRefreshing)
                    {
                        LoadData();
                    }
                });
                // Registered so it can be stopped together with the other page timers.
                MainTabbedPage.ActiveTimers.Add(timer);
                timer.Start();
            }
        }

        /// <summary>
        /// Setting the fields to null keeps a second call from stopping the timers twice. The page
        /// also leaves the app-wide requests event.
        /// </summary>
        public void StopTimer()
        {
            App.EventHandlers.OnRequestsLoaded -= LoadData;
            if (badgeTimer != null)
            {
                badgeTimer.Stop();
                badgeTimer = null;
            }
            
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var exitApp = await DisplayAlert(AppResources.Exit, AppResources.ExitApp, AppResources.Yes, AppResources.No);
                if (exitApp)
                {
                    App.DeviceTools.Exit();
                }
            });
            // Returning true cancels the default back navigation; the app only exits if the user
            // confirms.
            return true;
        }
    }
}
