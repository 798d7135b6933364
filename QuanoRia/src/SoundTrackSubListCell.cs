/*
 * Assembles a list cell for a track: a type icon spanning both rows, a bold title above an artist
 * line followed by framed time and BPM boxes, and favorite and options buttons on the right. The
 * item is never stored; each label and image, apart from the options icon, reads its value by
 * binding path from the binding context the list assigns. The two listeners supplied to the
 * constructor handle the button taps and are handed the cell so they can look up its item.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundTrackSubListCell : ViewCell
    {
        public delegate Task ButtonClickEvent(SoundTrackSubListCell sender, EventArgs e);
        public event ButtonClickEvent favoriteClickListener;
        public event ButtonClickEvent optionsClickListener;

        public SoundTrackSubListCell(ButtonClickEvent favoriteListener, ButtonClickEvent optionsListener)
        {
            // The events get their single handlers here; a null listener turns that button into a
            // no-op.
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
            // The title is bold and tail-truncated to one line, and EndAndExpand drops it to the
            // bottom of its row so it sits just above the artist line.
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
            // A false BPMAvailable hides the BPM box, and because its column is auto-sized it then
            // takes no width, so only the time box follows the artist.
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
            // FavoriteIcon is bound so the favorite image follows each item, unlike the fixed
            // options image.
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

            // Star heights of 3 and 2 give the title row three fifths of the cell, e.g. 36 of 60
            // units, and the artist row 24.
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

            // Fixed widths come from ListviewDoubleRowWidth: full for the icon and options
            // columns, half for favorite, with the title column filling the rest; e.g. a value of
            // 50 reserves 50 + 25 + 50 = 125 units.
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

            // Grid spans use exclusive right and bottom bounds: 0, 1, 0, 2 places the icon in
            // column 0 across rows 0 and 1, and the two buttons are placed the same way in columns
            // 2 and 3.
            gridViewCell.Children.Add(imgType, 0, 1, 0, 2);
            gridViewCell.Children.Add(lblTitle, 1, 0);
            gridViewCell.Children.Add(stackArtistBPM, 1, 1);
            gridViewCell.Children.Add(btnFavorite, 2, 3, 0, 2);
            gridViewCell.Children.Add(btnMore, 3, 4, 0, 2);
            View = gridViewCell;
        }

        /// <summary>
        /// The handler is async void to match Clicked, and the tap returns at the first await, so
        /// repeated taps may start overlapping listener calls.
        /// </summary>
        async void BtnFavorite_Clicked(object sender, EventArgs e)
        {
            if (favoriteClickListener != null)
            {
                await favoriteClickListener(this, e);
            }
        }
        /// <summary>
        /// The cell, not the button, is passed as sender so the listener can reach the bound item.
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
