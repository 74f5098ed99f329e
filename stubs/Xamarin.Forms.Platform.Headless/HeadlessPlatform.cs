// Stand-in for the phone platform under Xamarin.Forms (what Forms.Init does on Android/iOS), with no renderer:
// Device.PlatformServices, Device.Info, ISystemResourcesProvider, the Application.Properties store in a file,
// and a main-thread queue that the host runs, with the main thread's synchronization context.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Headless
{
    public static class HeadlessPlatform
    {
        static BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static MainThreadContext context = new MainThreadContext(queue);
        static int mainThreadId = -1;

        /// <summary>Folder that holds the app's data (Application.Properties, secure storage, files).</summary>
        public static string DataDirectory { get; private set; }

        /// <summary>Installs the platform. The calling thread becomes the main thread until <see cref="Run"/> runs elsewhere.
        /// The main thread's queue is a new one, as in a new process: what an app before it still posts is not run.</summary>
        public static void Init(string dataDirectory = null, string runtimePlatform = Device.Android)
        {
            queue = new BlockingCollection<Action>();
            context = new MainThreadContext(queue);
            DataDirectory = dataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuabeTro");
            Directory.CreateDirectory(DataDirectory);
            mainThreadId = Environment.CurrentManagedThreadId;
            // Loaded before DependencyService first looks for [Dependency] types (the XAML resource loader that style
            // sheets are read with), as Forms.Init makes sure on a phone.
            _ = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;
            Device.PlatformServices = new PlatformServices(runtimePlatform);
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, PropertiesStore>();
        }

        internal static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        internal static void Post(Action action) => queue.Add(action);

        /// <summary>Runs what is queued for the main thread now, on the calling thread; returns how many ran.</summary>
        public static int RunPending()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            var caller = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            int n = 0;
            try
            {
                while (queue.TryTake(out var action)) { action(); n++; }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(caller);
            }
            return n;
        }

        /// <summary>Runs the main-thread queue on the calling thread until the token is cancelled.</summary>
        public static void Run(CancellationToken token)
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                foreach (var action in queue.GetConsumingEnumerable(token))
                    action();
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>The main thread's context, as on a phone: an await in main-thread code goes on on the main thread.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly BlockingCollection<Action> actions;

            internal MainThreadContext(BlockingCollection<Action> actions) => this.actions = actions;

            public override void Post(SendOrPostCallback callback, object state) => actions.Add(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        sealed class PlatformServices : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public PlatformServices(string runtimePlatform) => RuntimePlatform = runtimePlatform;

            public bool IsInvokeRequired => !IsMainThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform { get; }

            public void BeginInvokeOnMainThread(Action action) => Post(action);
            public Ticker CreateTicker() => new HeadlessTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) =>
                string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public Color GetNamedColor(string name) => Color.Default;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 16, NamedSize.Large => 20,
                NamedSize.Body => 14, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16,
                NamedSize.Title => 24, _ => 14,
            };

            /// <summary>
            /// Constraints are ignored and only WidthRequest and HeightRequest count, 0 when unset;
            /// on a phone a renderer measures the native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(new Size(view.WidthRequest > 0 ? view.WidthRequest : 0, view.HeightRequest > 0 ? view.HeightRequest : 0));

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
                await http.GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new StorageFolder(DataDirectory);
            /// <summary>
            /// Does nothing here; on a phone Device.OpenUri hands the URI to the system.
            /// </summary>
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                var actions = queue;
                timer = new Timer(_ => actions.Add(() =>
                {
                    if (!callback()) timer.Dispose();
                }), null, interval, interval);
            }
        }

        sealed class HeadlessTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => Post(() => SendSignals()), null, 0, 16);
            protected override void DisableTimer() { timer?.Dispose(); timer = null; }
        }

        sealed class HeadlessDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Fixed screen: 360 x 640 at scale 3 is 1080 x 1920 pixels, where a phone reports its
            /// own.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        sealed class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Gives an empty dictionary, so Device.Styles keys are missing here; a phone platform
            /// fills them with its text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Application.Properties kept in a JSON file, each value with its type.</summary>
        sealed class PropertiesStore : IDeserializer
        {
            static string FilePath => Path.Combine(DataDirectory, "PropertyStore.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                IDictionary<string, object> result = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    var stored = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
                    foreach (var entry in stored)
                        result[entry.Key] = JsonConvert.DeserializeObject(entry.Value[1], Type.GetType(entry.Value[0]));
                }
                return Task.FromResult(result);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                var stored = properties.Where(p => p.Value != null).ToDictionary(p => p.Key,
                    p => new[] { p.Value.GetType().AssemblyQualifiedName, JsonConvert.SerializeObject(p.Value) });
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(stored));
                return Task.CompletedTask;
            }
        }

        sealed class StorageFolder : IIsolatedStorageFile
        {
            readonly string root;
            public StorageFolder(string root) => this.root = root;
            string Full(string path) => Path.Combine(root, path);

            public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }
}
