// Stands in for MAUI's Android-only types (the Android builds of Microsoft.Maui, Microsoft.Maui.Essentials,
// Microsoft.Maui.Controls and the Compatibility package): only the members the app calls.
using System.ComponentModel;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : global::Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
            IPlatformApplication.Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; protected set; }

        public IApplication Application { get; protected set; }

        protected abstract MauiApp CreateMauiApp();

        // As on Android: the app is built, its services kept, and the IApplication resolved from them.
        public override void OnCreate()
        {
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        // As on Android: the application creates the activity's window (Controls builds it from MainPage).
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var services = IPlatformApplication.Current.Services;
            var state = new ActivationState(new MauiContext(services));
            // Here the IWindow is only created; on Android MAUI also gives the window its handler
            // and makes its page the activity's content.
            IPlatformApplication.Current.Application.CreateWindow(state);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class AndroidPlatformExtensions
    {
        extension(Platform)
        {
            // The activity the host created last.
            public static global::Android.App.Activity CurrentActivity => global::Android.App.Activity.Current;
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    public class EntryRenderer
    {
        public EntryRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public global::Android.Widget.EditText Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            if (Control == null && e.NewElement != null)
                Control = new global::Android.Widget.EditText(Context);
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Microsoft.Maui.Graphics.Color color)
        {
            color.ToRgba(out byte r, out byte g, out byte b, out byte a);
            return new global::Android.Graphics.Color(r, g, b, a);
        }
    }
}

namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
    // A cell's handler: its platform view comes from GetCellCore and the cell's property changes reach OnCellPropertyChanged.
    public class ViewCellRenderer : ElementHandler<Cell, global::Android.Views.View>
    {
        public static PropertyMapper<Cell, ViewCellRenderer> Mapper = new(ElementHandler.ElementMapper);

        public ViewCellRenderer() : base(Mapper)
        {
        }

        protected override global::Android.Views.View CreatePlatformElement() =>
            GetCellCore(VirtualView, null, null, global::Android.App.Application.Context);

        protected override void ConnectHandler(global::Android.Views.View platformView)
        {
            VirtualView.PropertyChanged += OnCellPropertyChanged;
        }

        protected override void DisconnectHandler(global::Android.Views.View platformView)
        {
            VirtualView.PropertyChanged -= OnCellPropertyChanged;
        }

        /// <summary>
        /// This stub gives the reused view or a new empty ViewGroup and never puts the cell's
        /// content in it, unlike MAUI, which builds the cell's view into the native one it returns.
        /// </summary>
        protected virtual global::Android.Views.View GetCellCore(Cell item, global::Android.Views.View convertView, ViewGroup parent, Context context) =>
            convertView ?? new ViewGroup(context);

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
