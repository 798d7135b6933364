/*
 * Shows a page of on/off switches for a player menu item's string-to-int dictionary, one row per
 * key, and keeps the number of switched-on keys within the item's MinValue and MaxValue. The
 * constructor keeps the dictionary from the item's ValueType8 and builds the rows asynchronously.
 * Each accepted toggle rewrites that key's entry as 1 or 0. When the page disappears, the same
 * dictionary is handed to the caller's command, so the caller receives the edits made while the
 * page was shown.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsCheckBoxes : ContentPage
    {
        /// <summary>
        /// Key is the row label and value 1 means switched on, 0 off; the toggle handlers count the
        /// 1 values to check the limits.
        /// </summary>
        Dictionary<string, int> items;
        PlayerMenuItem menuItem;
        Command returnCommand;

        public SettingsCheckBoxes (PlayerMenuItem item, Command command)
		{
            InitializeComponent ();
            this.Title = item.DisplayName;
            items = item.ValueType8;
            menuItem = item;
            returnCommand = command;

            // LoadViews is async void and is not awaited, so the constructor returns before any
            // row has been added.
            LoadViews();
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, including when another page is pushed on top, and each
            // time passes the current dictionary back.
            returnCommand.Execute(items);
        }

        private async void LoadViews()
        {
            UserDialogs.Instance.ShowLoading(QuanoRia.Resources.AppResources.Loading);

            await Task.Delay(250);

            // Rows appear in the dictionary's enumeration order.
            foreach (KeyValuePair<string, int> item in items)
            {
                slMain.Children.Add(CreateSwitch(item));
            }

            UserDialogs.Instance.HideLoading();
        }

        private Dictionary<string, int> CreateDictionary()
        {
            Dictionary<string, int> dictionaryBack = new Dictionary<string, int>();

            foreach (Xamarin.Forms.View item in slMain.Children)
            {
                if (item is Grid)
                {
                    // Relies on CreateSwitch adding the label first and the switch second; the
                    // separator image is the third child and is ignored here.
                    IList<Xamarin.Forms.View> children = ((Grid)item).Children;

                    Label label = (Label)children[0];
                    Switch switchView = (Switch)children[1];

                    // Add throws if two rows share the same label text.
                    dictionaryBack.Add(label.Text, switchView.IsToggled ? 1 : 0);
                }
            }

            return dictionaryBack;
        }

        private CachedImage CreateSeperator()
        {
            CachedImage seperator = new CachedImage()
            {
                HeightRequest = 1,
                Source = Images.LightGreyPixel,
                Aspect = Aspect.Fill
            };

            return seperator;
        }

        private Grid CreateSwitch( KeyValuePair<string, int> item )
        {
            Label label = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 14,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                Text = item.Key
            };

            Switch switchView = new Switch()
            {
                OnColor = Colors.BaseOrange,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsToggled = item.Value == 1
            };

            // The handler runs before items is updated, so the count of 1 values reflects the
            // state before this toggle. Example: with MaxValue 3 and three keys already on,
            // switching a fourth on gives 3 >= 3, so the switch is turned back off and an alert is
            // shown.
            switchView.Toggled += async (sender, e) =>
             {
                 if (switchView.IsToggled)
                 {
                     if (items.Where(x => x.Value == 1).Count() >= this.menuItem.MaxValue)
                     {
                         switchView.IsToggled = false;

                         await this.DisplayAlert(QuanoRia.Resources.AppResources.Limit, string.Format(QuanoRia.Resources.AppResources.SelectMaximum, this.menuItem.MaxValue), QuanoRia.Resources.AppResources.Ok);
                         return;
                     }
                 }
                 else
                 {
                     // Example: with MinValue 1 and one key on, switching that key off gives 1 <=
                     // 1, so the switch is turned back on.
                     if (items.Where(x => x.Value == 1).Count() <= this.menuItem.MinValue)
                     {
                         switchView.IsToggled = true;

                         await this.DisplayAlert(QuanoRia.Resources.AppResources.Limit, string.Format(QuanoRia.Resources.AppResources.SelectMinimum, this.menuItem.MinValue), QuanoRia.Resources.AppResources.Ok);
                         return;
                     }
                 }

                 // Remove followed by Add replaces the stored value for this key, and it is
                 // reached only when the toggle stays within the limits.
                 items.Remove(item.Key);
                 items.Add(item.Key, switchView.IsToggled ? 1 : 0);
             };

            // One row of fixed height: the label fills the star column and the switch takes its
            // natural width in the auto column.
            Grid grid = new Grid
            {
                ColumnSpacing = 8,
                Padding = new Thickness(16,0,16,0),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(Constants.ListviewSingleRowHeight) },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width =GridLength.Star},
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(switchView, 1, 0);
            // A 1-pixel image spanning both columns of the row and pinned to its bottom draws the
            // divider under each row.
            grid.Children.Add( new CachedImage()
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                Source = Images.LightGreyPixel,
                Aspect = Aspect.Fill
            }, 0, 2, 0, 1);

            return grid;
        }
    }
}
