// Stand-in for Xamarin.Forms' Android start-up (Forms.Init lives only in the MonoAndroid build of the
// package): Forms.Init sets up a headless Forms platform. Everything Forms runs on the main thread
// runs on the host's one UI thread (the main looper); timers are real; renderers, effects and
// [assembly: Dependency] types of the loaded assemblies are registered; page alerts, action sheets and
// prompts go to the host device, which answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object gate = new object();
        private static readonly object subscriber = new object();

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The bundle is never read, and a second call returns at once without registering anything
        /// again.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            lock (gate)
            {
                if (IsInitialized)
                    return;
                LoadReferences(activity?.GetType().Assembly, new HashSet<string>());
                Device.PlatformServices = new HeadlessPlatformServices();
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                Registrar.Registered.Register(typeof(DatePicker), typeof(DatePickerRenderer));
                Registrar.Registered.Register(typeof(TimePicker), typeof(TimePickerRenderer));
                Registrar.Registered.Register(typeof(WebView), typeof(WebViewRenderer));
                Registrar.Registered.Register(typeof(TabbedPage), typeof(Platform.Android.AppCompat.TabbedPageRenderer));
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) => HostDevice.AddPageDialog(new PageDialog(page, args)));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) => HostDevice.AddPageDialog(new PageDialog(page, args)));
                MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, args) => HostDevice.AddPageDialog(new PageDialog(page, args)));
                IsInitialized = true;
            }
        }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        /// <summary>Loads the app's own assemblies up front, so that their renderer, effect and dependency
        /// attributes are found (.NET loads an assembly only when first used).</summary>
        private static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            if (assembly == null)
                return;
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (IsFramework(name.Name) || !seen.Add(name.Name))
                    continue;
                try
                {
                    LoadReferences(Assembly.Load(name), seen);
                }
                catch (Exception e) when (e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException)
                {
                }
            }
        }

        private static bool IsFramework(string name) =>
            name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal);

        private sealed class HeadlessPlatformServices : IPlatformServices
        {
            private static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

            /// <summary>
            /// Always Light, where the Android platform reports dark when the system's night mode
            /// is on.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            /// <summary>
            /// Every name gives Color.Default, whereas the Android platform maps Android's named
            /// system colours.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>Android's sizes, in dp.</summary>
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

            /// <summary>A native view would measure its content; here every leaf view asks for 100 x 40 dp at most.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(HostDevice.StorageRoot, "isolated"));

            /// <summary>The URI is viewed as Android would: by the app if it handles it, else by another app.</summary>
            public void OpenUriAction(Uri uri) =>
                HostDevice.StartActivity(null, new Intent(Intent.ActionView).SetData(global::Android.Net.Uri.Parse(uri.ToString())), -1);

            public void QuitApplication() => HostDevice.Quit();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Delay(interval).ContinueWith(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                }));
            }
        }

        /// <summary>Drives animations: ticks every 16 ms on the UI thread while any runs.</summary>
        private sealed class HeadlessTicker : Ticker
        {
            private Timer timer;

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }

            protected override void EnableTimer() =>
                timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 16, 16);
        }

        private sealed class HeadlessDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// The orientation is set once to portrait and never changes, whereas Android updates
            /// it on configuration changes.
            /// </summary>
            public HeadlessDeviceInfo()
            {
                CurrentOrientation = DeviceOrientation.Portrait;
            }

            public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);

            public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);

            public override double ScalingFactor => Metrics.Density;

            private static global::Android.Util.DisplayMetrics Metrics => global::Android.Content.Res.Resources.Instance.DisplayMetrics;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// Returns an empty dictionary, so the Device.Styles keys, such as the title and body
            /// styles, are not filled in as they are on Android.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private sealed class IsolatedStorage : IIsolatedStorageFile
        {
            private readonly string root;

            public IsolatedStorage(string root)
            {
                this.root = root;
                Directory.CreateDirectory(root);
            }

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(root, path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(root, path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
        }
    }
}
