// Stand-in for the Acr.UserDialogs library: the dialog calls the app makes; the phone stand-in answers them.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Declares far fewer dialogs than the library's interface.
    /// </summary>
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
        void Toast(string message, TimeSpan? dismissTimer = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "");
        Task<PromptResult> PromptAsync(PromptConfig config);
    }

    public static class UserDialogs
    {
        /// <summary>
        /// Null until set here; the library's getter throws if never initialized.
        /// </summary>
        public static IUserDialogs Instance { get; set; }
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        public string Placeholder { get; set; }
        public string Text { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
        public string Value => Text;
    }
}
