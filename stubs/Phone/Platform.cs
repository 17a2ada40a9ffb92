// The phone stand-in: the device services Android gives MAUI Essentials (storage, device, network, location,
// camera/gallery, speech, permissions), installed through Essentials' own internal SetDefault/SetCurrent hooks.
using System.Net;
using System.Reflection;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using SkiaSharp;

namespace Phone;

/// <summary>
/// Install creates Android-style files, cache and shared_prefs folders under the data directory,
/// then hands each device service to Essentials by calling its non-public static SetDefault or
/// SetCurrent method through reflection. It also routes MainThread's checks and dispatching to the
/// Looper and registers the named font sizes. The single Connectivity instance is kept in Network
/// and also set as HttpClient's default proxy, so switching it changes where HTTP requests go. The
/// static constructor applies the Harmony permission patch before Install's body runs, because
/// calling Install is the first use of the class.
/// </summary>
static class Platform
{
    public static Connectivity Network;

    public static void Install(string dataDir, Looper looper)
    {
        // Android's app folders: files/ (also what MyDocuments/Personal is on Android), cache/, shared_prefs/.
        var files = Directory.CreateDirectory(Path.Combine(dataDir, "files")).FullName;
        var cache = Directory.CreateDirectory(Path.Combine(dataDir, "cache")).FullName;
        var prefs = Directory.CreateDirectory(Path.Combine(dataDir, "shared_prefs")).FullName;
        Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
        // The phone's shared storage (Download/ and the like) lives in its data folder too.
        global::Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(Path.Combine(dataDir, "storage"));
        Network = new Connectivity();
        Set(typeof(Preferences), "SetDefault", new Store(Path.Combine(prefs, "preferences.json")));
        Set(typeof(SecureStorage), "SetDefault", new Store(Path.Combine(prefs, "secure_storage.json")));
        Set(typeof(FileSystem), "SetCurrent", new Files(files, cache));
        Set(typeof(DeviceInfo), "SetCurrent", new Info());
        Set(typeof(DeviceDisplay), "SetCurrent", new Display());
        Set(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Network);
        Set(typeof(Geolocation), "SetDefault", new Gps());
        Set(typeof(MediaPicker), "SetDefault", new Camera(cache));
        Set(typeof(TextToSpeech), "SetDefault", new Speech());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, [(Func<bool>)(() => looper.IsMainThread), (Action<Action>)(a => looper.Dispatch(a))]);
        Microsoft.Maui.Controls.DependencyService.Register<IFontNamedSizeService, FontSizes>();
        HttpClient.DefaultProxy = Network;
    }

    // The user grants every permission the app asks for.
    static Platform()
    {
        var harmony = new Harmony("phone.permissions");
        var granted = new HarmonyMethod(typeof(Platform).GetMethod(nameof(Granted), BindingFlags.NonPublic | BindingFlags.Static));
        foreach (var name in new[] { "CheckStatusAsync", "RequestAsync" })
            harmony.Patch(typeof(Permissions.BasePlatformPermission).GetMethod(name), prefix: granted);
    }

    /// <summary>
    /// As a Harmony prefix it sets the result and returns false, so the real CheckStatusAsync and
    /// RequestAsync bodies never run. They answer Granted without any dialog, whereas Android
    /// reports the actual status and may ask the user.
    /// </summary>
    static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    static void Set(Type t, string method, object impl) =>
        t.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [impl]);

    // Preferences and SecureStorage: string values kept in a JSON file, so they survive a restart.
    sealed class Store(string path) : IPreferences, ISecureStorage
    {
        /// <summary>
        /// Both Preferences and SecureStorage values are kept here as plain strings in a JSON file,
        /// whereas Android's SecureStorage encrypts what it stores.
        /// </summary>
        readonly Dictionary<string, string> values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();

        static string Key(string key, string shared) => shared == null ? key : shared + "/" + key;

        void Save() => File.WriteAllText(path, JsonSerializer.Serialize(values));

        public bool ContainsKey(string key, string sharedName = null) { lock (values) return values.ContainsKey(Key(key, sharedName)); }

        public void Remove(string key, string sharedName = null) { lock (values) { values.Remove(Key(key, sharedName)); Save(); } }

        public void Clear(string sharedName = null)
        {
            lock (values)
            {
                foreach (var k in values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                    values.Remove(k);
                Save();
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            lock (values)
            {
                if (value == null) values.Remove(Key(key, sharedName));
                else values[Key(key, sharedName)] = value is DateTime d ? d.ToBinary().ToString() : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (values)
            {
                if (!values.TryGetValue(Key(key, sharedName), out var s)) return defaultValue;
                if (typeof(T) == typeof(DateTime)) return (T)(object)DateTime.FromBinary(long.Parse(s));
                return (T)Convert.ChangeType(s, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public Task<string> GetAsync(string key) { lock (values) return Task.FromResult(values.GetValueOrDefault(key)); }

        public Task SetAsync(string key, string value) { Set(key, value); return Task.CompletedTask; }

        public bool Remove(string key) { lock (values) { var r = values.Remove(key); Save(); return r; } }

        public void RemoveAll() => Clear();
    }

    sealed class Files(string data, string cache) : IFileSystem
    {
        public string CacheDirectory => cache;
        public string AppDataDirectory => data;

        // The app's packaged assets: files copied beside the program (MauiAsset items).
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }

    sealed class Info : IDeviceInfo
    {
        public string Model => "Phone stand-in";
        public string Manufacturer => "Phone";
        public string Name => "phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    sealed class Display : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        /// <summary>
        /// The handlers are ignored, so this event never fires, while Android raises it when the
        /// display or its orientation changes.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    // The network switch. When off, HTTP goes nowhere (every request fails to connect), as on a phone without signal.
    // When slow, HTTP goes through a relay that holds each piece the app sends for a second.
    public sealed class Connectivity : IConnectivity, IWebProxy
    {
        public bool On { get; private set; } = true;
        public bool Slow { get; private set; }
        readonly System.Collections.Concurrent.ConcurrentDictionary<string, Uri> relays = new();
        public NetworkAccess NetworkAccess => On ? NetworkAccess.Internet : NetworkAccess.None;
        public IEnumerable<ConnectionProfile> ConnectionProfiles => On ? [ConnectionProfile.WiFi] : [];
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void Switch(bool on, bool slow = false)
        {
            Slow = slow;
            if (on == On) return;
            On = on;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }

        public ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination) => Slow ? relays.GetOrAdd(destination.Authority, _ => Relay(destination)) : new("http://127.0.0.1:9");
        public bool IsBypassed(Uri host) => On && !Slow;

        static Uri Relay(Uri to)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var app = await listener.AcceptTcpClientAsync();
                    var server = new System.Net.Sockets.TcpClient(to.Host, to.Port);
                    _ = Forward(app.GetStream(), server.GetStream(), 1000).ContinueWith(_ => { app.Dispose(); server.Dispose(); });
                    _ = Forward(server.GetStream(), app.GetStream(), 0).ContinueWith(_ => app.Dispose());
                }
            });
            return new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        }

        static async Task Forward(Stream from, Stream to, int delayMs)
        {
            var buffer = new byte[65536];
            for (int n; (n = await from.ReadAsync(buffer)) > 0;)
            {
                await Task.Delay(delayMs);
                await to.WriteAsync(buffer.AsMemory(0, n));
            }
        }
    }

    // Location, switched off by the user (`gps off`) as on Android: no last fix, and a new fix is refused.
    public sealed class Gps : IGeolocation
    {
        public static bool Off;
        static Location Fix => new(40.4168, -3.7038, 650) { Timestamp = DateTimeOffset.UtcNow, Accuracy = 5 };
        public bool IsListeningForeground { get; private set; }
        public bool IsEnabled => !Off;
        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Off ? null : Fix);
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
            Off ? Task.FromException<Location>(new FeatureNotEnabledException("Location services are not enabled on device.")) : Task.FromResult(Fix);

        /// <summary>
        /// One fix is reported at once, on the caller's thread, and no later updates or listening
        /// failures ever follow, unlike a real foreground listener.
        /// </summary>
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
        {
            IsListeningForeground = true;
            LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(Fix));
            return Task.FromResult(true);
        }

        public void StopListeningForeground() => IsListeningForeground = false;
    }

    // Camera and gallery: every pick or capture is a new small file made here (a JPEG photo, an MJPEG AVI video).
    sealed class Camera(string dir) : IMediaPicker
    {
        int count;
        public bool IsCaptureSupported => true;
        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Photo();
        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Photo();
        public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => [await Photo()];
        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Video();
        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Video();
        public async Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => [await Video()];

        /// <summary>
        /// No camera or picker screen appears: each call writes a newly drawn JPEG into the cache
        /// folder and returns it, where Android lets the user take or choose the picture.
        /// </summary>
        Task<FileResult> Photo()
        {
            var path = Path.Combine(dir, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}_{++count}.jpg");
            File.WriteAllBytes(path, Frame(640, 480, 0));
            Console.WriteLine($"[phone] camera: {path}");
            return Task.FromResult(new FileResult(path, "image/jpeg"));
        }

        Task<FileResult> Video()
        {
            var path = Path.Combine(dir, $"VID_{DateTime.Now:yyyyMMdd_HHmmss}_{++count}.avi");
            var frames = Enumerable.Range(0, 10).Select(i => Frame(160, 120, i)).ToList();
            using (var w = new BinaryWriter(File.Create(path))) Avi(w, frames, 160, 120, 10);
            Console.WriteLine($"[phone] camera video: {path}");
            return Task.FromResult(new FileResult(path, "video/x-msvideo"));
        }

        static byte[] Frame(int width, int height, int i)
        {
            using var bmp = new SKBitmap(width, height);
            using (var c = new SKCanvas(bmp))
            using (var p = new SKPaint { Color = new SKColor(60, 140, 40) })
            using (var f = new SKFont { Size = height / 8f })
            {
                c.Clear(new SKColor(200, 225, 170));
                c.DrawCircle(width * (i + 2) / 14f, height / 2f, height / 4f, p);
                p.Color = SKColors.Black;
                c.DrawText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 4, height - 6, f, p);
            }
            using var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 80);
            return data.ToArray();
        }

        // A minimal RIFF AVI with one MJPG video stream.
        static void Avi(BinaryWriter w, List<byte[]> frames, int width, int height, int fps)
        {
            void Chunk(string id, Action body)
            {
                w.Write(System.Text.Encoding.ASCII.GetBytes(id));
                var at = w.BaseStream.Position;
                w.Write(0);
                body();
                var end = w.BaseStream.Position;
                if ((end - at) % 2 == 1) { w.Write((byte)0); }
                var after = w.BaseStream.Position;
                w.BaseStream.Position = at;
                w.Write((int)(end - at - 4));
                w.BaseStream.Position = after;
            }
            void List(string id, string type, Action body) => Chunk(id, () => { w.Write(System.Text.Encoding.ASCII.GetBytes(type)); body(); });
            void Ints(params int[] v) { foreach (var x in v) w.Write(x); }
            var offsets = new List<int>();
            List("RIFF", "AVI ", () =>
            {
                List("LIST", "hdrl", () =>
                {
                    Chunk("avih", () => Ints(1000000 / fps, 0, 0, 0x10, frames.Count, 0, 1, 0, width, height, 0, 0, 0, 0));
                    List("LIST", "strl", () =>
                    {
                        Chunk("strh", () =>
                        {
                            w.Write(System.Text.Encoding.ASCII.GetBytes("vidsMJPG"));
                            Ints(0, 0, 0, 1, fps, 0, frames.Count, 0, -1, 0);
                            w.Write((short)0); w.Write((short)0); w.Write((short)width); w.Write((short)height);
                        });
                        Chunk("strf", () =>
                        {
                            Ints(40, width, height);
                            w.Write((short)1); w.Write((short)24);
                            w.Write(System.Text.Encoding.ASCII.GetBytes("MJPG"));
                            Ints(width * height * 3, 0, 0, 0, 0);
                        });
                    });
                });
                List("LIST", "movi", () =>
                {
                    var movi = (int)w.BaseStream.Position - 4;
                    foreach (var f in frames) { offsets.Add((int)w.BaseStream.Position - movi); Chunk("00dc", () => w.Write(f)); }
                });
                Chunk("idx1", () => { for (int i = 0; i < frames.Count; i++) { w.Write(System.Text.Encoding.ASCII.GetBytes("00dc")); Ints(0x10, offsets[i], frames[i].Length); } });
            });
        }
    }

    sealed class Speech : ITextToSpeech
    {
        static readonly ConstructorInfo make = typeof(Locale).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0];

        public Task<IEnumerable<Locale>> GetLocalesAsync() => Task.FromResult<IEnumerable<Locale>>(
            new[] { ("en", "US", "English (United States)"), ("en", "GB", "English (United Kingdom)"), ("es", "ES", "Spanish (Spain)") }
                .Select(l => (Locale)make.Invoke([l.Item1, l.Item2, l.Item3, l.Item1 + "-" + l.Item2])).ToList());

        /// <summary>
        /// Nothing is spoken: the text goes to the console and the task completes at once, whereas
        /// on a device it completes when speaking ends.
        /// </summary>
        public Task SpeakAsync(string text, SpeechOptions options = null, CancellationToken cancelToken = default)
        {
            Console.WriteLine($"[phone] speaks: {text}");
            return Task.CompletedTask;
        }
    }

    // Android's named font sizes (sp).
    sealed class FontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            NamedSize.Caption => 12, _ => 14
        };
    }
}
