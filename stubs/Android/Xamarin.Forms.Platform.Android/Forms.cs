// Stand-in for Xamarin.Forms' Android platform, headless: Forms.Init installs what the Forms core
// needs from a platform (Device.PlatformServices with the main thread of Headless.MainLoop,
// timers, a ticker with animations off so they finish at once, named font sizes, opening an
// address; the app's private storage; the system resources; the device info of the phone) and takes the alert, action sheet
// and prompt requests (Headless.Display). No renderer and no native view is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Headless;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // Every device counts as a phone here, whereas Xamarin.Forms on Android picks Tablet
            // or TV from the screen width and the UI mode.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new Platform.Android.HeadlessPlatformServices();
            Device.Info = new Platform.Android.HeadlessDeviceInfo(activity);
            if (!IsInitialized)
                DependencyService.Register<ISystemResourcesProvider, Platform.Android.HeadlessSystemResourcesProvider>();
            Display.Subscribe();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly List<Timer> timers = new List<Timer>();

        public bool IsInvokeRequired => MainLoop.Current.IsInvokeRequired;

        /// <summary>
        /// Always Light, whatever the system's dark mode setting, unlike Android, where the
        /// requested theme follows the system.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Current.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder();
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Every view measures 100 by 40 here, whatever its content and constraints, whereas
        /// Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 40));

        /// <summary>Nothing is downloaded on the headless phone.</summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => Task.FromException<Stream>(new NotSupportedException("the headless phone downloads nothing: " + uri));

        /// <summary>The app's private storage (UriImageSource keeps its image cache there).</summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessIsolatedStorage();

        /// <summary>The system opens the address (in its browser): recorded on the display.</summary>
        public void OpenUriAction(Uri uri) => Display.Open(uri);

        public void QuitApplication()
        {
            foreach (var activity in ActivityManager.Activities)
                activity.Finish();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var loop = MainLoop.Current;
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() => loop.Run(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    Stop(timer);
            })), null, Timeout.Infinite, Timeout.Infinite);
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        static void Stop(Timer timer)
        {
            lock (timers)
                timers.Remove(timer);
            timer.Dispose();
        }

        /// <summary>Stops every timer of the previous app.</summary>
        internal static void StopTimers()
        {
            lock (timers)
            {
                foreach (var timer in timers)
                    timer.Dispose();
                timers.Clear();
            }
        }
    }

    /// <summary>The app's private files: a folder under the system's temporary folder.</summary>
    sealed class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "headless-phone", "store");

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Animations are off, as with the phone's animator duration scale at 0: each finishes at once.</summary>
    sealed class HeadlessTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer() { }

        protected override void DisableTimer() { }
    }

    sealed class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty, so the Device.Styles keys (TitleStyle, BodyStyle and the rest)
        /// resolve to nothing. Android fills them from the system's text appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics metrics;

        public HeadlessDeviceInfo(Context context)
        {
            metrics = context.Resources.DisplayMetrics;
            // Set once and never changed. Rotation is not modelled, while Android updates the
            // orientation on each configuration change.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(metrics.WidthPixels, metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);

        public override double ScalingFactor => metrics.Density;
    }
}
