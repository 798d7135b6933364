// Stand-in for the phone's Xamarin.Forms platform: the main thread, timers, device facts and system resources.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    // The UI thread: one queue of work, run in order, with its own SynchronizationContext.
    class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly Action<Exception> _onError;
        readonly Action _afterEach;
        int _pending;

        public MainLoop(Action<Exception> onError, Action afterEach)
        {
            _onError = onError;
            _afterEach = afterEach;
            Thread = new Thread(Loop) { IsBackground = true, Name = "phone main thread" };
            Thread.Start();
        }

        public Thread Thread { get; }

        public bool Idle => Volatile.Read(ref _pending) == 0;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Busy.Touch();
                try { action(); } catch (Exception e) { _onError(e); }
                try { _afterEach(); } catch (Exception e) { _onError(e); }
                Interlocked.Decrement(ref _pending);
                Busy.Touch();
            }
        }

        public void Post(Action action)
        {
            Interlocked.Increment(ref _pending);
            try
            {
                _queue.Add(action);
            }
            catch (InvalidOperationException)
            {
                // The phone was switched off: its work is dropped.
                Interlocked.Decrement(ref _pending);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        // An async void handler started here is work of this thread until it ends, awaits included.
        public override void OperationStarted() => Interlocked.Increment(ref _pending);

        public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == Thread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Stop() => _queue.CompleteAdding();
    }

    // When the main thread or the network last did something; HTTP requests in flight are counted.
    static class Busy
    {
        static long _last = Environment.TickCount64;
        static int _http;

        static Busy()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                            Interlocked.Increment(ref _http);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                            Interlocked.Decrement(ref _http);
                        Touch();
                    }), (name, a, b) => true);
            }));
        }

        public static void Touch() => Volatile.Write(ref _last, Environment.TickCount64);

        public static bool QuietFor(TimeSpan quiet) => Volatile.Read(ref _http) <= 0 && Environment.TickCount64 - Volatile.Read(ref _last) >= quiet.TotalMilliseconds;

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _next;
            public Observer(Action<T> next) => _next = next;
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(T value) => _next(value);
        }
    }

    class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly Phone _phone;
        readonly MainLoop _loop;
        readonly Assembly[] _assemblies;

        public PlatformServices(Phone phone, MainLoop loop, Assembly[] assemblies)
        {
            _phone = phone;
            _loop = loop;
            _assemblies = assemblies;
        }

        public bool IsInvokeRequired => Thread.CurrentThread != _loop.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whereas Android reports the theme the system is set to.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Union(_assemblies).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small:
                case NamedSize.Caption: return 12;
                case NamedSize.Medium:
                case NamedSize.Subtitle: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Title:
                case NamedSize.Header: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, while Xamarin.Forms on Android resolves
        /// Android's named system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws in this stub, whereas on Android this gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Only prints the URI, whereas Android starts an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => _phone.Print("open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Delay(interval).ContinueWith(_ => _loop.Post(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }));
        }

        public void QuitApplication()
        {
            _phone.Print("app quit");
            _phone.HasQuit = true;
        }

        /// <summary>
        /// Every view measures as 0 by 0 here, while Android measures the native control within the
        /// given constraints.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    // Animation frames every 16 ms on the main thread while animations run.
    class PhoneTicker : Ticker
    {
        int _run;

        protected override void EnableTimer()
        {
            var run = ++_run;
            Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (run != _run)
                    return false;
                SendSignals();
                return true;
            });
        }

        protected override void DisableTimer() => _run++;
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// These screen facts are fixed here, whereas on Android they come from the device's
        /// display.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary in this stub, whereas the Android provider fills it with the
        /// platform's text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
