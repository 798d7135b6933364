/*
 * Builds a reusable list cell showing a track's type icon, a bold title, an artist line with
 * framed time and BPM boxes, and favorite and options buttons. Every text and image except the
 * options icon is bound by property path to whatever binding context the list gives the cell, so
 * the cell holds no item state itself. Clicks go to the two async listeners passed in, which
 * receive the cell and can read its binding context to find the tapped item.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundTrackSearchCell : ViewCell
    {
        public delegate Task ButtonClickEvent(SoundTrackSearchCell sender, EventArgs e);
        public event ButtonClickEvent favoriteClickListener;
        public event ButtonClickEvent optionsClickListener;

        public SoundTrackSearchCell(ButtonClickEvent favoriteListener, ButtonClickEvent optionsListener)
        {
            // Plain assignment sets the only subscriber at construction; passing null leaves that
            // button with no action.
            favoriteClickListener = favoriteListener;
            optionsClickListener = optionsListener;

            var imgType = new CachedImage
            {
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit
            };
            imgType.SetBinding(CachedImage.SourceProperty, new Binding("TypeIcon"));

            var lblTitle = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Colors.TextColor,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // Tail truncation keeps long titles on one line ending in an ellipsis, and
            // EndAndExpand pushes the title down toward the artist row below.
            lblTitle.SetBinding(Label.TextProperty, "Title");

            var lblArtist = new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Colors.TextColor,
                FontSize = 8,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            lblArtist.SetBinding(Label.TextProperty, "Artist");


            var lblTime = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Colors.TextColor,
                FontSize = 8
            };
            lblTime.SetBinding(Label.TextProperty, "Time");

            var viewTimeBox = new FramedStackLayout()
            {
                Children = {
                    lblTime,
                },
            };

            var lblBPM = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Colors.TextColor,
                FontSize = 8
            };
            lblBPM.SetBinding(Label.TextProperty, "BPMString");
            var viewBPM = new FramedStackLayout()
            {
                Children = {  lblBPM },
            };
            // When BPMAvailable is false the BPM box is hidden and its auto-width column shrinks
            // to nothing, leaving the time box alone after the artist.
            viewBPM.SetBinding(VisualElement.IsVisibleProperty, "BPMAvailable");

            var gridRow2 = new Grid() { ColumnSpacing = 3 };

            gridRow2.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Star)
                });

            gridRow2.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                });

            gridRow2.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Auto)
                });
            
            gridRow2.Children.Add(viewTimeBox, 0, 0);
            gridRow2.Children.Add(viewBPM, 1, 0);

            var stackArtistBPM = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    lblArtist,
                    gridRow2
                }
            };

            var btnFavorite = new FlatButton
            {
                BackgroundColor = Color.Transparent
            };
            // Only the favorite image is bound, so it can differ per item; the options image is
            // fixed.
            btnFavorite.SetBinding(Button.ImageSourceProperty, "FavoriteIcon");
            btnFavorite.Clicked += BtnFavorite_Clicked;

            var btnMore = new FlatButton
            {
                ImageSource = Images.ListviewOptions,
                BackgroundColor = Color.Transparent
            };
            btnMore.Clicked += BtnOptions_Clicked;

            var gridViewCell = new Grid()
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0,
            };

            // Row heights split 3:2, e.g. a 50-unit cell gives the title row 30 and the artist row
            // 20.
            gridViewCell.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = new GridLength(3, GridUnitType.Star)
                });

            gridViewCell.RowDefinitions.Add(
                new RowDefinition()
                {
                    Height = new GridLength(2, GridUnitType.Star)
                });

            // Columns left to right: icon at ListviewDoubleRowWidth, title taking what remains,
            // favorite at half that width, options at full width; e.g. with 40 the fixed columns
            // use 40 + 20 + 40 = 100 and the title gets the rest.
            gridViewCell.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = new GridLength(Constants.ListviewDoubleRowWidth, GridUnitType.Absolute)
                });

            gridViewCell.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = GridLength.Star
                });

            gridViewCell.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = new GridLength(Constants.ListviewDoubleRowWidth / 2, GridUnitType.Absolute)
                });

            gridViewCell.ColumnDefinitions.Add(
                new ColumnDefinition()
                {
                    Width = new GridLength(Constants.ListviewDoubleRowWidth, GridUnitType.Absolute)
                });

            // Spans are given as left, right, top, bottom with exclusive ends, so the icon and
            // both buttons cover both rows while the title and the artist row share column 1.
            gridViewCell.Children.Add(imgType, 0, 1, 0, 2);
            gridViewCell.Children.Add(lblTitle, 1, 0);
            gridViewCell.Children.Add(stackArtistBPM, 1, 1);
            gridViewCell.Children.Add(btnFavorite, 2, 3, 0, 2);
            gridViewCell.Children.Add(btnMore, 3, 4, 0, 2);
            View = gridViewCell;
        }

        /// <summary>
        /// async void fits the Clicked event; the button does not wait for the awaited listener, so
        /// another tap can start a second call before the first one ends.
        /// </summary>
        async void BtnFavorite_Clicked(object sender, EventArgs e)
        {
            if (favoriteClickListener != null)
            {
                await favoriteClickListener(this, e);
            }
        }
        /// <summary>
        /// Listeners get this cell as sender rather than the button, so they reach the item through
        /// the cell.
        /// </summary>
        async void BtnOptions_Clicked(object sender, EventArgs e)
        {
            if (optionsClickListener != null)
            {
                await optionsClickListener(this, e);
            }
        }
    }
}
