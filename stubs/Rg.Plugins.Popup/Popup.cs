// Stand-in for the Rg.Plugins.Popup library: popup pages and their navigation; the phone stand-in shows them.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        protected virtual bool OnBackgroundClicked() => true;

        protected virtual void OnAppearingAnimationEnd() { }

        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

        // What the platform calls once the appearing animation has run.
        public void SendAppearingAnimationEnd() => OnAppearingAnimationEnd();
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        /// <summary>
        /// Null until something sets it, so the extension methods below throw
        /// NullReferenceException; the library itself supplies a default instance.
        /// </summary>
        public static IPopupNavigation Instance { get; set; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
    }
}
