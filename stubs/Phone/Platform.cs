// The phone stand-in (platform, screen, touch), not a real platform: the headless Xamarin.Forms
// services a platform project installs (Forms.Init's part): Device.PlatformServices, Device.Info,
// the system resources Application wants, Application.Properties kept in a JSON file, and an
// animation ticker on the UI loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MiviFen.Phone
{
    // Device.PlatformServices: everything goes to the phone host that runs now.
    sealed class PhonePlatformServices : IPlatformServices
    {
        static PhoneHost Host => PhoneHost.Current;

        public bool IsInvokeRequired => Host == null || !Host.Loop.IsOnLoop;

        /// <summary>
        /// The theme is always Light here, whatever the machine's setting, whereas on Android
        /// Xamarin.Forms reports the system's light or dark mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            var host = Host ?? throw new InvalidOperationException("The phone is not running.");
            host.Loop.Post(_ => action(), null);
        }

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var sha = SHA256.Create())
                return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""))).ToLowerInvariant();
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""))).ToLowerInvariant();
        }

        // Android's named font sizes in scaled pixels.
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
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default in this stub, whereas the Android platform resolves named
        /// system colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var bytes = await client.GetByteArrayAsync(uri, cancellationToken).ConfigureAwait(false);
                return new MemoryStream(bytes);
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(PhoneHost.StorageFolder);

        /// <summary>
        /// Nothing is opened: the stub only posts a notice to the running host, and does nothing
        /// when no host runs, where Android starts an activity to show the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Host?.Notice("opened: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var host = Host ?? throw new InvalidOperationException("The phone is not running.");
            var loop = host.Loop;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                loop.Post(__ =>
                {
                    bool again;
                    try { again = callback(); }
                    catch { timer.Dispose(); throw; }
                    if (again)
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }, null);
            }, null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Host?.Notice("the app quit itself");

        // There are no native views to measure: every view asks for a plain 100x40.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 40));
    }

    // Device.Info: a 1080x2340 phone at 2.75 pixels per point.
    sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2340 / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    // The platform's theme resources (none here).
    sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// No system styles come back from this stub, whereas Android's provider fills the
        /// dictionary with the Device.Styles keys such as TitleStyle and BodyStyle, so a
        /// DynamicResource to one of them finds nothing here.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties, kept in the JSON file the phone host was started with.
    sealed class PropertiesFile : IDeserializer
    {
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.FromResult(Load(PhoneHost.Current?.PropertiesPath));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Save(PhoneHost.Current?.PropertiesPath, properties);
            return Task.CompletedTask;
        }

        public static IDictionary<string, object> Load(string path)
        {
            var result = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return result;
            var text = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(text))
                return result;
            using (var doc = JsonDocument.Parse(text))
            {
                foreach (var p in doc.RootElement.EnumerateObject())
                    result[p.Name] = FromJson(p.Value);
            }
            return result;
        }

        public static void Save(string path, IDictionary<string, object> properties)
        {
            if (string.IsNullOrEmpty(path))
                return;
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var copy = properties.ToDictionary(p => p.Key, p => p.Value);
            File.WriteAllText(path, JsonSerializer.Serialize(copy, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                case JsonValueKind.Number:
                    if (e.TryGetInt32(out var i)) return i;
                    if (e.TryGetInt64(out var l)) return l;
                    return e.GetDouble();
                default: return e.GetRawText();
            }
        }
    }

    // Animation frames: one every 16 ms on the UI loop while an animation runs. Frames do not
    // count as the app being busy.
    sealed class LoopTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            var loop = PhoneHost.Current?.Loop;
            if (loop == null)
                return;
            timer?.Dispose();
            timer = new Timer(_ => loop.PostBackground(__ => SendSignals(), null), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    // The app's private storage (Xamarin.Forms' image cache), a folder on this machine.
    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
