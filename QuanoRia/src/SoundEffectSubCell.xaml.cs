/*
 * Builds a single-row list cell with a fixed music icon and the item's Name in bold. Unlike the
 * program cell, it has no button and a fixed white background. The layout is a one-row grid whose
 * first column matches the row height, keeping the icon slot square.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundEffectSubCell : ViewCell
    {
        public SoundEffectSubCell()
        {
            CachedImage image = new CachedImage()
            {
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,

                Aspect = Aspect.AspectFit,
                Source = Images.ListviewMusic,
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

            // Resolved against the list item set as the cell's BindingContext.
            name.SetBinding(Label.TextProperty, "Name");

            StackLayout nameLayout = new StackLayout
            {
                Children =
                {
                    name
                }
            };


            // The white background is set here, not bound, so every row looks the same.
            Grid overall = new Grid()
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0
            };

            overall.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(Constants.ListviewSingleRowHeight)
            });

            // Reuses the row-height constant as a width, making the icon slot square. The star
            // column after it takes the rest.
            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
            });

            overall.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            // Children.Add(view, column, row) places the icon in column 0 and the name in column
            // 1.
            overall.Children.Add(iconLayout, 0, 0);
            overall.Children.Add(nameLayout, 1, 0);

            View = overall;
        }


    }
}
