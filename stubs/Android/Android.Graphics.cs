// Stands in for the Android host's graphics and media (Android.Graphics, Android.Media in Mono.Android):
// only the members the app calls. Images are decoded, turned and encoded with SkiaSharp.
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color LightGreen => new Color(0x90, 0xEE, 0x90);

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Skia = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Skia = Skia.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Skia;

        internal Bitmap(SKBitmap skia)
        {
            Skia = skia;
        }

        public int Width => Skia.Width;
        public int Height => Skia.Height;

        public enum CompressFormat
        {
            Jpeg,
            Png,
            Webp
        }

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            var skiaFormat = format == CompressFormat.Jpeg ? SKEncodedImageFormat.Jpeg : format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Webp;
            using var data = Skia.Encode(skiaFormat, quality);
            if (data == null)
                return false;
            data.SaveTo(stream);
            return true;
        }

        // As Android: the (x, y, width, height) part of source drawn through m, in a bitmap just large enough to hold it.
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Skia.MapRect(SKRect.Create(width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(source.Skia))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Skia);
                var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), sampling);
            }
            return new Bitmap(result);
        }
    }

    public static class BitmapFactory
    {
        // Null when the bytes are not an image, as on Android.
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var bitmap = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        Rotate180 = 3,
        Rotate90 = 6,
        Rotate270 = 8
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly int? orientation;

        public ExifInterface(string filename)
        {
            using var stream = File.OpenRead(filename);
            using var codec = SKCodec.Create(stream);
            if (codec != null && codec.EncodedOrigin != SKEncodedOrigin.TopLeft)
                orientation = (int)codec.EncodedOrigin;
        }

        // Only the orientation tag is read; Skia's origins carry the EXIF values (1 to 8).
        public int GetAttributeInt(string tag, int defaultValue) => tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;
    }

    public enum Stream
    {
        Notification = 5
    }

    [Flags]
    public enum GetDevicesTargets
    {
        Inputs = 1,
        Outputs = 2,
        All = 3
    }

    public enum AudioDeviceType
    {
        WiredHeadset = 3,
        WiredHeadphones = 4,
        BluetoothSco = 7,
        BuiltinMic = 15,
        UsbHeadset = 22
    }

    public class AudioDeviceInfo : Java.Lang.Object
    {
        public AudioDeviceInfo(AudioDeviceType type)
        {
            Type = type;
        }

        public AudioDeviceType Type { get; }
    }

    public class AudioManager : Java.Lang.Object
    {
        // The device's volumes, shared by every AudioManager; Android's default notification level is 5.
        static readonly Dictionary<Stream, int> volumes = new() { [Stream.Notification] = 5 };

        public int GetStreamVolume(Stream streamType)
        {
            lock (volumes)
                return volumes.TryGetValue(streamType, out var volume) ? volume : 0;
        }

        public void SetStreamVolume(Stream streamType, int index, int flags)
        {
            lock (volumes)
                volumes[streamType] = index;
        }

        // No headset is plugged in here: the only input is the phone's own microphone.
        public AudioDeviceInfo[] GetDevices(GetDevicesTargets flags) =>
            flags.HasFlag(GetDevicesTargets.Inputs) ? new[] { new AudioDeviceInfo(AudioDeviceType.BuiltinMic) } : Array.Empty<AudioDeviceInfo>();

        public bool WiredHeadsetOn => false;
        public bool BluetoothA2dpOn => false;
    }

    public class MediaPlayer : Java.Lang.Object
    {
        string path;

        public void SetDataSource(string path)
        {
            this.path = path;
        }

        public void Prepare()
        {
            using (File.OpenRead(path))
            {
            }
        }

        public event EventHandler Completion;

        // There is no loudspeaker here: the sound played is shown on the console, and it ends at once.
        public void Start()
        {
            Console.WriteLine($"[android] sound {Path.GetFileName(path)}");
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void Release()
        {
            path = null;
        }
    }
}
