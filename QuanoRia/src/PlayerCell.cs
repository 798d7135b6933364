/*
 * Builds a single-line row for a player item, with a status icon, the name and an arrow, plus a
 * Delete context action. The bound item supplies StatusIcon, Name and TextColor, and the caller
 * passes a listener at construction. Choosing Delete goes through DeleteAction_Clicked to that
 * listener, with this cell as sender, so the listener receives the cell and with it the bound
 * item.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace QuanoRia
{
    public class PlayerCell : ViewCell
    {
        public event ButtonClickEvent ClickListener;
        /// <summary>
        /// The delegate returns a Task so that listeners can be async. The cell itself never awaits
        /// it.
        /// </summary>
        public delegate Task ButtonClickEvent(PlayerCell sender, EventArgs e);

        public PlayerCell(ButtonClickEvent Listener)
        {
            // Assigning replaces any listener rather than adding one. A null Listener leaves the
            // Delete action doing nothing.
            ClickListener = Listener;

            var deleteAction = new MenuItem { Text = Resources.AppResources.Delete, IsDestructive = true };
            deleteAction.Clicked += DeleteAction_Clicked;
            ContextActions.Add(deleteAction);

            CachedImage image_icon = new CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewPlayerOffline
            };

            // The offline image set above is only the starting value. The StatusIcon binding
            // overrides it once the item provides a value.
            image_icon.SetBinding(CachedImage.SourceProperty, "StatusIcon");

            StackLayout image_icon_layout = new StackLayout
            {
                Children =
                {
                    image_icon
                }
            };

            Label label_title = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.TextColor
            };

            label_title.SetBinding(Label.TextProperty, "Name");
            // This binding overrides the Colors.TextColor set above, so each item can colour its
            // own name.
            label_title.SetBinding(Label.TextColorProperty, "TextColor");


            StackLayout label_title_layout = new StackLayout
            {
                Children =
                {
                    label_title
                }
            };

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
                BackgroundColor = Color.White,
                HeightRequest = Constants.ListviewSingleRowHeight,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 0,
            };

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            // The columns are a square icon slot as wide as the row is tall, a star column for the
            // name, and an arrow column half the row height.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute) });

            grid.Children.Add(image_icon_layout, 0, 0);
            grid.Children.Add(label_title_layout, 1, 0);
            grid.Children.Add(image_right_layout, 2, 0);

            View = grid;
        }

        private void DeleteAction_Clicked(object sender, EventArgs e)
        {
            // The null-conditional call is skipped when no listener is set. The Task it returns is
            // dropped, so exceptions inside an async listener are not seen here.
            ClickListener?.Invoke(this, e);
        }
    }
}
