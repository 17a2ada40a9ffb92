// Stands in for the Android host's AndroidX libraries (AppCompat, Core): only the members the app calls.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }

    public class AppCompatDelegate
    {
        public const int ModeNightNo = 1;

        public static int DefaultNightMode { get; set; } = -1;
    }
}

namespace AndroidX.AppCompat.Widget
{
    // Imported by the app (MainApplication.cs) without using any of its types.
    internal static class Placeholder
    {
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        // The phone's user has granted the app every permission it declares.
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        // The user grants every permission asked for; the answer comes back to the activity, as on Android.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray());
        }
    }
}
