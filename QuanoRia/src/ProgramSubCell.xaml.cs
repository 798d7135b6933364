/*
 * Builds a single-row list cell with a fixed playlist icon on the left, the item's Name in bold in
 * the middle, and an image button on the right. The button is shown only when the item's
 * IsProgramList is true. The constructor stores the supplied callback as the ClickListener event.
 * The button's Clicked handler awaits that callback and passes this cell, not the button, as
 * sender. The row and both side columns use one size constant, so the end slots are square.
 */
using Xamarin.Forms;
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class ProgramSubCell : ViewCell
    {
        /// <summary>
        /// Handlers return Task so ButtonClicked can await them instead of firing and forgetting.
        /// </summary>
        public delegate Task ButtonClickEvent(ProgramSubCell sender, EventArgs e);
        public event ButtonClickEvent ClickListener;

        public ProgramSubCell(ButtonClickEvent Listener)
        {
            // Plain assignment sets the invocation list to exactly this delegate. A null argument
            // leaves no listener, a case ButtonClicked checks for.
            ClickListener = Listener;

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

            // The path is resolved against the cell's BindingContext, the list item the cell
            // displays.
            name.SetBinding(Label.TextProperty, "Name");

            StackLayout nameLayout = new StackLayout
            {
                Children =
                {
                    name
                }
            };

            FlatButton button = new FlatButton()
            {
                ImageSource = Images.ListviewAddList,
                BackgroundColor = Color.Transparent
            };

            button.Clicked += ButtonClicked;
            // While IsProgramList is false the button is hidden, so the click path can fire only
            // for items that report true.
            button.SetBinding(VisualElement.IsVisibleProperty, "IsProgramList");

            Grid overall = new Grid()
            {
                ColumnSpacing = 0
            };

            // we need the icons to be square, setting row height as it is 
            // the smallest width on portrait and landscape

            overall.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(Constants.ListviewSingleRowHeight)
                });

            // Uses the same constant as the row height, making the icon slot square. The column
            // added for the button repeats this.
            overall.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                });

            overall.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = GridLength.Star
                });

            overall.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                });

            // The background is bound rather than fixed, so each item can set its own row colour.
            overall.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            // Children.Add(view, column, row): the icon goes in column 0, the name in the star
            // column 1 that takes the remaining width, and the button in column 2.
            overall.Children.Add(iconLayout, 0, 0);
            overall.Children.Add(nameLayout, 1, 0);
            overall.Children.Add(button, 2, 0);

            View = overall;
        }

        /// <summary>
        /// Must be async void to match the Clicked event signature, so exceptions from the awaited
        /// listener are not caught here.
        /// </summary>
        private async void ButtonClicked(object sender, EventArgs e)
        {
            // The check is needed because invoking a null event throws. With several subscribers,
            // the multicast call runs them all but returns only the last Task, and only that one
            // is awaited.
            if (ClickListener != null)
            {
                await ClickListener(this, e);
            }
        }


    }
}
