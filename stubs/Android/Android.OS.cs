// Stands in for the Android host's OS layer (Android.OS, Android.Util in Mono.Android): only the
// members the app calls.

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new();

        public void PutStringArrayList(string key, IList<string> value) => values[key] = value;

        public IList<string> GetStringArrayList(string key) => values.TryGetValue(key, out var value) ? value as IList<string> : null;
    }

    public interface IBinder
    {
    }

    public static class Process
    {
        // What ends a process; by default the operating system's kill. The phone may replace it to end only the app.
        public static Action<int> Killer { get; set; } = pid => System.Diagnostics.Process.GetProcessById(pid).Kill();

        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid) => Killer(pid);
    }

    public class Environment
    {
        public const string DirectoryDownloads = "Download";

        // Shared storage (a phone's /storage/emulated/0): a folder in the user's home unless the phone sets another.
        public static Java.IO.File ExternalStorageDirectory { get; set; } =
            new Java.IO.File(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "storage"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = Path.Combine(ExternalStorageDirectory.AbsolutePath, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            // This host runs as Android 14.
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Util
{
    public class Size : Java.Lang.Object
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }
}
