using QuanoRia.Resources;
using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// Toolbar item that opens the search page modally; Search closes itself with PopModalAsync.
    /// </summary>
    public class SearchButton : ToolbarItem
    {
        public SearchButton(INavigation navigation)
        {
            Text = AppResources.Search;
            Clicked += async (sender, e) =>
            {
                await navigation.PushModalAsync(new NavigationPage(new Search())
                {
                    BarTextColor = Color.White,
                    BarBackgroundColor = Colors.BaseOrange
                });
            };
        }
    }
}
