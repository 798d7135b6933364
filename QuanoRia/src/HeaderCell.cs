/*
 * A StackLayout used as a section header rather than a list cell. Without text it is a blank
 * spacer one third of the header height. With text it shows a small label pinned to its bottom
 * edge, above 16 units of padding.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class HeaderCell : StackLayout
    {
        public HeaderCell()
        {
            HeightRequest = Constants.ListviewHeaderHeight / 3;
            BackgroundColor = Colors.Background;
        }

        public HeaderCell(string text)
        {
            HeightRequest = Constants.ListviewHeaderHeight - 16;
            Padding = new Thickness(16, 0, 16, 16);
            BackgroundColor = Colors.Background;

            Label label_text = new Label
            {
                FontSize = 12,
                TextColor = Colors.TextColor,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = text
            };

            Children.Add(label_text);
        }
    }
}
