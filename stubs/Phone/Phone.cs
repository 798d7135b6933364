// Stand-in for the phone running the app on the Xamarin.Forms Android platform: start, main thread, shown pages, dialogs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public partial class Phone : IDisposable
    {
        readonly ConcurrentQueue<string> _answers = new ConcurrentQueue<string>();
        readonly List<string> _lines = new List<string>();
        readonly List<Exception> _errors = new List<Exception>();
        readonly List<PopupPage> _popups = new List<PopupPage>();
        readonly Dictionary<string, PermissionStatus> _permissions = new Dictionary<string, PermissionStatus>();
        readonly ConditionalWeakTable<Element, object> _seen = new ConditionalWeakTable<Element, object>();
        List<Page> _shown = new List<Page>();
        bool _syncing;
        string _loading;
        MainLoop _loop;

        Phone()
        {
        }

        // The phone started last.
        public static Phone Current { get; private set; }

        public Application App { get; private set; }

        // Where each dialog, pick, permission and playback is printed as one line.
        public TextWriter Out { get; set; } = Console.Out;

        // Every line printed so far.
        public string[] Lines
        {
            get { lock (_lines) return _lines.ToArray(); }
        }

        // Set once the app has asked the platform to end it.
        public bool HasQuit { get; internal set; }

        // Exceptions the app left unhandled on the main thread (a real phone would crash).
        public Exception[] Errors
        {
            get { lock (_errors) return _errors.ToArray(); }
        }

        public static Phone Start(Func<Application> createApp, params Assembly[] platformAssemblies)
        {
            Current?.Dispose();
            var phone = Current = new Phone();
            phone._loop = new MainLoop(phone.Crash, phone.Sync);
            Device.PlatformServices = new PlatformServices(phone, phone._loop, platformAssemblies);
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            UserDialogs.Instance = new Dialogs(phone);
            PopupNavigation.Instance = new Popups(phone);
            MediaPicker.Handler = phone.Pick;
            Permissions.Handler = phone.Permission;
            MessagingCenter.Subscribe<Page, AlertArguments>(phone, Page.AlertSignalName, (page, args) => phone.Alert(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(phone, Page.ActionSheetSignalName, (page, args) => phone.Sheet(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(phone, Page.PromptSignalName, (page, args) => phone.Prompt(args));
            phone.Run(() =>
            {
                var app = createApp();
                Application.Current = app;
                phone.App = app;
                app.SendStart();
            });
            phone.Settle();
            return phone;
        }

        // Queues the user's next answer to a dialog, pick or permission request; null dismisses.
        public void Answer(string answer) => _answers.Enqueue(answer);

        public void Run(Action action) => _loop.Invoke(() => { action(); return 0; });

        public T Run<T>(Func<T> func) => _loop.Invoke(func);

        public void Settle() => Settle(TimeSpan.FromMilliseconds(300));

        // Waits until the main thread and the network have been quiet for that long and no loading
        // dialog or refreshing list shows (at most 30 s).
        public void Settle(TimeSpan quiet)
        {
            if (Thread.CurrentThread == _loop.Thread)
                return;
            var end = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < end && !(_loop.Idle && _loading == null && Busy.QuietFor(quiet) && !Run(Refreshing)))
                Thread.Sleep(10);
        }

        // Waits until the screen or a printed line shows the text.
        public bool WaitFor(string text, double seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                if (Screen().Contains(text) || Lines.Any(l => l.Contains(text)))
                    return true;
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            _loop.Stop();
            if (Current == this)
                Current = null;
        }

        internal void Print(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
                Out?.WriteLine(line);
            }
        }

        void Crash(Exception e)
        {
            lock (_errors)
                _errors.Add(e);
            Print("error: " + e.GetType().Name + ": " + e.Message);
        }

        bool NextAnswer(out string answer) => _answers.TryDequeue(out answer) && answer != null;

        void Later(Action action) => _loop.Post(action);

        // What the renderers do after each piece of main-thread work: pages that came into view are
        // enabled and appear, pages that left disappear, views new on a shown page are rendered.
        void Sync()
        {
            if (_syncing || App == null)
                return;
            _syncing = true;
            try
            {
                for (var i = 0; i < 10; i++)
                {
                    var now = ShownPages();
                    var gone = _shown.Where(p => !now.Contains(p)).Reverse().ToList();
                    var come = now.Where(p => !_shown.Contains(p)).ToList();
                    if (gone.Count == 0 && come.Count == 0)
                        break;
                    _shown = now;
                    foreach (var page in gone)
                        page.SendDisappearing();
                    foreach (var page in come)
                        page.IsPlatformEnabled = true;
                    foreach (var page in come)
                    {
                        page.SendAppearing();
                        PageShown(page);
                    }
                }
                foreach (var page in _shown.OfType<ContentPage>().ToList())
                    foreach (var element in ((IElementController)page).Descendants().ToList())
                        if (!_seen.TryGetValue(element, out _))
                        {
                            _seen.Add(element, null);
                            ViewShown(element);
                        }
            }
            finally
            {
                _syncing = false;
            }
        }

        partial void PageShown(Page page);

        partial void ViewShown(Element element);

        // The root of what the user sees (a modal over the main page), without popups.
        Page RootPage()
        {
            var modals = App.NavigationProxy.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : App.MainPage;
        }

        List<Page> ShownPages()
        {
            var pages = new List<Page>();
            Expand(RootPage(), pages);
            foreach (var popup in _popups)
                Expand(popup, pages);
            return pages;
        }

        static void Expand(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            if (page is FlyoutPage flyout)
            {
                Expand(flyout.Flyout, pages);
                Expand(flyout.Detail, pages);
            }
            else if (page is IPageContainer<Page> container)
                Expand(container.CurrentPage, pages);
        }

        void Alert(AlertArguments args)
        {
            if (args.Accept == null)
            {
                Print($"alert: {args.Title} | {args.Message} [{args.Cancel}]");
                Later(() => args.SetResult(false));
                return;
            }
            var accepted = NextAnswer(out var answer) && string.Equals(answer, args.Accept, StringComparison.OrdinalIgnoreCase);
            Print($"alert: {args.Title} | {args.Message} [{args.Accept}/{args.Cancel}] -> {(accepted ? args.Accept : args.Cancel)}");
            Later(() => args.SetResult(accepted));
        }

        void Sheet(ActionSheetArguments args)
        {
            var choices = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).Where(c => c != null).ToList();
            var choice = NextAnswer(out var answer) ? choices.FirstOrDefault(c => string.Equals(c, answer, StringComparison.OrdinalIgnoreCase)) : null;
            Print($"sheet: {args.Title} [{string.Join("/", choices)}] -> {choice ?? "dismissed"}");
            Later(() => args.SetResult(choice));
        }

        void Prompt(PromptArguments args)
        {
            var text = NextAnswer(out var answer) ? answer : null;
            Print($"prompt: {args.Title} | {args.Message} -> {text ?? "cancel"}");
            Later(() => args.SetResult(text));
        }

        Task<FileResult> Pick(string action)
        {
            var path = NextAnswer(out var answer) && answer != "" ? answer : null;
            Print($"pick {action} -> {path ?? "cancel"}");
            return Task.FromResult(path == null ? null : new FileResult(path));
        }

        // A permission keeps the status last answered for it (granted until then).
        PermissionStatus Permission(string permission)
        {
            if (_answers.TryPeek(out var answer) && answer != null && Enum.GetNames(typeof(PermissionStatus)).Any(n => n.Equals(answer, StringComparison.OrdinalIgnoreCase)))
            {
                _answers.TryDequeue(out _);
                _permissions[permission] = (PermissionStatus)Enum.Parse(typeof(PermissionStatus), answer, true);
            }
            var status = _permissions.TryGetValue(permission, out var known) ? known : PermissionStatus.Granted;
            Print($"permission {permission} -> {status}");
            return status;
        }

        // Acr.UserDialogs as the phone shows them.
        class Dialogs : IUserDialogs
        {
            readonly Phone _phone;

            public Dialogs(Phone phone) => _phone = phone;

            public void ShowLoading(string title = null)
            {
                _phone._loading = title ?? "";
                _phone.Print("loading: " + title);
            }

            public void HideLoading()
            {
                _phone._loading = null;
                _phone.Print("loading off");
            }

            /// <summary>
            /// Nothing is shown and dismissTimer is ignored, whereas Acr.UserDialogs shows the
            /// toast on screen for that time.
            /// </summary>
            public void Toast(string message, TimeSpan? dismissTimer = null) => _phone.Print("toast: " + message);

            public Task AlertAsync(string message, string title = null, string okText = null)
            {
                _phone.Print($"alert: {title} | {message} [{okText}]");
                // The returned task is already complete, so an awaiting caller goes on at once,
                // whereas Acr.UserDialogs completes it only when the user dismisses the alert.
                return Task.CompletedTask;
            }

            public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "")
            {
                var ok = _phone.NextAnswer(out var answer);
                _phone.Print($"prompt: {title} | {message} -> {(ok ? answer : "cancel")}");
                return Task.FromResult(new PromptResult(ok, ok ? answer : ""));
            }

            public Task<PromptResult> PromptAsync(PromptConfig config) => PromptAsync(config.Message, config.Title, config.OkText, config.CancelText, config.Placeholder);
        }

        // Rg.Plugins.Popup's platform part: popups are shown over the page and appear; their animation ends at once.
        class Popups : IPopupNavigation
        {
            readonly Phone _phone;

            public Popups(Phone phone) => _phone = phone;

            /// <summary>
            /// The animate argument is ignored here, unlike Rg.Plugins.Popup, which plays the
            /// popup's appearing animation when it is true.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
            {
                page.Parent = _phone.App.MainPage;
                _phone._popups.Add(page);
                _phone.Later(page.SendAppearingAnimationEnd);
            });

            public Task PopAsync(bool animate = true) => Device.InvokeOnMainThreadAsync(() => _phone.PopPopup());
        }

        void PopPopup()
        {
            if (_popups.Count == 0)
                return;
            var page = _popups[_popups.Count - 1];
            _popups.Remove(page);
            Sync();
            page.Parent = null;
        }
    }
}
