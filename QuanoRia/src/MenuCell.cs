/*
 * Builds a single-line menu row that shows the bound item's Icon in a square left column and its
 * Title in white text across the rest. Each view sits in its own StackLayout inside a one-row grid
 * whose height is fixed at the single-row constant.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class MenuCell : ViewCell
    {
        public MenuCell()
        {
            CachedImage image = new CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit
            };

            image.SetBinding(CachedImage.SourceProperty, "Icon");

            StackLayout stackLayout = new StackLayout
            {
                Children =
                {
                    image
                }
            };

            // The text is white and the grid sets no background colour, so the row depends on
            // whatever lies behind the list for contrast.
            Label labelTitle = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            labelTitle.SetBinding(Label.TextProperty, "Title");

            StackLayout LabelStackLayout = new StackLayout
            {
                Children =
                {
                    labelTitle
                }
            };

            Grid grid = new Grid
            {
                ColumnSpacing = 0,
            };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute) });

            // The first column's width equals the row height, which gives the icon a square slot.
            // The star column takes the remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            // The three-argument Add places the view at column 0, row 0.
            grid.Children.Add(stackLayout, 0, 0);

            grid.Children.Add(LabelStackLayout, 1, 0);

            View = grid;
        }
    }
}
