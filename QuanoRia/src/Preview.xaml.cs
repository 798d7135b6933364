/*
 * Shows a popup that previews a sound track's audio or video stream. The page is built either from
 * a SoundTrack or from a Request whose fields are copied into a new SoundTrack. Once the appearing
 * animation ends, it checks the track and internet access, then fills the title and artist labels
 * and places a sized VideoView in the page; if a check fails it alerts and closes. The close
 * button, the player's own close callback, a background tap and the back button all stop and
 * release the player before the popup goes away, while disappearing only pauses it.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using QuanoRia.Resources;
using FFImageLoading.Forms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Preview : PopupPage
    {
        /// <summary>
        /// Null until SetupPlayer creates the view, and reset to null by DisposePlayer, so a second
        /// disposal does nothing.
        /// </summary>
        private SoundTrack _soundTrack;
        private VideoView _videoView;

        public Preview(SoundTrack soundTrack)
        {
            InitializeComponent();
            _soundTrack = soundTrack;
        }

        public Preview(Request request)
        {
            InitializeComponent();
            // Only Id, Type, Title and Artist are copied; any other SoundTrack members keep their
            // defaults.
            _soundTrack = new SoundTrack
            {
                Id = request.SongId, 
                Type = request.Type,
                Title = request.Title,
                Artist = request.Artist
            };
        }

        private async Task SetupPlayer()
        {
            // Check for connection
            if (_soundTrack == null || Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // The alert is shown on the main thread, and the popup closes once it is
                // dismissed.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.CouldNotConnectServer, AppResources.ConnectionFailed, AppResources.Ok);
                    await ClosePreview();
                });
            }
            else
            {
                lbTitle.Text = _soundTrack.Title;
                lbArtist.Text = _soundTrack.Artist;

                // Display width in device-independent units minus 32 of margin; for example, 1080
                // px at density 3 gives 360 - 32 = 328.
                var width = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - 32;
                // Audio gets a fixed strip (46 on iOS, 88 elsewhere), while video is 16:9, so a
                // width of 328 gives 328 / 16 * 9 = 184.5.
                var height = _soundTrack.Type.Equals(MediaType.Audio) ? 
                                (Device.RuntimePlatform == Device.iOS ? 46 : 88) : width / 16 * 9;
                var stream = App.BellaNor.Media.GetStreamUrl(_soundTrack.Id, _soundTrack.Type);

                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    try
                    {
                        // The callback lets the view close the popup through ClosePreview, which
                        // stops the view first.
                        _videoView = new VideoView(async () => await ClosePreview())
                        {
                            WidthRequest = width,
                            HeightRequest = height,
                            FileSource = stream,
                            FileType = _soundTrack.Type
                        };

                        slVideoPlayer.Content = _videoView;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(AppResources.TitleAlert, AppResources.NoServer, AppResources.Ok);
                        await PopupNavigation.Instance.PopAsync(false);
                    }
                });
            }
        }

        /// <summary>
        /// Any exception thrown by Stop is swallowed.
        /// </summary>
        private void DisposePlayer()
        {
            try
            {
                if (_videoView != null)
                {
                    _videoView.Stop();
                    _videoView = null;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The player is stopped before the popup is popped from navigation.
        /// </summary>
        private async Task ClosePreview()
        {
            DisposePlayer();
            await Navigation.PopPopupAsync();
        }

        private async void OnClose(object sender, EventArgs e)
        {
            await ClosePreview();
        }

        /// <summary>
        /// The player is disposed whatever the base call then returns.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            DisposePlayer();
            return base.OnBackgroundClicked();
        }

        protected override bool OnBackButtonPressed()
        {
            DisposePlayer();
            return base.OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            // This only pauses the view; unlike DisposePlayer, it leaves the view and the field in
            // place.
            _videoView?.Pause();
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEndAsync();
            // Player setup starts only after the appearing animation has ended.
            SetupPlayer();
        }
    }
}
