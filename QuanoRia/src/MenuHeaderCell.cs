/*
 * Builds the menu's header cell: the bound Text, in the disabled text colour, on a background that
 * uses the normal text colour. The label is pinned to the bottom above 16 units of padding.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace QuanoRia
{
    public class MenuHeaderCell : ViewCell
    {
        public MenuHeaderCell()
        {
            Label label_text = new Label
            {
                FontSize = 12,
                TextColor = Colors.TextColorDisabled,
                VerticalOptions = LayoutOptions.EndAndExpand
            };

            label_text.SetBinding(Label.TextProperty, "Text");

            StackLayout layout = new StackLayout
            {
                Padding = new Thickness(16, 0, 16, 16),
                BackgroundColor = Colors.TextColor,
                Children =
                {
                    label_text
                }
            };

            // The fixed height comes from a separate constant, not the list header's. It applies
            // only when the list uses uneven rows.
            Height = Constants.ListviewHeaderHeightWithStatusbar;
            View = layout;
        }
    }
}
