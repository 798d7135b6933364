/*
 * Shows the top-level program lists in a pull-to-refresh list view, filled from
 * App.BellaNor.Lists.GetProglists when the current player has LoadProgList set, and otherwise
 * shows a formatted "not available" label instead. Tapping an item pushes a ProgramSubLists page
 * for it. The static Refresh flag makes the next OnAppearing reload the list once. The back button
 * asks for confirmation before exiting the app.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramLists : ContentPage
    {
        /// <summary>
        /// Static so it can be set without a page instance; OnAppearing clears it only when it also
        /// reloads.
        /// </summary>
        public static bool Refresh = false;

        public ProgramLists()
        {
            InitializeComponent();

            if (App.BellaNor.CurrentPlayer.CanSearch)
            {
                ToolbarItems.Add(new SearchButton(Navigation));
            }

            lvLists.ItemTemplate = new DataTemplate(typeof(ProgramCell));
            lvLists.ItemTapped += LvLists_ItemTapped;

            if (!App.BellaNor.CurrentPlayer.LoadProgList)
            {
                lbNotAvailable.Text = string.Format(QuanoRia.Resources.AppResources.NotAvailable, QuanoRia.Resources.AppResources.ProgramLists);
            }
            else
            {
                lbNotAvailable.IsVisible = false;
                lvLists.IsVisible = true;
                // A pull-to-refresh gesture already sets IsRefreshing, which is why LoadData only
                // sets it when it is false.
                lvLists.Refreshing += (sender, e) => { LoadData(); };
                LoadData();
            }
        }

        async void LvLists_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // IsBusy stays true while the push is awaited, so a second tap during navigation is
            // ignored.
            if (e.Item == null || lvLists.IsRefreshing || IsBusy) return;
            IsBusy = true;
            var program = e.Item as ProgramList;
            await Navigation.PushAsync(new ProgramSubLists(program));
            // Clearing the selection lets the same item be tapped again later.
            lvLists.SelectedItem = null;
            IsBusy = false;
        }

        private async void LoadData()
        {
            if(!lvLists.IsRefreshing) lvLists.IsRefreshing = true;
           
            var playLists = await App.BellaNor.Lists.GetProglists();
            lvLists.ItemsSource = playLists;

            // On Android the refresh indicator stays on for a further 350 ms after the items are
            // assigned.
            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(350);
            }

            lvLists.IsRefreshing = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = QuanoRia.Resources.AppResources.ProgramLists;

            // Without the LoadProgList check, a page whose list view is hidden would still load
            // data.
            if (Refresh && App.BellaNor.CurrentPlayer.LoadProgList)
            {
                Refresh = false;
                LoadData();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(QuanoRia.Resources.AppResources.Exit, QuanoRia.Resources.AppResources.ExitApp, QuanoRia.Resources.AppResources.Yes, QuanoRia.Resources.AppResources.No))
                {
                    App.DeviceTools.Exit();
                }
            });

            // Returning true cancels the default back navigation; the app exits only if the user
            // picks Yes in the alert run on the main thread.
            return true;
        }

    }
}
