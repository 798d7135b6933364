// Stand-in for the app's Android custom renderers on the phone: the photo cropper (CropView) and the media player (VideoView).
using System.Net.Http;
using System.Threading.Tasks;
using QuanoRia;
using Xamarin.Forms;

namespace PhoneStandIn
{
    public partial class Phone
    {
        static readonly HttpClient Player = new HttpClient();

        // The cropper crops nothing: the user accepts the whole photo at once.
        partial void PageShown(Page page)
        {
            if (!(page is CropView crop))
                return;
            Later(async () =>
            {
                AddMedia.CroppedImage = crop.Image;
                Print($"cropped {crop.Image?.Length ?? 0} bytes");
                await crop.Navigation.PopModalAsync();
                crop.RefreshAction?.Invoke();
            });
        }

        // The player fetches its source; a failed fetch is a failed playback.
        partial void ViewShown(Element element)
        {
            if (!(element is VideoView video))
                return;
            video.StopRequested += (s, e) => Print("video stopped");
            video.PauseRequested += (s, e) => Print("video paused");
            var url = video.FileSource;
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await Player.GetByteArrayAsync(url);
                    Print($"playing {url} ({bytes.Length} bytes)");
                }
                catch (System.Exception)
                {
                    Print($"cannot play {url}");
                    Later(() => video.ErrorAction?.Invoke());
                }
            });
        }
    }
}
