/*
 * Builds a list row in code. The row has a two-row header grid, which holds a thumbnail, the bound
 * title and artist text and two icon columns. Below the header sits a one-row detail strip of icon
 * buttons. The bindable IsExpanded property hides or shows only the detail strip through its
 * change callback, so the header always stays visible. The text bindings resolve against the
 * cell's binding context, which is expected to expose a SoundTrack object with Title and Artist
 * members.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundTrackExpandableCell : ViewCell
    {
        /// <summary>
        /// Header grid: thumbnail, title and artist, and two square icon columns.
        /// </summary>
        private Grid _gMain;

        /// <summary>
        /// Detail strip whose visibility follows IsExpanded. It is assigned in the constructor
        /// before any binding can apply, so the property callback can dereference it.
        /// </summary>
        private Grid _gDetail;

        /// <summary>
        /// The default is true, which matches a new view's default visibility, so no initial sync
        /// is needed. The callback only runs when the value changes. TwoWay lets a change made on
        /// the cell flow back to the bound source.
        /// </summary>
        public static BindableProperty IsExpandedProperty =
            BindableProperty.Create("IsExpanded", typeof(bool), typeof(SoundTrackExpandableCell), true,
                BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
                {
                    // This cast holds because the property is registered with this cell type as
                    // its owner.
                    var cell = (SoundTrackExpandableCell) bindable;
                    cell._gDetail.IsVisible = (bool) newValue;
                });

        /// <summary>
        /// CLR wrapper over IsExpandedProperty. Setting it goes through the bindable property, so
        /// the callback and bindings see the change.
        /// </summary>
        public bool IsExpanded
        {
            get => (bool) GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public SoundTrackExpandableCell()
        {
            // Main
            var image = new CachedImage()
            {
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Source = Images.Placeholder
            };

            // Wrapping the image in a StackLayout gives the grid cell a layout to stretch, while
            // the image keeps its requested square size.
            var thumbnailLayout = new StackLayout {Children = {image}};

            var trackNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // The path is evaluated against BindingContext. If SoundTrack is null, the label shows
            // no text.
            trackNameLabel.SetBinding(Label.TextProperty, "SoundTrack.Title");

            var trackNameLayout = new StackLayout {Children = {trackNameLabel}};

            var artistNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = 8,
                TextColor = Colors.TextColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            // This uses the same binding context as the title, but reads the Artist member.
            artistNameLabel.SetBinding(Label.TextProperty, "SoundTrack.Artist");

            var artistLayout = new StackLayout {Children = {artistNameLabel}};

            var tapImage = new CachedImage()
            {
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                Source = Images.Placeholder
            };

            var moveButton = new FlatButton
            {
                ImageSource = Images.Placeholder,
                BackgroundColor = Color.Transparent
            };

            // The row height is split 3:2 between the stars, so the title row gets three fifths
            // and the artist row two fifths. Columns 0, 2 and 3 are squares as wide as the row is
            // tall, and column 1 takes whatever width remains.
            _gMain = new Grid
            {
                HeightRequest = Constants.ListviewDoubleRowHeight,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        Height = new GridLength(3, GridUnitType.Star)
                    },
                    new RowDefinition()
                    {
                        Height = new GridLength(2, GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute)
                    },
                }
            };
            // The Add overload takes left, right, top and bottom, so the thumbnail fills column 0
            // across both rows.
            _gMain.Children.Add(thumbnailLayout, 0, 1, 0, 2);
            // The Add overload takes column and row, so the title sits in the upper row of the
            // middle column.
            _gMain.Children.Add(trackNameLayout, 1, 0);
            _gMain.Children.Add(artistLayout, 1, 1);
            // The tap image and the move button each fill their own square column, spanning both
            // rows.
            _gMain.Children.Add(tapImage, 2, 3, 0, 2);
            _gMain.Children.Add(moveButton, 3, 4, 0, 2);

            // Detail
            var moveupButton = new FlatButton
            {
                ImageSource = Images.ListviewMoveUp,
                BackgroundColor = Colors.TextColor
            };

            var movedownButton = new FlatButton
            {
                ImageSource = Images.ListviewMoveDown,
                BackgroundColor = Color.Transparent
            };

            var favoriteButton = new FlatButton
            {
                ImageSource = Images.ListviewFavorite,
                BackgroundColor = Color.Transparent
            };

            var deleteButton = new FlatButton
            {
                ImageSource = Images.NavbarClose,
                BackgroundColor = Color.Transparent
            };

            var previewButton = new FlatButton
            {
                ImageSource = Images.ListviewPreview,
                BackgroundColor = Color.Transparent
            };

            // Eight columns: the star columns 0, 3 and 7 share the leftover width equally. This
            // centers two button groups, move up and down in columns 1 and 2, and favorite, delete
            // and preview in columns 4 to 6, with a gap between the groups.
            _gDetail = new Grid
            {
                HeightRequest = Constants.ListviewSingleRowHeight,
                BackgroundColor = Colors.TextColor,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition()
                    {
                        // The strip has a single star row, so each button fills the full strip
                        // height.
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(Constants.ListviewSingleRowHeight, GridUnitType.Absolute)
                    },
                    new ColumnDefinition()
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
            // Each button gets one square column. Columns 0, 3 and 7 stay empty as spacers.
            _gDetail.Children.Add(moveupButton, 1, 0);
            _gDetail.Children.Add(movedownButton, 2, 0);
            _gDetail.Children.Add(favoriteButton, 4, 0);
            _gDetail.Children.Add(deleteButton, 5, 0);
            _gDetail.Children.Add(previewButton, 6, 0);

            // View
            View = new StackLayout
            {
                Spacing = 0,
                Children = {_gMain, _gDetail}
            };
        }
    }
}
