using System;
using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// Plays FileSource (a url) of the given FileType; the platform renders it, listens for
    /// Stop and Pause, and runs ErrorAction when playback fails.
    /// </summary>
    public class VideoView : View
    {
        public static readonly BindableProperty FileSourceProperty = BindableProperty.Create(nameof(FileSource), typeof(string), typeof(VideoView));
        public static readonly BindableProperty FileTypeProperty = BindableProperty.Create(nameof(FileType), typeof(int), typeof(VideoView), MediaType.Audio);

        public Action ErrorAction;

        public event EventHandler StopRequested, PauseRequested;

        public VideoView(Action errorAction)
        {
            ErrorAction = errorAction;
        }

        public string FileSource
        {
            get => (string)GetValue(FileSourceProperty);
            set => SetValue(FileSourceProperty, value);
        }

        public int FileType
        {
            get => (int)GetValue(FileTypeProperty);
            set => SetValue(FileTypeProperty, value);
        }

        public void Stop()
        {
            StopRequested?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            PauseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
