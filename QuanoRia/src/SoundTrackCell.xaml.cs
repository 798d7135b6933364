/*
 * Builds a two-row list cell for an item that exposes a Soundtrack object. A cover image spans
 * both rows on the left, and the title sits above the artist in the middle. A type image and an
 * image button each span both rows at the right. Only the two labels are bound; both images and
 * the button use a fixed placeholder source. The grid is wrapped in a zero-spacing StackLayout
 * that becomes the cell's View.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundTrackCell : ViewCell
    {
        public SoundTrackCell()
        {
            // Aspect.Fill stretches the image to the requested square and ignores its ratio, so a
            // non-square source is distorted.
            CachedImage img = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.Fill,
                Source = Images.Placeholder
            };

            StackLayout coverLayout = new StackLayout
            {
                Children =
                {
                    img,
                }
            };

            Label title = new Label()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold
            };

            // The dotted path reads Title from the item's Soundtrack property and shows nothing
            // while Soundtrack is null.
            title.SetBinding(Label.TextProperty, "Soundtrack.Title");

            StackLayout titleLayout = new StackLayout
            {
                Children =
                {
                    title
                }
            };

            Label artist = new Label()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 8,
                TextColor = Colors.TextColor
            };

            // Uses the same nested path as the title, so both labels depend on one Soundtrack
            // object.
            artist.SetBinding(Label.TextProperty, "Soundtrack.Artist");

            StackLayout artistLayout = new StackLayout
            {
                Children =
                {
                    artist
                }
            };

            CachedImage typeImage = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.Fill,
                Source = Images.Placeholder

            };

            FlatButton order = new FlatButton()
            {
                ImageSource = Images.Placeholder,
                BackgroundColor = Color.Transparent,
            };

            // The requested height is shared 3:2 by the rows below; RowSpacing 0 leaves no gap
            // between them.
            Grid overall = new Grid()
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = Constants.ListviewDoubleRowHeight
            };


            overall.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(3, GridUnitType.Star)
            });

            overall.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(2, GridUnitType.Star)
            });

            // Three absolute columns reuse the height constant, so each end slot is square. The
            // star column gets the width left over after all three. For example, a 400-wide cell
            // with a constant of 60 leaves 220 for the text.
            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
            });

            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
            });

            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
            });

            // Ranges are (left, right, top, bottom) with exclusive ends. The cover takes column 0
            // across both rows, and the type image and button take columns 2 and 3 the same way.
            overall.Children.Add(coverLayout, 0, 1, 0, 2);
            overall.Children.Add(titleLayout, 1, 0);
            overall.Children.Add(artistLayout, 1, 1);
            overall.Children.Add(typeImage, 2, 3, 0, 2);
            overall.Children.Add(order, 3, 4, 0, 2);

            // The grid is wrapped in a StackLayout with Spacing 0, so the wrapper adds no gap
            // around it.
            View = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    overall
                }
            };
        }
    }
}
