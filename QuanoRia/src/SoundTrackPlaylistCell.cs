/*
 * Builds one row of a soundtrack list in code, with every visible value bound by string path to
 * the row's BindingContext, including StatusIcon, TypeIcon, TextColor and SoundTrack.Title. The
 * layout is a two-row grid. The status icon and text, the type icon and the options button each
 * span both rows, with the title on the upper row and the artist plus time and BPM badges on the
 * lower row. Taps on the options button are passed to an awaitable handler supplied by the caller,
 * which receives the cell itself.
 */
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuanoRia
{
    public class SoundTrackPlaylistCell : ViewCell
    {
        /// <summary>
        /// The delegate returns a Task so the cell can await the handler, and it passes the cell as
        /// sender so the handler can read the tapped row's BindingContext.
        /// </summary>
        public delegate Task ButtonClickEvent(SoundTrackPlaylistCell sender, EventArgs e);

        public event ButtonClickEvent OptionsClickListener;

        /// <summary>
        /// The listener may be null, in which case a tap does nothing unless a handler is later
        /// subscribed through the event.
        /// </summary>
        public SoundTrackPlaylistCell(ButtonClickEvent optionsListener)
        {
            OptionsClickListener = optionsListener;

            var soundtrackStatusIconControl = new CachedImage
            {
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit
            };
            // Like the other bindings here, this path is resolved against the BindingContext the
            // list assigns to the cell, not against the cell itself.
            soundtrackStatusIconControl.SetBinding(CachedImage.SourceProperty, "StatusIcon");

            var soundtrackStatusTextControl = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 8,
                TextColor = Colors.TextColor
            };
            soundtrackStatusTextControl.SetBinding(Label.TextProperty, "StatusText");
            // Visibility is bound separately from the text, so the item can hide the caption while
            // the icon stays shown.
            soundtrackStatusTextControl.SetBinding(VisualElement.IsVisibleProperty, "StatusTextVisible");

            var soundtrackStatusLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 3,
                Children = { soundtrackStatusIconControl, soundtrackStatusTextControl }
            };

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,                
            };
            titleLabel.SetBinding(Label.TextProperty, "SoundTrack.Title");
            // The title and subtitle both bind TextColor to the same item property, so the two
            // lines always share one colour chosen by the item.
            titleLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var subtitleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = 8,
                TextColor = Colors.TextColor,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            subtitleLabel.SetBinding(Label.TextProperty, "SoundTrack.Artist");
            subtitleLabel.SetBinding(Label.TextColorProperty, "TextColor");

            var timeControlLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                TextColor = Colors.TextColor
            };
            timeControlLabel.SetBinding(Label.TextProperty, "SoundTrack.Time");

            var timeControlFrame = new FramedStackLayout
            {
                Children = { timeControlLabel }
            };
            // Each badge frame is shown only when its matching Available flag on the soundtrack is
            // true.
            timeControlFrame.SetBinding(VisualElement.IsVisibleProperty, "SoundTrack.TimeAvailable");

            var bpmControlLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 8,
                TextColor = Colors.TextColor
            };
            bpmControlLabel.SetBinding(Label.TextProperty, "SoundTrack.BPMString");

            var bpmControlFrame = new FramedStackLayout
            {
                Children = { bpmControlLabel }
            };
            bpmControlFrame.SetBinding(VisualElement.IsVisibleProperty, "SoundTrack.BPMAvailable");

            // Both columns are Auto, so each badge takes only its content's width, with time
            // placed before BPM.
            var additionalControlsLayout = new Grid
            {
                ColumnSpacing = 3,
                RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                }
            };
            additionalControlsLayout.Children.Add(timeControlFrame, 0, 0);
            additionalControlsLayout.Children.Add(bpmControlFrame, 1, 0);

            var subtitleLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    subtitleLabel,
                    additionalControlsLayout
                }
            };

            var typeIconControlTwoRows = new CachedImage
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit
            };
            typeIconControlTwoRows.SetBinding(CachedImage.SourceProperty, "TypeIcon");

            var optionsControlTwoRows = new FlatButton
            {
                ImageSource = Images.ListviewOptions,
                BackgroundColor = Color.Transparent
            };
            // Taps go through BtnOptions_Clicked, which reads OptionsClickListener at tap time, so
            // handlers added or replaced after construction still receive the tap.
            optionsControlTwoRows.Clicked += BtnOptions_Clicked;

            // Row heights are split 3:2 by star sizing, so a ListviewDoubleRowHeight of 60 gives a
            // 36-unit title row and a 24-unit subtitle row. The columns are a square status slot
            // one row-height wide, the flexible text column, a half-width type-icon column and a
            // full-width options column.
            var layout = new Grid
            {
                HeightRequest = Constants.ListviewDoubleRowHeight,
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions = {
                     new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
                     new RowDefinition { Height = new GridLength(2, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(Constants.ListviewDoubleRowHeight / 2, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute) }
                }
            };
            // In Add(view, left, right, top, bottom) the right and bottom bounds are exclusive, so
            // 0, 1, 0, 2 places the status in column 0 spanning rows 0 and 1.
            layout.Children.Add(soundtrackStatusLayout, 0, 1, 0, 2);
            layout.Children.Add(titleLabel, 1, 0);
            layout.Children.Add(subtitleLayout, 1, 1);
            // The type icon takes column 2 and the options button column 3, each spanning both
            // rows.
            layout.Children.Add(typeIconControlTwoRows, 2, 3, 0, 2);
            layout.Children.Add(optionsControlTwoRows, 3, 4, 0, 2);

            var stackLayout = new StackLayout
            {
                Spacing = 0,
                Children = { layout }
            };            

            View = stackLayout;
        }

        /// <summary>
        /// The method is async void to match the Clicked event signature, so the button cannot
        /// observe the listener's Task.
        /// </summary>
        private async void BtnOptions_Clicked(object sender, EventArgs e)
        {
            // The null check covers a cell built with a null listener and no subscribers. When
            // several handlers are subscribed, invoking the event runs all of them, but only the
            // Task returned by the last one is awaited.
            if (OptionsClickListener != null)
            {
                await OptionsClickListener(this, e);
            }
        }
    }
}
