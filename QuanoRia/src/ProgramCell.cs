/*
 * Builds a single-line row for a program item: a fixed playlist icon, the bound Name in bold and a
 * fixed arrow. Unlike the other rows, the row colour comes from the item itself, through a binding
 * on the grid's background, so the data decides per item how the row is coloured.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class ProgramCell : ViewCell
    {
        public ProgramCell()
        {
            // The icon source is fixed, not bound, so every program row shows the same playlist
            // image.
            CachedImage image_icon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewPlaylist
            };

            Label label_title = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label_title.SetBinding(Label.TextProperty, "Name");

            CachedImage image_right = new CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight
            };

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
                ColumnSpacing = 0
            };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute) });

            // The columns are the row height wide for a square icon slot, the remaining width for
            // the name, and half the row height for the arrow.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute) });

            // Binds to the item's BackgroundColor. If the item has no such property, the binding
            // fails and the grid keeps its default background.
            grid.SetBinding(Grid.BackgroundColorProperty, "BackgroundColor");

            // The three-argument Add places each view in row 0 at the given column.
            grid.Children.Add(image_icon, 0, 0);
            grid.Children.Add(label_title, 1, 0);
            grid.Children.Add(image_right_layout, 2, 0);

            View = grid;
        }
    }
}
