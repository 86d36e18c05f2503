// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init and the platform services Forms asks for (main loop, timers, store, sizes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.Serialization;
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
        /// <summary>The activity given to Init: renderers take it as their Context.</summary>
        public static Context Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Screen.EnsureLoop();
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenDeviceInfo();
            // The idiom is always Phone here, whereas Xamarin.Forms on Android picks Phone or
            // Tablet from the screen's size.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    /// <summary>Registers a renderer for a Forms element type, as on Android: [assembly: ExportRenderer(typeof(View), typeof(Renderer))].</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class PlatformServices : IPlatformServices
    {
        static bool loaded;

        public bool IsInvokeRequired => Screen.MainLoop.IsInvokeRequired;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This is always Light, unlike Xamarin.Forms on Android, which reads the device's night
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Screen.MainLoop.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Screen.MainLoop.AddTimer(interval, callback);

        public Ticker CreateTicker() => new ScreenTicker();

        /// <summary>The app's assemblies: every assembly beside the app (the head, the library, the stand-ins) is loaded first.</summary>
        public Assembly[] GetAssemblies()
        {
            if (!loaded)
            {
                loaded = true;
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    if (name.StartsWith("System.") || name.StartsWith("Microsoft.") || name.StartsWith("xunit") || name.StartsWith("testhost") || name.StartsWith("NuGet."))
                        continue;
                    try { AssemblyLoadContext.Default.LoadFromAssemblyName(AssemblyName.GetAssemblyName(file)); }
                    catch (Exception) { }
                }
            }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        // Android's sizes in sp.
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

        /// <summary>
        /// Every name gives Color.Default here, whereas Xamarin.Forms on Android maps its named
        /// platform colors to Android colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                // The body is returned whatever the status code, unlike Xamarin.Forms, which gives
                // null for a response that did not succeed.
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStore();

        /// <summary>
        /// This only prints the URI, where Android would start an activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("open uri: " + uri);

        public void QuitApplication() => Console.WriteLine("app: quit");

        // Nothing is drawn: every view measures as one line of text.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(20, heightConstraint)));
        }
    }

    class ScreenDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// The screen is a fixed 1080×1920 pixels at scale 3, which is 360×640 units, not the
        /// device's display metrics.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>Animation frames every 16 ms on the main loop, in real time.</summary>
    class ScreenTicker : Ticker
    {
        int run;

        protected override void EnableTimer()
        {
            int myRun = ++run;
            Screen.MainLoop.AddTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (myRun != run) return false;
                SendSignals();
                return myRun == run;
            });
        }

        protected override void DisableTimer() => run++;
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// This gives an empty dictionary, unlike Xamarin.Forms on Android, which fills in the
        /// Device.Styles entries such as TitleStyle.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The app's isolated store: the folder "isolated" in the data folder.</summary>
    class IsolatedStore : IIsolatedStorageFile
    {
        static string Full(string path)
        {
            var root = Path.Combine(global::Android.App.Application.DataDir, "isolated");
            Directory.CreateDirectory(root);
            return Path.Combine(root, path);
        }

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

    /// <summary>Keeps Application.Properties in the isolated store's file PropertyStore.forms.</summary>
    class Deserializer : IDeserializer
    {
        const string File = "PropertyStore.forms";

        static DataContractSerializer Serializer() => new DataContractSerializer(typeof(Dictionary<string, object>));

        public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var store = new IsolatedStore();
            if (!await store.GetFileExistsAsync(File))
                return null;
            using (var stream = await store.OpenFileAsync(File, FileMode.Open, FileAccess.Read))
            {
                if (stream.Length == 0)
                    return null;
                try { return (IDictionary<string, object>)Serializer().ReadObject(stream); }
                catch (Exception e) when (e is SerializationException || e is System.Xml.XmlException) { return null; }
            }
        }

        public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var store = new IsolatedStore();
            using (var stream = await store.OpenFileAsync(File, FileMode.Create, FileAccess.Write))
                Serializer().WriteObject(stream, new Dictionary<string, object>(properties));
        }
    }
}
