/*
 * Builds a two-row list cell for a request. A type icon fills the left column across both rows,
 * and the bold title sits in the upper row. Below the title are the artist and two framed badges
 * for time and BPM. Every piece of content comes from bindings on the item (TypeIcon, Title,
 * Artist, Time, BPMString, BPMAvailable), and the cell itself holds no state. The rows split the
 * requested height 3:2, giving the title the larger share.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using ImageSource = Xamarin.Forms.ImageSource;

namespace QuanoRia
{
    public class RequestCell : ViewCell
    {
        public delegate Task ButtonClickEvent(RequestCell sender, EventArgs e);

        public RequestCell()
        {
            // put song type image into grid at 0,0

            CachedImage typeImage = new CachedImage()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit
            };

            // Unlike the fixed-icon cells, the icon comes from the item, so each request can show
            // its own type image.
            typeImage.SetBinding(CachedImage.SourceProperty, "TypeIcon");

            Label title = new Label()
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold
            };

            title.SetBinding(Label.TextProperty, "Title");

            Label artist = new Label()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 8,
                TextColor = Colors.TextColor
            };

            artist.SetBinding(Label.TextProperty, "Artist");

            Label time = new Label()
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                TextColor = Colors.TextColor
            };
            time.SetBinding(Label.TextProperty, "Time");

            FramedStackLayout timeFrame = new FramedStackLayout()
            {
                Children =
                {
                    time
                }
            };

            Label bpm = new Label()
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                TextColor = Colors.TextColor
            };

            // Binds to a ready-made string rather than a raw number, so the item controls how the
            // BPM is formatted.
            bpm.SetBinding(Label.TextProperty, "BPMString");

            FramedStackLayout bpmFrame = new FramedStackLayout()
            {
                Children =
                {
                    bpm
                }
            };

            // Hides the BPM badge when the item reports no BPM, while the time badge always stays
            // visible.
            bpmFrame.SetBinding(VisualElement.IsVisibleProperty, "BPMAvailable");

            Grid frames = new Grid()
            {
                ColumnSpacing = 3
            };

            frames.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            // Auto widths size each column to its badge, so the badge grid takes only the width
            // its contents need beside the artist.
            frames.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            frames.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Auto)
            });

            frames.Children.Add(timeFrame, 0, 0);
            frames.Children.Add(bpmFrame, 1, 0);

            // The artist label is placed first and the badges follow it on the same line.
            StackLayout artistRow = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    artist,
                    frames
                }
            };

            // HeightRequest fixes the cell height, and with RowSpacing 0 the two star rows divide
            // it 3:2. For example, a height of 100 gives an upper row of 60 and a lower row of 40.
            Grid overall = new Grid() 
            {
                HeightRequest = Constants.ListviewDoubleRowHeight,
                BackgroundColor=Color.White,

                RowSpacing = 0, 
                ColumnSpacing = 0
            };

            overall.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(3, GridUnitType.Star)
            });

            overall.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(2, GridUnitType.Star)
            });

            // The column width equals the requested cell height, so the icon area is square.
            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
            });

            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            // Children.Add(view, left, right, top, bottom) uses exclusive right and bottom edges.
            // Here that means column 0 spanning rows 0 and 1.
            overall.Children.Add(typeImage, 0, 1, 0, 2);
            // The title takes the upper row of the star column, and artistRow takes the lower row.
            overall.Children.Add(title, 1, 0);
            overall.Children.Add(artistRow, 1, 1);

            View = overall;
        }
    }
}
