/*
 * Lets the current player take or pick a photo, crop it and upload it as media. Each tap handler
 * requests a permission, calls MediaPicker and hands the result to OpenEditor. OpenEditor copies
 * the photo into bytes and opens CropView modally, passing Refresh as its callback. Refresh reads
 * the static cropped-image fields, uploads, then offers to add the upload to the playlist. The
 * _isLoading flag spans this whole chain and makes the back button do nothing while it is set.
 */
using Acr.UserDialogs;
using QuanoRia.Resources;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddMedia : ContentPage
    {
        /// <summary>
        /// Shared with Refresh, which treats a null CroppedImage as a cancelled crop and clears it
        /// after every run; the width and height are only read on iOS.
        /// </summary>
        public static byte[] CroppedImage;
        public static double CroppedImageWidth;
        public static double CroppedImageHeight;

        /// <summary>
        /// Set once a picker is about to open and reset on cancel, failure or completion.
        /// </summary>
        private bool _isLoading;

        public AddMedia()
        {
            InitializeComponent();

            if (App.BellaNor.CurrentPlayer.CanSearch)
            {
                ToolbarItems.Add(new SearchButton(Navigation));
            }

            // Returns before the tap handlers are wired, so neither picker can be reached on this
            // page.
            if (!App.BellaNor.CurrentPlayer.UploadMedia)
            {
                lbNotAvailable.Text = string.Format(AppResources.NotAvailable, AppResources.AddMedia);
                return;
            }

            slMain.IsVisible = true;
            lbNotAvailable.IsVisible = false;

            btnCamera.Text = AppResources.TakePhotoWithCamera;
            btnGalleryPhoto.Text = AppResources.SelectPhotoFromPhotos;

            var tgrCamera = new TapGestureRecognizer();
            tgrCamera.Tapped += TgrCamera_Tapped;
            slCamera.GestureRecognizers.Add(tgrCamera);

            var tgrGallery = new TapGestureRecognizer();
            tgrGallery.Tapped += TgrGallery_Tapped;
            slGallery.GestureRecognizers.Add(tgrGallery);
        }

        private async void OpenEditor(FileResult photo)
        {
            // A null result means the picker was dismissed without a photo, so the flow ends here.
            if (photo == null)
            {
                _isLoading = false;

                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            // Reading runs off the UI thread, and the modal push is marshalled back to the main
            // thread because page navigation must happen there.
            await Task.Run(async () =>
            {
                var memoryStream = new MemoryStream();

                using (var stream = await photo.OpenReadAsync())
                {
                    await stream.CopyToAsync(memoryStream);
                }

                var imageAsByte = memoryStream.ToArray();

                UserDialogs.Instance.HideLoading();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushModalAsync(new CropView(imageAsByte, Refresh));
                });
            });
        }

        private async void TgrCamera_Tapped(object sender, EventArgs e)
        {
            try
            {
                var permission = await PermissionsHelpers.RequestCameraPermissions();
                // A denied permission returns before _isLoading is set, so the back button stays
                // usable.
                if (!permission)
                {
                    return;
                }

                if (!MediaPicker.IsCaptureSupported)
                {
                    ShowNoCameraAlert();
                    return;
                }

                _isLoading = true;

                var result = await MediaPicker.CapturePhotoAsync();

                // OpenEditor is async void and not awaited, so errors inside it are not caught by
                // this try block.
                OpenEditor(result);
            }
            catch (Exception)
            {
                // Any failure from the permission request or the picker ends the flow silently.
                _isLoading = false;
            }
        }

        private async void TgrGallery_Tapped(object sender, EventArgs e)
        {
            try
            {
                var permission = await PermissionsHelpers.RequestMediaPickPermissions();
                if (!permission)
                {
                    return;
                }

                _isLoading = true;

                var result = await MediaPicker.PickPhotoAsync();

                OpenEditor(result);
            }
            catch (Exception)
            {
                _isLoading = false;
            }
        }

        private void ShowNoCameraAlert()
        {
            DisplayAlert(AppResources.Camera, AppResources.CameraNotSupported, AppResources.Ok);
        }

        private void ClearCroppedImage()
        {
            if (CroppedImage != null)
            {
                CroppedImage = null;
            }
        }

        private async void Refresh()
        {
            // Thanks to short-circuiting, no confirmation is shown when there is no cropped image.
            if (CroppedImage == null || !await DisplayAlert(AppResources.Upload, AppResources.UploadConfirm, AppResources.Yes, AppResources.No))
            {
                ClearCroppedImage();

                _isLoading = false;

                return;
            }

            UserDialogs.Instance.ShowLoading(AppResources.Uploading);

            // Stays false on platforms other than iOS and Android, which is then reported as a
            // failed upload.
            var uploadResult = new Tuple<bool, string>(false, null);

            await Task.Run(async () =>
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Only on iOS are the bytes resized to the stored crop size before upload.
                    var resizedImage = App.ImageTools.ResizeImage(CroppedImage, new Size(CroppedImageWidth, CroppedImageHeight));

                    uploadResult = await App.BellaNor.Media.UploadMedia(resizedImage);
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    uploadResult = await App.BellaNor.Media.UploadMedia(CroppedImage);
                }
            });

            // Cleared whether or not the upload succeeded, so a later Refresh will not resend the
            // same image.
            ClearCroppedImage();

            UserDialogs.Instance.HideLoading();

            if (!uploadResult.Item1)
            {
                await DisplayAlert(AppResources.Upload, AppResources.UploadFailed, AppResources.Ok);

                _isLoading = false;

                return;
            }

            var addToPlaylist = await DisplayAlert(AppResources.AddToPlaylist, AppResources.AddPhotoToPlaylist, AppResources.Yes, AppResources.NotNow);

            UserDialogs.Instance.ShowLoading(AppResources.Loading);

            // Item2 of the upload result is passed on together with the user's playlist choice; a
            // false result shows the same failure alert as a failed upload.
            var addToPlaylistResult = await App.BellaNor.Media.DownloadMediaToPlayer(uploadResult.Item2, addToPlaylist);

            UserDialogs.Instance.HideLoading();

            if (addToPlaylistResult)
            {
                UserDialogs.Instance.Toast(AppResources.UploadSuccess);
            }
            else
            {
                await DisplayAlert(AppResources.Upload, AppResources.UploadFailed, AppResources.Ok);
            }

            _isLoading = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Title = AppResources.AddMedia;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, so the page is never popped; when idle, the user
            // is asked whether to exit the app instead.
            if (_isLoading)
            {
                return true;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(AppResources.Exit, AppResources.ExitApp, AppResources.Yes, AppResources.No))
                {
                    App.DeviceTools.Exit();
                }
            });

            return true;
        }
    }
}
