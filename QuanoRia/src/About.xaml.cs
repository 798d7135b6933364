/*
 * Modal about page that sets its title, body text and version label from resources; its Close
 * toolbar item pops the modal page.
 */
using QuanoRia.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuanoRia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class About : ContentPage
    {
        public About()
        {
            InitializeComponent();

            Title = AppResources.About;

            ToolbarItems.Add(new ToolbarItem(AppResources.Close, Images.NavbarClose, () =>
            {
                Navigation.PopModalAsync();
            }));

            lbText.Text = AppResources.AboutText;
            // The label shows the resource prefix, a space, then the installed app's version
            // string.
            lbAppVersion.Text = AppResources.AppVersion + " " + Xamarin.Essentials.AppInfo.VersionString;
        }

    }
}
