/*
 * Builds a settings page at runtime from a list of PlayerMenuItem objects, turning each item's
 * design type into a row: a category that opens a nested page, a button, a switch, a slider, a
 * text or number entry, a label, or a radio or check list. Every editing row sends its change
 * through App.BellaNor.Settings.SetSetting and copies the new value into the item only when that
 * call reports success. Nested pages receive an item's SubItems list and reuse this same class,
 * while the root page hands its list back to the current player on Close. In single-view mode the
 * page is the app's root, so loading happens in OnAppearing and the back button asks whether to
 * exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings
    {
        /// <summary>
        /// Rows are built from this list, and it is passed back to
        /// App.BellaNor.CurrentPlayer.SetMenuItems when the Close toolbar item is tapped; it stays
        /// null until LoadData fetches it if the constructor got no items.
        /// </summary>
        private List<PlayerMenuItem> _settings;
        /// <summary>
        /// True when the page is shown as the app's root instead of as a modal; it changes how
        /// Close and the back button behave and moves loading from the constructor to OnAppearing.
        /// </summary>
        private readonly bool _singleView;
        /// <summary>
        /// One-shot flag set just before a nested page is pushed, so that the next OnAppearing (the
        /// return from that page) skips reloading and rebuilding the rows.
        /// </summary>
        private bool _openedSubSettings;

        /// <summary>
        /// One source shared by every slider on the page: each slider movement swaps in a fresh
        /// source and cancels the old one, so a new movement on any slider cancels any delayed save
        /// that is still pending.
        /// </summary>
        private CancellationTokenSource throttleCts = new CancellationTokenSource();

        #region Init

        /// <summary>
        /// A null or empty displayName marks the root page, which takes the localized Settings
        /// title and gets a Close button; nested pages are created with the parent item's name and
        /// get neither.
        /// </summary>
        public Settings(List<PlayerMenuItem> items = null, string displayName = null, bool singleView = false)
        {
            InitializeComponent();

            Title = string.IsNullOrEmpty(displayName) ? QuanoRia.Resources.AppResources.Settings : displayName;

            _settings = items;

            _singleView = singleView;

            if (string.IsNullOrEmpty(displayName))
            {
                // Close first writes the possibly edited list back to the current player, then
                // either rebuilds the app at the players screen (single view) or pops this modal
                // page.
                ToolbarItems.Add(new ToolbarItem(QuanoRia.Resources.AppResources.Close, Images.NavbarClose, async () =>
                {
                    App.BellaNor.CurrentPlayer.SetMenuItems(_settings);

                    if (singleView)
                        ((App)Application.Current).ResetToPlayers();
                    else
                        await Navigation.PopModalAsync();
                }));
            }

            // In single-view mode OnAppearing calls LoadData instead, so the rows are built when
            // the page first shows and rebuilt on later returns.
            if (!singleView)
                LoadData();
        }

        /// <summary>
        /// Runs behind a loading dialog; when no items were passed in, it refreshes the current
        /// player for the logged-in user's UUID and takes that player's menu items before building
        /// the rows.
        /// </summary>
        private async void LoadData()
        {
            UserDialogs.Instance.ShowLoading(QuanoRia.Resources.AppResources.Loading);

            // Workaround for missing Arguments
            if (Device.RuntimePlatform == Device.Android)
                await Task.Delay(350);

            // Nested pages always arrive with a list here, so only a root page created without
            // items goes to the player for one.
            if (_settings == null)
            {
                await App.BellaNor.UpdateCurrentPlayer(App.User.UUID);
                _settings = App.BellaNor.CurrentPlayer.GetMenuItems();
            }

            MenuItemToView(_settings);

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Clears the layout first, so calling this again on a later OnAppearing replaces the rows
        /// instead of adding a second copy; a null list leaves the page empty.
        /// </summary>
        private void MenuItemToView(List<PlayerMenuItem> items)
        {
            slMain.Children.Clear();

            if (items == null)
                return;

            foreach (var item in items)
            {
                try
                {
                    // DesignType is cast straight to the enum; a value matching no case adds no
                    // row but still gets the separator below.
                    switch ((BellaNor.MenuItemType)item.DesignType)
                    {
                        case BellaNor.MenuItemType.MainItem:
                            // A main item with at least one sub item becomes a tappable category;
                            // with null or empty SubItems it is just a header showing its name.
                            if ((item.SubItems?.Count() ?? 0) > 0)
                                slMain.Children.Add(CreateCategory(item));
                            else
                                slMain.Children.Add(new HeaderCell(item.DisplayName));
                            break;
                        case BellaNor.MenuItemType.Button:
                            slMain.Children.Add(CreateButton(item));
                            break;
                        case BellaNor.MenuItemType.Bool:
                            slMain.Children.Add(CreateSwitch(item));
                            break;
                        case BellaNor.MenuItemType.Slider:
                            slMain.Children.Add(CreateSlider(item));
                            break;
                        case BellaNor.MenuItemType.TextboxText:
                            slMain.Children.Add(CreateEntry(item, Keyboard.Default));
                            break;
                        case BellaNor.MenuItemType.TextboxNumber:
                            slMain.Children.Add(CreateEntry(item, Keyboard.Numeric));
                            break;
                        case BellaNor.MenuItemType.Seperator:
                            slMain.Children.Add(new HeaderCell());
                            break;
                        case BellaNor.MenuItemType.Label:
                            slMain.Children.Add(CreateLabel(item));
                            break;
                        case BellaNor.MenuItemType.RadioListbox:
                            slMain.Children.Add(CreateListBox(item));
                            break;
                        case BellaNor.MenuItemType.CheckListbox:
                            slMain.Children.Add(CreateListBox(item, true));
                            break;
                    }

                    // Each item is followed by a one-pixel line; if building an item throws, the
                    // exception is swallowed, that item gets no row or separator, and the loop
                    // goes on with the next item.
                    slMain.Children.Add(CreateSeperator());
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region Cells

        /// <summary>
        /// Category row: bold title in a star column and a right-arrow icon in a fixed column half
        /// the row height wide; tapping anywhere on the grid opens a nested Settings page for the
        /// sub items.
        /// </summary>
        private Grid CreateCategory(PlayerMenuItem item)
        {
            var lbTitle = new Label
            {
                Margin = new Thickness(16, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.DisplayName
            };

            var image = new FFImageLoading.Forms.CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight,
                Margin = new Thickness(0, 0, 16, 0),
            };

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = Constants.ListviewSingleRowHeight });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute) });

            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Set before the push so that when the user comes back, OnAppearing on this
                    // page sees the flag and keeps the current rows.
                    _openedSubSettings = true;
                    // The nested page gets the parent's name as displayName, so it has no Close
                    // button and builds its rows from SubItems in its constructor.
                    await Navigation.PushAsync(new Settings(item.SubItems, item.DisplayName));
                }),
            });

            grid.Children.Add(lbTitle, 0, 0);
            grid.Children.Add(image, 1, 0);

            return grid;
        }

        /// <summary>
        /// Button row with no stored value: a tap just sends the item's Type to SetSetting.
        /// </summary>
        private Button CreateButton(PlayerMenuItem item)
        {
            var button = new Button
            {
                Text = item.DisplayName,
                TextColor = Colors.BaseOrange,
                HeightRequest = Constants.ListviewSingleRowHeight,
                BackgroundColor = Color.White
            };

            button.Clicked += async (sender, e) =>
            {
                // Disabled while the call is awaited so repeated taps cannot start overlapping
                // requests.
                button.IsEnabled = false;
                await App.BellaNor.Settings.SetSetting(item.Type);
                button.IsEnabled = true;
            };

            return button;
        }

        /// <summary>
        /// Switch row: the title fills the star column and the switch sits in an auto-sized column;
        /// the starting state comes from ValueType1.
        /// </summary>
        private Grid CreateSwitch(PlayerMenuItem item)
        {
            var lbTitle = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                Text = item.DisplayName
            };

            var switchView = new Switch
            {
                OnColor = Colors.BaseOrange,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsToggled = item.ValueType1
            };

            switchView.Toggled += async (sender, e) =>
            {
                switchView.IsEnabled = false;
                // The state is sent as the bool's string form, "True" or "False"; ValueType1
                // follows the switch only if SetSetting returns true, and the switch stays
                // disabled until the call finishes.
                if (await App.BellaNor.Settings.SetSetting(item.Type, switchView.IsToggled.ToString()))
                    item.ValueType1 = switchView.IsToggled;
                switchView.IsEnabled = true;
            };

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 8,
                Padding = new Thickness(16, 0, 16,  0),
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = Constants.ListviewSingleRowHeight });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            grid.Children.Add(lbTitle, 0, 0);
            grid.Children.Add(switchView, 1, 0);

            return grid;
        }

        /// <summary>
        /// Slider row on a two-row, four-column grid: title and current value on top, then minimum
        /// text, slider and maximum text underneath.
        /// </summary>
        private Grid CreateSlider(PlayerMenuItem item)
        {
            var lbTitle = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                Text = item.DisplayName
            };

            var lbValue = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.ValueText
            };

            var lbMin = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 8,
                TextColor = Colors.TextColor,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.MinText
            };

            var lbMax = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 8,
                TextColor = Colors.TextColor,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = item.MaxText
            };

            // Maximum is set before Minimum so a minimum above the slider's default maximum of 1
            // is not rejected; Value is clamped into range first, e.g. MinValue 0, MaxValue 100
            // and ValueType2 150 start the slider at 100.
            var slider = new Slider
            {
                Maximum = item.MaxValue,
                Value = Math.Max(item.MinValue, Math.Min(item.MaxValue, item.ValueType2)),
                Minimum = item.MinValue,
            };

            slider.ValueChanged += (sender, e) =>
            {
                // The value label is updated on every movement, keeping the last space-separated
                // word of the old text as the unit, e.g. "40 %" moved to 41.6 becomes "42 %";
                // ItemValueText is set to the same string.
                var rounded = Math.Round(e.NewValue);
                var unit = lbValue.Text.Split(' ').Last();
                lbValue.Text = (item.ValueText = rounded + " " + unit);

                // Debounce: the previous source is cancelled so its 500 ms delay ends as
                // cancelled, and OnlyOnRanToCompletion stops its continuation; moving through 40,
                // 41 and 42 within half a second saves only 42.
                Interlocked.Exchange(ref throttleCts, new CancellationTokenSource()).Cancel();
                // The token is read after the exchange, so it belongs to the new source; the
                // continuation is queued on the captured synchronization context, which brings the
                // save back to the UI thread.
                Task.Delay(TimeSpan.FromMilliseconds(500), throttleCts.Token)
                    .ContinueWith(async d =>
                    {
                        int newValue = Convert.ToInt32(rounded);

                        // Skips the call when the rounded value equals the stored one, e.g.
                        // sliding away and back to the saved value.
                        if (newValue == item.ValueType2)
                            return;

                        if (await App.BellaNor.Settings.SetSetting(item.Type, newValue.ToString()))
                            item.ValueType2 = newValue;
                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
            };

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(16, 8, 16, 8),
            };

            // Both rows are two thirds of the single-row height; with a row height of 60 each row
            // is 40, and the three side columns are 30 wide each.
            grid.RowDefinitions.Add(new RowDefinition { Height = Constants.ListviewSingleRowHeight / 3 * 2});
            grid.RowDefinitions.Add(new RowDefinition { Height = Constants.ListviewSingleRowHeight / 3 * 2});
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute)} );
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute)} );
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute)} );

            // Grid.Children.Add(view, left, right, top, bottom) spans columns from left up to
            // right: the title covers columns 0 and 1 of row 0, the value covers columns 2 and 3.
            grid.Children.Add(lbTitle, 0, 2, 0, 1);
            grid.Children.Add(lbValue, 2, 4, 0, 1);
            grid.Children.Add(lbMin, 0, 1);
            // The slider spans columns 1 and 2 of the bottom row, between the minimum text in
            // column 0 and the maximum text in column 3.
            grid.Children.Add(slider, 1, 3, 1, 2);
            grid.Children.Add(lbMax, 3, 4, 1, 2);

            return grid;
        }

        /// <summary>
        /// Entry row used for both text and numbers; the keyboard passed in also turns on
        /// numeric-only checks, and item.MaxValue is used as the maximum length in characters.
        /// </summary>
        private Grid CreateEntry(PlayerMenuItem item, Keyboard keyboard)
        {
            var lbTitle = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                Text = item.DisplayName
            };

            var entry = new Entry
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Keyboard = keyboard,
                Placeholder = item.DisplayName,
                Text = item.ValueType3,
            };

            entry.TextChanged += (sender, e) => 
            {
                // Text longer than MaxValue is put back to the previous text and a toast shows the
                // limit; putting it back raises TextChanged again with the shorter text, which
                // passes.
                if (e.NewTextValue.Length > item.MaxValue)
                {
                    entry.Text = e.OldTextValue;
                    UserDialogs.Instance.Toast(string.Format(QuanoRia.Resources.AppResources.ReachedMaxLength, item.MaxValue));
                }

                // For numeric entries any non-empty text that int.TryParse rejects is reverted,
                // e.g. typing "12a" leaves "12"; an empty box is allowed while typing.
                if (keyboard == Keyboard.Numeric && !String.IsNullOrEmpty(e.NewTextValue) && !int.TryParse(e.NewTextValue, out _))
                    entry.Text = e.OldTextValue;
            };

            // Saving happens only when the entry loses focus, not while typing.
            entry.Unfocused += async (sender, e) =>
            {
                // A numeric entry left blank is saved as "0".
                if (String.IsNullOrWhiteSpace(entry.Text) && keyboard == Keyboard.Numeric)
                    entry.Text = "0";

                // The trimmed text is compared with the stored ValueType3 to skip unchanged
                // values, while the text as typed is what gets sent and stored on success.
                if (entry.Text.Trim().Equals(item.ValueType3))
                    return;

                if (await App.BellaNor.Settings.SetSetting(item.Type, entry.Text))
                    item.ValueType3 = entry.Text;
            };

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 8,
                Padding = new Thickness(16, 0, 0,  0),
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = Constants.ListviewSingleRowHeight });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid.Children.Add(lbTitle, 0, 0);
            grid.Children.Add(entry, 1, 0);

            return grid;
        }

        /// <summary>
        /// One-pixel light grey line stretched across the layout, placed after each row.
        /// </summary>
        private FFImageLoading.Forms.CachedImage CreateSeperator()
        {
            var image = new FFImageLoading.Forms.CachedImage
            {
                HeightRequest = 1,
                Source = Images.LightGreyPixel,
                Aspect = Aspect.Fill
            };

            return image;
        }

        /// <summary>
        /// Same one-pixel line built from the dark grey pixel image.
        /// </summary>
        private FFImageLoading.Forms.CachedImage CreateSeperator(PlayerMenuItem item)
        {
            var image = new FFImageLoading.Forms.CachedImage
            {
                HeightRequest = 1,
                Source = Images.DarkGreyPixel,
                Aspect = Aspect.Fill
            };

            return image;
        }

        /// <summary>
        /// Read-only row showing only the item's name; the height is the row height less 16 to
        /// match the 8-point top and bottom padding.
        /// </summary>
        private StackLayout CreateLabel(PlayerMenuItem item)
        {
            var lbTitle = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                Text = item.DisplayName
            };

            var stack = new StackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = Constants.ListviewSingleRowHeight - 16,
                Padding = new Thickness(16, 8, 16, 8),
            };

            stack.Children.Add(lbTitle);

            return stack;
        }

        /// <summary>
        /// List row showing the title, a summary value and an arrow; a radio list picks one option
        /// from ValueType7 through an action sheet, while a check list opens a SettingsCheckBoxes
        /// page over ValueType8.
        /// </summary>
        private Grid CreateListBox(PlayerMenuItem item, bool multiSelect = false)
        {
            var lbTitle = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                Text = item.DisplayName
            };

            // The first option whose value is 1 counts as selected; the closure keeps this
            // variable and the tap handler updates it after each new choice.
            var selected = item.ValueType7.FirstOrDefault(x => x.Value.Equals(1));
            // A check list shows how many options in ValueType8 have the value 1; a radio list
            // shows the selected option's key.
            var lbValue = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColorDisabled,
                Text = multiSelect ? item.ValueType8.Where(x => x.Value.Equals(1)).Count().ToString() : selected.Key
            };

            var image = new FFImageLoading.Forms.CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight,
            };

            // Callback handed to the check-box page; its argument is cast to Dictionary<string,
            // int>, which replaces ValueType8 only when SetSetting succeeds.
            var returnCommand = new Command<object>(async (dicObj) => 
            {
                Dictionary<string, int> dic = (Dictionary<string, int>)dicObj;

                if (await App.BellaNor.Settings.SetSetting(item.Type, dic))
                    item.ValueType8 = dic;

                // The count is always recalculated from ValueType8, so after a failed save the
                // label still shows the stored selection.
                lbValue.Text = item.ValueType8.Where(x => x.Value.Equals(1)).Count().ToString();
            });

            var grid = new Grid
            {
                BackgroundColor = Color.White,
                ColumnSpacing = 0,
                Padding = new Thickness(16, 0, 16,  0),
            };

            grid.RowDefinitions.Add(new RowDefinition { Height = Constants.ListviewSingleRowHeight });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Constants.ListviewSingleRowHeight / 2, GridUnitType.Absolute) });

            var tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command<object>(async (obj) =>
                {
                    if (multiSelect)
                    {
                        // IsBusy blocks a second tap from pushing another check-box page while the
                        // first push is being awaited.
                        if (IsBusy)
                            return;

                        IsBusy = true;

                        // Marks the push so returning from the check-box page does not trigger a
                        // reload in OnAppearing.
                        _openedSubSettings = true;
                        await Navigation.PushAsync(new SettingsCheckBoxes(item, returnCommand));

                        IsBusy = false;
                        return;
                    }

                    UserDialogs.Instance.ShowLoading(QuanoRia.Resources.AppResources.Loading);
                    var items = item.ValueType7.Select(x => x.Key);
                    UserDialogs.Instance.HideLoading();

                    // Offers every option key with a Cancel button; dismissing the sheet returns
                    // null, and both that and Cancel leave everything unchanged.
                    var result = await DisplayActionSheet(item.DisplayName, QuanoRia.Resources.AppResources.Cancel, null, items.ToArray());

                    if (result == null || result.Equals(QuanoRia.Resources.AppResources.Cancel))
                        return;

                    UserDialogs.Instance.ShowLoading(QuanoRia.Resources.AppResources.Loading);

                    var choice = item.ValueType7.FirstOrDefault(x => x.Key.Equals(result));

                    // Picking the option that is already selected closes the loading dialog
                    // without any call.
                    if (choice.Key.Equals(selected.Key))
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    selected = choice;

                    // Rebuilds the option map with 1 for the chosen entry and 0 for all others;
                    // entries are compared as whole key/value pairs, and the chosen pair was taken
                    // from ValueType7 itself.
                    var newDic = new Dictionary<string, int>();
                    foreach (var option in item.ValueType7)
                        newDic.Add(option.Key, option.Equals(selected) ? 1 : 0);

                    // ValueType7 is replaced only on success, but selected and the label still
                    // move to the chosen option.
                    if (await App.BellaNor.Settings.SetSetting(item.Type, newDic))
                        item.ValueType7 = newDic;

                    lbValue.Text = selected.Key;

                    UserDialogs.Instance.HideLoading();
                })
            };

            grid.Children.Add(lbTitle, 0, 0);
            grid.Children.Add(lbValue, 1, 0);
            grid.Children.Add(image, 2, 0);
            grid.GestureRecognizers.Add(tapGestureRecognizer);
            return grid;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Outside single view the normal back navigation runs; at the single-view root the press
        /// is consumed and the user is asked whether to exit the app.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!_singleView)
                return base.OnBackButtonPressed();

            // The alert is awaited on the main thread inside a posted action because this override
            // must return its bool right away.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(QuanoRia.Resources.AppResources.Exit, QuanoRia.Resources.AppResources.ExitApp, QuanoRia.Resources.AppResources.Yes, QuanoRia.Resources.AppResources.No))
                    App.DeviceTools.Exit();
            });

            return true;
        }

         /// <summary>
         /// Only single-view pages reload on appearing; other pages built their rows in the
         /// constructor.
         /// </summary>
         protected override void OnAppearing()
        {
            base.OnAppearing();

            if(_singleView)
            {
                // A return from a nested page clears the flag and keeps the current rows; any
                // other appearance reloads, reusing _settings once it has been filled.
                if (_openedSubSettings)
                {
                    _openedSubSettings = false;
                    return;
                }

                LoadData();
            }
        }

        #endregion
    }
}
