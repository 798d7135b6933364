/*
 * Builds a two-line list row whose icon, title and time come from the bound item's Icon, Title and
 * Time properties, with a fixed arrow on the right. A three-column grid holds everything: the icon
 * and the arrow each span both rows, and the middle column stacks the bold title above the small
 * time label.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class FavoriteCell : ViewCell
    {
        public FavoriteCell()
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

            // EndAndExpand pins the title to the bottom of the top row, so it sits right above the
            // time label instead of in the middle of its band.
            Label label_title = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            label_title.SetBinding(Label.TextProperty, "Title");

            Label label_time = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                TextColor = Colors.TextColor
            };

            label_time.SetBinding(Label.TextProperty, "Time");

            FramedStackLayout time = new FramedStackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = {
                    label_time
                }
            };

            CachedImage image_right = new CachedImage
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

            // The rows split the requested height 3:2, so a 100-unit row would give the title 60
            // and the time 40. The zero spacing set above keeps the two bands touching.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Star) });

            // The first column is as wide as the row is tall, which gives the icon a square slot.
            // The arrow column is half that, and the title column takes whatever width remains.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewDoubleRowHeight / 2, GridUnitType.Absolute) });

            // Add(view, left, right, top, bottom) uses exclusive ends, so 0,1,0,2 means column 0
            // spanning rows 0 and 1.
            grid.Children.Add(image_icon, 0, 1, 0, 2);
            grid.Children.Add(label_title, 1, 2, 0, 1);
            // The short form places the view at column 1, row 1, the lower band under the title.
            grid.Children.Add(time, 1, 1);
            grid.Children.Add(image_right, 2, 3, 0, 2);

            View = grid;
        }
    }
}
