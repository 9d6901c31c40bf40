// Stand-in for Xamarin.Forms' Android platform: Forms.Init and FormsAppCompatActivity.
// LoadApplication start Forms on one UI thread with the services Forms asks its platform for,
// send Appearing and Disappearing as pages are pushed, popped and shown (modal pages too), keep
// alerts and action sheets open until the user answers them, lay the shown page out at a
// phone's size and store Application.Properties in the app data folder. No renderer: nothing is
// drawn; stubs/Phone shows the page as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            // The activity and bundle are ignored, while Forms on Android keeps the activity as
            // the context for its renderers.
            Platform.Android.PhonePlatform.Init();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public void LoadApplication(Application application)
        {
            PhonePlatform.Load(application);
        }
    }

    /// <summary>The UI thread: work posted to it runs one at a time, in order.</summary>
    public class UiThread : SynchronizationContext
    {
        readonly BlockingQueue queue = new BlockingQueue();
        readonly Thread thread;
        int busy;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public bool Idle => Volatile.Read(ref busy) == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref busy);
            queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state); else Invoke(() => d(state));
        }

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent) { action(); return; }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                var work = queue.Take();
                try { work(); }
                catch (Exception e) { Console.Error.WriteLine("Unhandled on the UI thread: " + e); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }

        class BlockingQueue
        {
            readonly Queue<Action> items = new Queue<Action>();

            public void Add(Action action)
            {
                lock (items) { items.Enqueue(action); Monitor.Pulse(items); }
            }

            public Action Take()
            {
                lock (items)
                {
                    while (items.Count == 0) Monitor.Wait(items);
                    return items.Dequeue();
                }
            }
        }
    }

    public static class PhonePlatform
    {
        public const double ScreenWidth = 360, ScreenHeight = 640;

        public static UiThread Ui { get; } = new UiThread();

        public static Application Application { get; private set; }

        /// <summary>Open alerts and action sheets, the oldest first.</summary>
        public static List<object> Dialogs { get; } = new List<object>();

        /// <summary>Addresses the app opened with Device.OpenUri.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        static readonly ModalNavigation modals = new ModalNavigation();
        static Page shown;
        static int httpRequests;
        static bool initialized;

        public static IReadOnlyList<Page> ModalStack => modals.ModalStack;

        /// <summary>The page the user sees: the top modal page, else the navigation's current one.</summary>
        public static Page TopPage
        {
            get
            {
                if (modals.ModalStack.Count > 0) return modals.ModalStack.Last();
                var main = Application?.MainPage;
                return main is NavigationPage navigation ? navigation.CurrentPage : main;
            }
        }

        /// <summary>No UI work queued or running and no request to a server under way.</summary>
        public static bool Idle => Ui.Idle && Volatile.Read(ref httpRequests) == 0;

        internal static void Init()
        {
            if (initialized) return;
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
            MessagingCenter.Subscribe<Page, AlertArguments>(Ui, Page.AlertSignalName, (page, args) => Show(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Ui, Page.ActionSheetSignalName, (page, args) => Show(args));
            DiagnosticListenerObserver.Start();
        }

        static void Show(object dialog)
        {
            lock (Dialogs) Dialogs.Add(dialog);
        }

        /// <summary>The user presses a button of the oldest open alert or action sheet.</summary>
        public static bool Answer(string button)
        {
            object dialog;
            lock (Dialogs) dialog = Dialogs.FirstOrDefault();
            if (dialog is AlertArguments alert)
            {
                if (button != alert.Accept && button != alert.Cancel) return false;
                lock (Dialogs) Dialogs.Remove(alert);
                alert.SetResult(button == alert.Accept);
                return true;
            }
            if (dialog is ActionSheetArguments sheet)
            {
                if (button != sheet.Cancel && button != sheet.Destruction && !sheet.Buttons.Contains(button)) return false;
                lock (Dialogs) Dialogs.Remove(sheet);
                sheet.SetResult(button);
                return true;
            }
            return false;
        }

        internal static void Load(Application application)
        {
            Application = application;
            application.NavigationProxy.Inner = modals;
            application.DescendantAdded += (s, e) => e.Element.Enable();
            Watch(application.MainPage);
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) { Watch(application.MainPage); ShowTop(); }
            };
            application.SendStart();
            ShowTop();
        }

        static void Watch(Page main)
        {
            main?.Enable();
            if (main is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) => ShowTop();
                navigation.Popped += (s, e) => ShowTop();
                navigation.PoppedToRoot += (s, e) => ShowTop();
            }
        }

        /// <summary>Shows the top page: the one that left disappears, the new one appears.</summary>
        internal static void ShowTop()
        {
            var top = TopPage;
            if (top == null) return;
            top.Enable();
            Layout();
            if (top == shown) return;
            var left = shown;
            shown = top;
            left?.SendDisappearing();
            top.SendAppearing();
        }

        /// <summary>Lays the shown pages out at the phone's screen size.</summary>
        public static void Layout()
        {
            var screen = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
            Application?.MainPage?.Layout(screen);
            TopPage?.Layout(screen);
            foreach (var modal in modals.ModalStack) modal.Layout(screen);
        }

        /// <summary>Lets Forms work for an element as a renderer would: measured, and its alerts shown.</summary>
        public static void Enable(this Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled) visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) child.Enable();
        }

        internal static void RequestStarted() => Interlocked.Increment(ref httpRequests);
        internal static void RequestEnded() => Interlocked.Decrement(ref httpRequests);

        class ModalNavigation : INavigation
        {
            readonly List<Page> stack = new List<Page>();

            public IReadOnlyList<Page> ModalStack => stack.ToList();
            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                // The animated flag is ignored and the task is already complete, so no transition
                // ever plays, unlike Forms on Android.
                page.Parent = Application;
                page.Enable();
                stack.Add(page);
                ShowTop();
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                if (stack.Count == 0) return Task.FromResult<Page>(null);
                var page = stack.Last();
                stack.Remove(page);
                ShowTop();
                page.Parent = null;
                return Task.FromResult(page);
            }

            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("Not a navigation stack");
            public Task<Page> PopAsync() => throw new InvalidOperationException("Not a navigation stack");
            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("Not a navigation stack");
            public Task PopToRootAsync() => throw new InvalidOperationException("Not a navigation stack");
            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("Not a navigation stack");
            public Task PushAsync(Page page) => throw new InvalidOperationException("Not a navigation stack");
            public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("Not a navigation stack");
            public void RemovePage(Page page) => throw new InvalidOperationException("Not a navigation stack");
        }
    }

    /// <summary>Counts the requests under way from any HttpClient, so the phone knows when the app waits on a server.</summary>
    class DiagnosticListenerObserver : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static void Start() => System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new DiagnosticListenerObserver());

        public void OnNext(System.Diagnostics.DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.Request") PhonePlatform.RequestStarted();
            else if (value.Key == "System.Net.Http.Response") PhonePlatform.RequestEnded();
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is fixed at 360 by 640 with scaling factor 2, giving 720 by 1280 pixels,
        /// while Android reports the device's own metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(PhonePlatform.ScreenWidth * 2, PhonePlatform.ScreenHeight * 2);
        public override Size ScaledScreenSize => new Size(PhonePlatform.ScreenWidth, PhonePlatform.ScreenHeight);
        public override double ScalingFactor => 2;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This is empty, while Android fills it with the built-in Device.Styles such as
        /// TitleStyle, so lookups of those keys find nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in the app data folder as Android keeps them in the app's files.</summary>
    class PropertiesStore : IDeserializer
    {
        static string FilePath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "PropertyStore.forms");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                // Unlike Forms, which keeps each value's type, numbers come back as double after a
                // restart: an int 3 reads back as 3.0, and casting it to int throws.
                foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
                    properties[pair.Key] = pair.Value.ValueKind switch
                    {
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.Number => pair.Value.GetDouble(),
                        _ => (object)pair.Value.GetString()
                    };
            }
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(properties.ToDictionary(p => p.Key, p => p.Value)));
            return Task.CompletedTask;
        }
    }

    class PhoneTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            // Ticks every 16 ms from a timer rather than from Android's display frame callbacks.
            timer = new Timer(_ => PhonePlatform.Ui.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !PhonePlatform.Ui.IsCurrent;

        /// <summary>
        /// Always Light, whatever theme the system would report on Android.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => PhonePlatform.Ui.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default, while Android resolves named system colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new System.Net.Http.HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri));
        }

        /// <summary>
        /// Throws, while Android gives the app its isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage on this device");

        public void OpenUriAction(Uri uri)
        {
            // The address is only recorded, while Android starts an activity to open it.
            lock (PhonePlatform.OpenedUris) PhonePlatform.OpenedUris.Add(uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => PhonePlatform.Ui.Post(() =>
            {
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>What a native control of this kind would ask for, roughly as Android measures it.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Sizes are estimated from text length and font size rather than measured as on
            // Android: a 20-character Label at font size 14 in a width of 360 asks for 154 by
            // 19.6.
            double width = double.IsInfinity(widthConstraint) ? PhonePlatform.ScreenWidth : widthConstraint;
            switch (view)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text ?? "";
                    var textWidth = text.Length * label.FontSize * 0.55;
                    var lines = Math.Max(1, Math.Ceiling(textWidth / Math.Max(1, width)));
                    return new SizeRequest(new Size(Math.Min(textWidth, width), lines * label.FontSize * 1.4));
                case Button button:
                    return new SizeRequest(new Size(Math.Min((button.Text ?? "").Length * 9 + 32, width), 48));
                case Image image:
                    var file = (image.Source as FileImageSource)?.File;
                    if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    {
                        using (var codec = SkiaSharp.SKCodec.Create(file))
                            if (codec != null) return new SizeRequest(new Size(codec.Info.Width, codec.Info.Height));
                    }
                    return new SizeRequest(new Size(0, 0));
                case InputView _:
                case Picker _:
                    return new SizeRequest(new Size(width, 45));
                default:
                    return new SizeRequest(new Size(40, 40));
            }
        }
    }
}
