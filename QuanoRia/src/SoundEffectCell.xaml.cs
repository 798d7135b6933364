/*
 * Builds a single-row list cell for a sound-effect group, with a square icon column, a name column
 * that takes the remaining width, and a narrow arrow column. Everything is set up once in the
 * constructor. The only value read from the bound item is its Name, and nothing in this row reacts
 * to a tap.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// Row for a sound-effect group: a fixed icon, the bound name, and a right arrow that shows the
    /// row leads further.
    /// </summary>
    public class SoundEffectCell : ViewCell
    {
        public SoundEffectCell()
        {
            // The icon source is fixed rather than bound, so every group row shows the same
            // playlist image whatever the item is.
            CachedImage image = new CachedImage()
            {
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,

                Aspect = Aspect.AspectFit,
                Source = Images.ListviewPlaylist,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            StackLayout iconLayout = new StackLayout
            {
                Children =
                {
                    image
                }
            };

            Label name = new Label()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold
            };

            // This is the only binding in the row, so the BindingContext needs nothing but a Name
            // property.
            name.SetBinding(Label.TextProperty, "Name");

            StackLayout nameLayout = new StackLayout
            {
                Children =
                {
                    name
                }
            };

            // The arrow uses the small icon size, since its column is only half as wide as the
            // icon column.
            CachedImage arrow = new CachedImage()
            {
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,

                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The 16 units of right padding come out of the narrow arrow column and keep the arrow
            // away from the row's right edge.
            StackLayout arrowLayout = new StackLayout
            {
                Padding = new Thickness(0, 0, 16, 0),
                Children =
                {
                    arrow
                }
            };

            // The white background is fixed here rather than bound, so a highlighted look cannot
            // come from the item.
            Grid overall = new Grid()
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0
            };

            overall.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(Constants.ListviewSingleRowHeight)
            });

            // This column is as wide as the row is tall, which gives the icon a square area the
            // same size as in the program row.
            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
            });

            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            // The arrow column is half the row height in whole units; with a row height of 55 it
            // becomes 27.
            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute)
            });

            // Each view goes into row 0 of its own column, in the order icon, name, arrow.
            overall.Children.Add(iconLayout, 0, 0);
            overall.Children.Add(nameLayout, 1, 0);
            overall.Children.Add(arrowLayout, 2, 0);

            View = overall;
        }


    }
}
