/*
 * Builds a list row that shows the bound item's Icon and Title with a fixed arrow on the right. It
 * uses the same three-column grid as the favourite row but has no second line of text. The title
 * spans both rows, so it is centred on the full row height.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class GroupCell : ViewCell
    {
        public GroupCell()
        {
            Image image_icon = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit
            };

            image_icon.SetBinding(Image.SourceProperty, "Icon");

            Label label_title = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label_title.SetBinding(Label.TextProperty, "Title");

            Image image_right = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight
            };

            Grid grid = new Grid
            {
                HeightRequest = Constants.ListviewDoubleRowHeight,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 0, 16, 0)
            };

            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;

            // The 3:2 row split is kept, but every child spans both rows, so the split moves
            // nothing. A child added to row 1 alone would get the lower two fifths.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

            // The icon column's width equals the row height, which gives a square slot. The arrow
            // column is half that.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewDoubleRowHeight / 2, GridUnitType.Absolute) });

            grid.Children.Add(image_icon, 0, 1, 0, 2);
            // Spanning rows 0 to 2 (the end is exclusive) with CenterAndExpand centres the title
            // vertically. In the favourite row, by contrast, it sits at the bottom of the top
            // band.
            grid.Children.Add(label_title, 1, 2, 0, 2);
            grid.Children.Add(image_right, 2, 3, 0, 2);

            View = grid;
        }
    }
}
