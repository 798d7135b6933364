/*
 * Builds a single-line head row that shows the bound item's DisplayName in bold next to a fixed
 * arrow, with no leading icon. A two-column grid of fixed single-row height gives the label all of
 * the width except the arrow column.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class PlayerMenuHeadCell : ViewCell
    {
        public PlayerMenuHeadCell()
        {
            // The 16-unit left margin stands in for the icon column that the other rows use and
            // keeps the text off the edge. Long names are truncated at the end.
            Label label_title = new Label
            {
                Margin = new Thickness(16, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label_title.SetBinding(Label.TextProperty, "DisplayName");

            CachedImage image_right = new CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight
            };

            // The right padding of 16 keeps the arrow off the row's edge.
            StackLayout image_right_layout = new StackLayout
            {
                Padding = new Thickness(0, 0, 16, 0),
                Children =
                {
                    image_right
                }
            };

            Grid grid = new Grid
            {
                ColumnSpacing = 0,
            };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // The arrow column is half the single-row height, matching the arrow column of the
            // other single-line rows.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute) });

            grid.Children.Add(label_title, 0, 0);
            grid.Children.Add(image_right_layout, 1, 0);

            View = grid;
        }
    }
}
