/*
 * Builds a list header cell whose small label shows the bound item's Text. The label is pinned to
 * the bottom, above 16 units of padding, on the page background colour.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace QuanoRia
{
    public class ListviewHeaderCell : ViewCell
    {
        public ListviewHeaderCell()
        {
            Label label_text = new Label
            {
                FontSize = 12,
                TextColor = Colors.TextColor,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            label_text.SetBinding(Label.TextProperty, "Text");

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 16),
                BackgroundColor = Colors.Background,
                Children =
                {
                    label_text
                }
            };

            // Cell.Height only takes effect when the ListView has uneven rows enabled.
            Height = Constants.ListviewHeaderHeight;
            View = layout;
        }
    }
}
