// Stands in for the Android host's views (Android.Views, Android.Views.InputMethods, Android.Widget in
// Mono.Android): only the members the app calls.
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Android.Graphics.Color BackgroundColor { get; private set; }

        // Views here are never attached to a window, so there is no token, as on Android before attach.
        public IBinder WindowToken => null;

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000
    }

    public class Window : Java.Lang.Object
    {
        public Android.Graphics.Color StatusBarColor { get; private set; }
        public Android.Graphics.Color NavigationBarColor { get; private set; }
        public WindowManagerFlags Flags { get; private set; }

        public void SetStatusBarColor(Android.Graphics.Color color)
        {
            StatusBarColor = color;
        }

        public void SetNavigationBarColor(Android.Graphics.Color color)
        {
            NavigationBarColor = color;
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        // There is no soft keyboard here, so none is ever hidden.
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => false;
    }
}

namespace Android.Widget
{
    public class EditText : Android.Views.View
    {
        public EditText(Context context) : base(context)
        {
        }

        public bool ShowSoftInputOnFocus { get; set; } = true;
    }
}
