// Stands in for the Android host's application model (Android.App, Android.Content, Android.Content.PM,
// Android.Manifest, Android.Provider, Android.Runtime in Mono.Android): only the members the app calls.
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        static Context context;

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            context = this;
        }

        // The process's application; a plain context until the host has created one.
        public static Context Context => context ??= new Context();

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        internal static Activity Current { get; private set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public ScreenOrientation RequestedOrientation { get; set; }

        // The host's entry, as Android's performCreate: the activity becomes the current one and OnCreate runs.
        public void PerformCreate(Bundle b)
        {
            Current = this;
            OnCreate(b);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>
        /// The request code is ignored and no result ever comes back, unlike Android, which
        /// delivers the outcome to the activity's OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string InputMethodService = "input_method";

        // The package is the app's assembly (the one holding the Application subclass).
        public string PackageName => (Android.App.Application.Context.GetType() == typeof(Context) ? Assembly.GetEntryAssembly() : Android.App.Application.Context.GetType().Assembly).GetName().Name;

        public PackageManager PackageManager => new PackageManager();

        /// <summary>
        /// Every name except audio and input_method gives null here, whereas Android returns a
        /// service for many other names.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            AudioService => new Android.Media.AudioManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null
        };

        // There are no other apps or system screens here: the start is shown on the console.
        public void StartActivity(Intent intent)
        {
            // Flags and extras are ignored and nothing is thrown here, whereas Android throws
            // ActivityNotFoundException when no activity handles the action.
            Console.WriteLine($"[android] start activity {intent.Action}");
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
        public ActivityFlags Flags { get; private set; }
        public Dictionary<string, object> Extras { get; } = new();

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        // The installed package is the app's assembly; its version name is the assembly's version.
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // An unknown package name makes First throw InvalidOperationException here, where
            // Android throws PackageManager.NameNotFoundException. The flags argument is ignored.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == packageName);
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
                ?? assembly.GetName().Version.ToString();
            return new PackageInfo { PackageName = packageName, VersionName = version };
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocaleSettings = "android.settings.LOCALE_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
