using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// Small tinted box with a little padding around a short text such as a time or BPM.
    /// </summary>
    public class FramedStackLayout : StackLayout
    {
        public FramedStackLayout()
        {
            Padding = new Thickness(4, 1);
            Spacing = 0;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = Colors.Background;
        }
    }
}
