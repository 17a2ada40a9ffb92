// The phone stand-in: MAUI's platform handlers, as Android's would be. Every element on screen gets one, so pages
// are "on the platform" (alerts, navigation), the window's services answer the alert requests, animations find
// their manager, and views are measured and laid out on a phone-sized screen (SizeChanged fires as on a device).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Handlers;

namespace Phone;

// The services a handler's MauiContext gives: the app's own, plus the dialogs the phone shows.
sealed class PhoneServices(IServiceProvider app, Device device, IAnimationManager animations) : IServiceProvider, IKeyedServiceProvider
{
    public object GetService(Type t) => t == typeof(IAnimationManager) ? animations : app.GetService(t);

    public object GetKeyedService(Type t, object key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)device.Alert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)device.ActionSheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)device.Prompt,
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(t, key)
    };

    public object GetRequiredKeyedService(Type t, object key) =>
        GetKeyedService(t, key) ?? throw new InvalidOperationException($"No service {t} for key {key}");
}

sealed class PhoneAppHandler() : ElementHandler<IApplication, object>(new PropertyMapper<IApplication, PhoneAppHandler>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class PhoneWindowHandler() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, PhoneWindowHandler>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class PhoneViewHandler(Looper looper) : ViewHandler<IView, object>(new PropertyMapper<IView, PhoneViewHandler>())
{
    const double BarHeight = 56;

    protected override object CreatePlatformView() => new();

    // A navigation page's stack changes are done at once, as the platform finishes them.
    public override void Invoke(string command, object args)
    {
        if (command == "RequestNavigation" && VirtualView is IStackNavigation nav && args is NavigationRequest request)
            looper.Dispatch(() => nav.NavigationFinished(request.NavigationStack));
        // Focus moves at once, as the platform view takes or drops it.
        if (command == nameof(IView.Focus) && args is FocusRequest focus) { VirtualView.IsFocused = true; focus.TrySetResult(true); }
        if (command == nameof(IView.Unfocus)) VirtualView.IsFocused = false;
        base.Invoke(command, args);
    }

    public override Size GetDesiredSize(double width, double height)
    {
        var v = VirtualView;
        var size = v is ICrossPlatformLayout layout ? layout.CrossPlatformMeasure(width, height) : Measure(v, width, height);
        double w = v.Width >= 0 ? v.Width : size.Width, h = v.Height >= 0 ? v.Height : size.Height;
        w = Math.Max(v.MinimumWidth >= 0 ? v.MinimumWidth : 0, Math.Min(w, v.MaximumWidth));
        h = Math.Max(v.MinimumHeight >= 0 ? v.MinimumHeight : 0, Math.Min(h, v.MaximumHeight));
        return new Size(Math.Min(w, width), Math.Min(h, height));
    }

    public override void PlatformArrange(Rect frame)
    {
        var bounds = new Rect(0, 0, frame.Width, frame.Height);
        if (VirtualView is ICrossPlatformLayout layout) layout.CrossPlatformArrange(bounds);
        else if (VirtualView is NavigationPage nav && nav.CurrentPage is IView page)
        {
            var below = NavigationPage.GetHasNavigationBar(nav.CurrentPage) ? BarHeight : 0;
            page.Measure(frame.Width, frame.Height - below);
            page.Arrange(new Rect(0, below, frame.Width, frame.Height - below));
        }
    }

    // What a view of this kind takes on a phone, from its text and font (a rough Android measure).
    static Size Measure(IView v, double width, double height)
    {
        double font = v is ITextStyle ts && ts.Font.Size > 0 ? ts.Font.Size : 14, line = font * 1.35, ch = font * 0.55;
        Size Text(string s, double padW, double padH, double minH)
        {
            var len = Math.Max((s ?? "").Length, 1) * ch;
            var w = double.IsInfinity(width) ? len + padW : Math.Min(width, len + padW);
            var lines = Math.Max(1, Math.Ceiling(len / Math.Max(w - padW, 1)));
            return new Size(w, Math.Max(minH, lines * line + padH));
        }
        double Fill(double fallback) => double.IsInfinity(width) ? fallback : width;
        return v switch
        {
            Label l => Text(l.FormattedText?.ToString() ?? l.Text, 0, 0, 0),
            Button b => Text(b.Text, 32, 20, 48),
            Editor => new Size(Fill(200), 96),
            SearchBar or Entry or Picker or DatePicker or TimePicker => new Size(Fill(200), 48),
            Switch => new Size(52, 48),
            CheckBox or RadioButton or ImageButton or Image or ActivityIndicator => new Size(48, 48),
            BoxView => new Size(40, 40),
            ListView or CollectionView => new Size(Fill(360), double.IsInfinity(height) ? 480 : height),
            Page => new Size(Fill(411), double.IsInfinity(height) ? 867 : height),
            _ => new Size(0, 0)
        };
    }
}
