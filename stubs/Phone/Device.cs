// The phone stand-in: the device a user holds. It starts the app as Android does, shows the top page, popup or
// dialog as numbered text, and takes the user's touches. The console program and the tests both drive it.
using System.Diagnostics;
using System.Reflection;
using System.Text;
using HarmonyLib;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Mopups.Services;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Phone;

public sealed class Device
{
    public const double Width = 1080 / 2.625, Height = 2340 / 2.625 - 24;
    static readonly MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance);
    static string serverUrl;

    readonly Looper looper = new();
    readonly List<Dialog> dialogs = new();
    readonly List<Element> items = new();
    readonly Dictionary<(ItemsView, object), View> rows = new();
    IMauiContext context;

    public Looper Looper => looper;
    public IReadOnlyList<Exception> Errors => looper.Errors;

    // Starts the phone: the platform first, then the app (`launch` is what Android runs: the Application's OnCreate
    // and the launcher activity's), with its server URL setting pointed at `server`. Returns once the app is idle.
    public static Device Start(Action launch, string dataDir = null, string server = null)
    {
        dataDir ??= Environment.GetEnvironmentVariable("PHONE_DATA") ?? "phone-data";
        serverUrl = server ?? Environment.GetEnvironmentVariable("TRIALS_URL") ?? "http://127.0.0.1:5080";
        var device = new Device();
        DispatcherProvider.SetCurrent(device.looper);
        Platform.Install(dataDir, device.looper);
        device.looper.Invoke(() =>
        {
            // A new app process has no popups open (the popup stack is process-wide here).
            while (MopupService.Instance.PopupStack.Count > 0) MopupService.Instance.PopAsync();
            launch();
            device.Attach();
        });
        device.WaitIdle();
        return device;
    }

    // The app's server setting (the Application resource "UrlAPI") is replaced as soon as the app's resources are
    // loaded, before the App constructor goes on (it may start a remembered login).
    static void PointAtServer(Application __instance)
    {
        if (__instance.Resources.ContainsKey("UrlAPI")) __instance.Resources["UrlAPI"] = serverUrl;
    }

    static Device()
    {
        new Harmony("phone.server").Patch(typeof(Application).GetProperty(nameof(Application.Resources)).SetMethod,
            postfix: new HarmonyMethod(typeof(Device).GetMethod(nameof(PointAtServer), BindingFlags.NonPublic | BindingFlags.Static)));
    }

    // As the platform does once the activity is up: handlers for the application, its window and all they show.
    void Attach()
    {
        var app = Application.Current;
        var scope = IPlatformApplication.Current.Services.CreateScope().ServiceProvider;
        context = new MauiContext(new PhoneServices(scope, this, new AnimationManager(new Ticker(looper))));
        PointAtServer(app);
        if (app.Handler == null) app.Handler = Handler(new PhoneAppHandler());
        app.DescendantAdded += (s, e) => Adopt(e.Element, false); // raised for each element added, deep ones too
        Adopt(app);
        foreach (var w in app.Windows.ToList())
        {
            try { ((IWindow)w).Created(); } catch (InvalidOperationException) { } // unless the host has raised it already
            if (!w.IsActivated) ((IWindow)w).Activated();
        }
    }

    T Handler<T>(T h) where T : IElementHandler
    {
        h.SetMauiContext(context);
        return h;
    }

    // Gives every view in the tree a handler, as the platform makes a native view for each.
    void Adopt(Element e, bool deep = true)
    {
        if (e is Window w && w.Handler == null) w.Handler = Handler(new PhoneWindowHandler());
        if (e is VisualElement v && ((IView)v).Handler == null)
        {
            // A handler the app registers itself is used; MAUI's own ones need a real platform, the phone's stand in.
            var own = context.Handlers.GetHandlerType(v.GetType());
            v.Handler = Handler(own != null && !own.Assembly.GetName().Name.StartsWith("Microsoft.Maui")
                ? (IViewHandler)Activator.CreateInstance(own) : new PhoneViewHandler(looper));
        }
        if (deep)
            foreach (var child in Children(e).ToList()) Adopt(child);
    }

    Window Window => Application.Current?.Windows.FirstOrDefault();

    IEnumerable<Page> Layers()
    {
        var window = Window;
        if (window?.Page != null) yield return window.Page;
        foreach (var m in window?.Navigation.ModalStack ?? []) yield return m;
        foreach (var p in MopupService.Instance.PopupStack) yield return p;
    }

    static Page Shown(Page p) => p switch
    {
        NavigationPage n => Shown(n.CurrentPage),
        FlyoutPage f => Shown(f.Detail),
        TabbedPage t => Shown(t.CurrentPage),
        _ => p
    };

    // The page under the user's finger: the top popup, else the top modal page, else the window's current page.
    public Page TopPage => looper.Invoke(() => Layers().Select(Shown).LastOrDefault());

    // One layout pass of the screen; true if anything moved or resized (so more work may follow).
    bool LayoutPass()
    {
        long before = Signature();
        foreach (var layer in Layers().ToList())
        {
            Adopt(layer);
            IView page = layer;
            page.Measure(Width, Height);
            page.Arrange(new Rect(0, 0, Width, Height));
        }
        return Signature() != before;
    }

    long Signature()
    {
        long h = 17;
        void Walk(Element e)
        {
            if (e is VisualElement v) h = h * 31 + HashCode.Combine(v, v.Bounds);
            foreach (var c in Children(e)) Walk(c);
        }
        foreach (var layer in Layers()) Walk(layer);
        return h;
    }

    // Waits until the app has nothing left to do: UI queue empty, no HTTP in flight, no animation, layout settled.
    public void WaitIdle(int settleMs = 250, int maxMs = 60000)
    {
        var watch = Stopwatch.StartNew();
        var settle = TimeSpan.FromMilliseconds(settleMs);
        while (watch.ElapsedMilliseconds < maxMs)
        {
            if (looper.IsIdle(settle) && !looper.Invoke(LayoutPass)) return;
            Thread.Sleep(20);
        }
    }

    // ---- dialogs (the platform's alert, action sheet and prompt) ----

    // An open dialog, as Android's AlertDialog: buttons with empty text are not shown; Back dismisses it (-1).
    sealed class Dialog
    {
        public string Kind = "alert", Title, Message, Input;
        public bool Prompt => Kind == "prompt";
        public List<string> Buttons = new();
        public Action<int> Choose;
    }

    Task<T> Open<T>(Dialog d, params (string Text, Func<T> Value)[] buttons)
    {
        var shown = buttons.Where(b => !string.IsNullOrEmpty(b.Text)).ToList();
        d.Buttons.AddRange(shown.Select(b => b.Text));
        var done = new TaskCompletionSource<T>();
        d.Choose = i => { dialogs.Remove(d); done.TrySetResult(i < 0 ? default : shown[i].Value()); };
        looper.Invoke(() => dialogs.Add(d));
        return done.Task;
    }

    internal Task<bool> Alert(Page page, AlertArguments a) =>
        Open(new Dialog { Title = a.Title, Message = a.Message }, (a.Accept, () => true), (a.Cancel, () => false));

    internal Task<string> ActionSheet(Page page, ActionSheetArguments a) =>
        Open(new Dialog { Kind = "action sheet", Title = a.Title }, [.. (a.Buttons ?? []).Append(a.Destruction).Append(a.Cancel).Select(b => (b, (Func<string>)(() => b)))]);

    internal Task<string> Prompt(Page page, PromptArguments a)
    {
        var d = new Dialog { Title = a.Title, Message = a.Message, Input = a.InitialValue ?? "", Kind = "prompt" };
        return Open(d, (a.Accept, () => d.Input), (a.Cancel, () => (string)null));
    }

    // ---- the screen as text ----

    public string Screen => looper.Invoke(Render);

    string Render()
    {
        items.Clear();
        var sb = new StringBuilder();
        var layers = Layers().ToList();
        if (layers.Count == 0) return "(no window)\n";
        var top = layers[^1];
        var page = Shown(top);
        var nav = page.Parent is NavigationPage n && n.Navigation.NavigationStack.Contains(page) ? n : null;
        var back = nav != null && nav.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(page) ? "< " : "";
        sb.Append($"== {back}{(string.IsNullOrEmpty(page.Title) ? "" : page.Title + " ")}({page.GetType().Name}");
        if (top is Mopups.Pages.PopupPage) sb.Append($", popup over {Shown(layers[^2]).GetType().Name}");
        sb.AppendLine(") ==");
        if (dialogs.Count > 0)
        {
            var d = dialogs[^1];
            sb.AppendLine($"-- {d.Kind}: {d.Title}");
            if (!string.IsNullOrEmpty(d.Message)) sb.AppendLine("   " + d.Message);
            if (d.Prompt) sb.AppendLine($"   text: {d.Input}");
            for (int i = 0; i < d.Buttons.Count; i++) sb.AppendLine($"[{i + 1}] {d.Buttons[i]}");
            return sb.ToString();
        }
        var toolbar = page.ToolbarItems.ToList();
        if (toolbar.Count > 0)
            sb.AppendLine("toolbar: " + string.Join("  ", toolbar.Select(t => $"{Number(t)} {t.Text ?? Source(t.IconImageSource)}{Off(t.IsEnabled)}")));
        var title = nav != null ? NavigationPage.GetTitleView(page) : null;
        if (title != null) Walk(title, sb, 0, false);
        foreach (var c in Children(page).Where(c => c != title)) Walk(c, sb, 0, false);
        return sb.ToString();
    }

    string Number(Element e)
    {
        items.Add(e);
        return $"[{items.Count}]";
    }

    static string Off(bool enabled) => enabled ? "" : " (disabled)";

    static string Source(ImageSource s) => s switch
    {
        FileImageSource f => f.File,
        UriImageSource u => u.Uri?.ToString(),
        null => "",
        _ => s.GetType().Name
    };

    static List<TapGestureRecognizer> Taps(Element e) =>
        e is View v ? v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() : [];

    static IEnumerable<Element> Children(Element e) => ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>();

    // The texts a view shows, joined (for list rows and tap areas).
    static string Text(Element e)
    {
        var parts = new List<string>();
        void Collect(Element x)
        {
            if (x is VisualElement v && !v.IsVisible) return;
            var s = x switch
            {
                Label l => l.FormattedText?.ToString() ?? l.Text,
                Button b => b.Text,
                InputView i => i.Text,
                TextCell c => string.Join(" ", c.Text, c.Detail),
                _ => null
            };
            if (!string.IsNullOrWhiteSpace(s)) parts.Add(s.Trim());
            foreach (var c in Children(x)) Collect(c);
        }
        Collect(e);
        return string.Join(" | ", parts);
    }

    void Line(StringBuilder sb, int depth, string text) => sb.Append(' ', depth * 2).AppendLine(text);

    // Lists a view and what it holds; `inRow`: inside a list row, whose texts are already on the row's line.
    void Walk(Element e, StringBuilder sb, int depth, bool inRow)
    {
        if (e is VisualElement ve && !ve.IsVisible) return;
        var tappable = Taps(e).Count > 0;
        switch (e)
        {
            case Label l when tappable || !inRow:
                Line(sb, depth, $"{(tappable ? Number(l) + " " : "")}{l.FormattedText?.ToString() ?? l.Text}");
                return;
            case Button b:
                Line(sb, depth, $"{Number(b)} Button: {b.Text}{Off(b.IsEnabled)}");
                return;
            case ImageButton ib:
                Line(sb, depth, $"{Number(ib)} ImageButton: {Source(ib.Source)}{Off(ib.IsEnabled)}");
                return;
            case SearchBar or Entry or Editor:
                var input = (InputView)e;
                var hint = input.Placeholder is { Length: > 0 } p ? $" \"{p}\"" : "";
                var password = input is Entry { IsPassword: true } ? " (password)" : "";
                Line(sb, depth, $"{Number(e)} {e.GetType().Name}{hint}: {input.Text}{password}{Off(input.IsEnabled)}");
                return;
            case Switch sw:
                Line(sb, depth, $"{Number(sw)} Switch: {(sw.IsToggled ? "on" : "off")}{Off(sw.IsEnabled)}");
                return;
            case CheckBox cb:
                Line(sb, depth, $"{Number(cb)} CheckBox: [{(cb.IsChecked ? "x" : " ")}]{Off(cb.IsEnabled)}");
                return;
            case Picker pk:
                var options = string.Join(", ", Enumerable.Range(0, pk.Items.Count).Select(i => $"{i}: {pk.Items[i]}"));
                Line(sb, depth, $"{Number(pk)} Picker \"{pk.Title}\": {(pk.SelectedIndex >= 0 ? pk.Items[pk.SelectedIndex] : "")} ({options}){Off(pk.IsEnabled)}");
                return;
            case DatePicker dp:
                Line(sb, depth, $"{Number(dp)} DatePicker: {dp.Date:yyyy-MM-dd}{Off(dp.IsEnabled)}");
                return;
            case ActivityIndicator ai:
                if (ai.IsRunning) Line(sb, depth, "(busy)");
                return;
            case Image img:
                if (tappable || !inRow) Line(sb, depth, $"{(tappable ? Number(img) + " " : "")}Image: {Source(img.Source)}");
                return;
            case OxyPlot.Maui.Skia.PlotView pv:
                // A chart shows its series; it is drawn to plot-N.png beside the phone's data (N: its number here).
                var number = Number(pv);
                var series = pv.Model?.Series.Select(x => $"{x.GetType().Name} ({(x.GetType().GetProperty("Items")?.GetValue(x) as System.Collections.ICollection)?.Count} items)");
                Line(sb, depth, $"{number} Plot: {string.Join(", ", series ?? [])}");
                if (pv.Model != null) pv.ExportPng(Path.Combine(FileSystem.CacheDirectory, "..", $"plot-{number.Trim('[', ']')}.png"));
                return;
            case ListView or ItemsView:
                // A row the app cannot build would crash it on a device; here the screen shows it and goes on.
                try { if (e is ListView lv) Rows(lv, sb, depth); else Rows((ItemsView)e, sb, depth); }
                catch (Exception x)
                {
                    lock (looper.Errors) looper.Errors.Add(x);
                    Console.Error.WriteLine("[phone] list rows failed: " + x);
                    Line(sb, depth, $"(list failed: {x.GetBaseException().Message})");
                }
                return;
        }
        if (tappable)
        {
            Line(sb, depth, $"{Number(e)} {e.GetType().Name}: {Text(e)}");
            inRow = true;
            depth++;
        }
        foreach (var c in Children(e)) Walk(c, sb, depth, inRow);
    }

    void Rows(ListView lv, StringBuilder sb, int depth)
    {
        void Row(Cell cell)
        {
            Line(sb, depth, $"{Number(cell)} row: {Text(cell is ViewCell vc ? vc.View : cell)}");
            if (cell is ViewCell { View: not null } c) foreach (var v in Children(c.View)) Walk(v, sb, depth + 1, true);
        }
        ITemplatedItemsList<Cell> list = lv.TemplatedItems;
        if (lv.IsGroupingEnabled)
            for (int g = 0; g < list.Count; g++)
            {
                var group = list.GetGroup(g);
                Line(sb, depth, $"group: {group.Name ?? (group.HeaderContent != null ? Text(group.HeaderContent) : group.BindingContext)}");
                if (group.HeaderContent is ViewCell { View: not null } header) foreach (var v in Children(header.View)) Walk(v, sb, depth + 1, true);
                foreach (var cell in group) Row(cell);
            }
        else
            foreach (var cell in lv.TemplatedItems) Row(cell);
    }

    // A CollectionView's rows, made from its template as the platform realizes them.
    void Rows(ItemsView iv, StringBuilder sb, int depth)
    {
        var source = iv.ItemsSource?.Cast<object>().ToList() ?? [];
        if (source.Count == 0 && iv.EmptyView is string empty) Line(sb, depth, empty);
        var grouped = iv is GroupableItemsView { IsGrouped: true };
        foreach (var entry in source)
        {
            if (grouped)
            {
                var header = ((GroupableItemsView)iv).GroupHeaderTemplate?.CreateContent() as View;
                if (header != null) header.BindingContext = entry;
                Line(sb, depth, $"group: {(header != null ? Text(header) : entry)}");
                foreach (var item in ((System.Collections.IEnumerable)entry).Cast<object>()) Row(item);
            }
            else Row(entry);
        }
        void Row(object item)
        {
            if (!rows.TryGetValue((iv, item), out var view))
            {
                var template = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
                var content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
                view = content is ViewCell vc ? vc.View : (View)content;
                view.BindingContext = item;
                iv.AddLogicalChild(view);
                rows[(iv, item)] = view;
            }
            var selected = iv is SelectableItemsView sv && (Equals(sv.SelectedItem, item) || (sv.SelectedItems?.Contains(item) ?? false));
            Line(sb, depth, $"{Number(view)} row{(selected ? " (selected)" : "")}: {Text(view)}");
            foreach (var c in Children(view)) Walk(c, sb, depth + 1, true);
        }
    }

    // ---- touches ----

    Element Item(int n) => n >= 1 && n <= items.Count ? items[n - 1] : throw new Refused($"no item {n} on the screen");

    // Runs a touch on the UI thread against the screen as last shown, then waits for the app to settle.
    string Touch(Action<Element> act, int n)
    {
        looper.Invoke(() =>
        {
            Render();
            act(n > 0 && dialogs.Count == 0 ? Item(n) : null);
        });
        WaitIdle();
        return Screen;
    }

    public string Tap(int n) => Touch(e =>
    {
        if (dialogs.Count > 0) { Answer(n - 1); return; }
        if (e is VisualElement { IsEnabled: false } || e is MenuItem { IsEnabled: false }) throw new Refused("disabled");
        switch (e)
        {
            case IButtonController b:
                b.SendPressed();
                b.SendReleased();
                b.SendClicked();
                break;
            case IMenuItemController m:
                m.Activate();
                break;
            case Switch sw:
                sw.IsToggled = !sw.IsToggled;
                break;
            case CheckBox cb:
                cb.IsChecked = !cb.IsChecked;
                break;
            case RadioButton rb:
                rb.IsChecked = true;
                break;
            // A row: a tap gesture on the row's own view takes the touch (as on Android), else the list selects it.
            case ViewCell { View: View v } when Taps(v).Count > 0:
                SendTaps(v);
                break;
            case Cell cell when cell.Parent is ListView lv:
                ITemplatedItemsList<Cell> list = lv.TemplatedItems;
                if (lv.IsGroupingEnabled)
                {
                    var g = Enumerable.Range(0, list.Count).First(i => list.GetGroup(i).Contains(cell));
                    lv.NotifyRowTapped(g, list.GetGroup(g).IndexOf(cell), cell);
                }
                else lv.NotifyRowTapped(lv.TemplatedItems.IndexOf(cell), cell);
                break;
            case View v when Taps(v).Count > 0:
                SendTaps(v);
                break;
            // A text field takes the focus, as Android gives it on a touch.
            case InputView iv:
                iv.Focus();
                break;
            case View v when v.Parent is SelectableItemsView iv && rows.ContainsKey((iv, v.BindingContext)):
                if (iv.SelectionMode == SelectionMode.Single) iv.SelectedItem = v.BindingContext;
                else if (iv.SelectionMode == SelectionMode.Multiple && !iv.SelectedItems.Remove(v.BindingContext)) iv.SelectedItems.Add(v.BindingContext);
                break;
            default:
                throw new Refused($"{e.GetType().Name} does not take a tap");
        }
    }, n);

    static void SendTaps(View v)
    {
        var taps = Taps(v);
        foreach (var t in taps.Any(t => t.NumberOfTapsRequired == 1) ? taps.Where(t => t.NumberOfTapsRequired == 1) : taps)
            sendTapped.Invoke(t, [v, null]);
    }

    public string Type(int n, string text) => Touch(e =>
    {
        if (dialogs.Count > 0 && dialogs[^1].Prompt) { dialogs[^1].Input = text; return; }
        if (e is DatePicker dp) { dp.Date = DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture); return; }
        if (e is not InputView input) throw new Refused($"{e.GetType().Name} takes no text");
        if (!input.IsEnabled || input.IsReadOnly) throw new Refused("read-only");
        input.Text = text;
    }, n);

    // The keyboard's enter/search key on an entry.
    public string Enter(int n) => Touch(e =>
    {
        switch (e)
        {
            case Entry en: ((IEntryController)en).SendCompleted(); break;
            case SearchBar sb: ((ISearchBarController)sb).OnSearchButtonPressed(); break;
            default: throw new Refused($"{e.GetType().Name} has no enter key");
        }
        if (e is VisualElement v) v.Unfocus();
    }, n);

    public string Pick(int n, string choice) => Touch(e =>
    {
        if (e is not Picker p) throw new Refused($"{e.GetType().Name} is not a picker");
        var index = int.TryParse(choice, out var i) ? i : p.Items.IndexOf(choice);
        if (index < 0 || index >= p.Items.Count) throw new Refused($"no choice {choice}");
        p.SelectedIndex = index;
    }, n);

    public string Toggle(int n) => Touch(e =>
    {
        switch (e)
        {
            case Switch sw: sw.IsToggled = !sw.IsToggled; break;
            case CheckBox cb: cb.IsChecked = !cb.IsChecked; break;
            default: throw new Refused($"{e.GetType().Name} does not toggle");
        }
    }, n);

    // Answers the open dialog: a button's text (or number); for a prompt any other text is typed and accepted.
    // A user waits a few seconds for a dialog that is about to open (work off the UI thread may delay it).
    public string Answer(string choice)
    {
        for (int i = 0; i < 50 && looper.Invoke(() => dialogs.Count) == 0; i++) Thread.Sleep(100);
        return AnswerNow(choice);
    }

    string AnswerNow(string choice) => Touch(_ =>
    {
        if (dialogs.Count == 0) throw new Refused("no dialog is open");
        var d = dialogs[^1];
        var i = d.Buttons.FindIndex(b => string.Equals(b, choice, StringComparison.OrdinalIgnoreCase));
        if (i < 0 && int.TryParse(choice, out var k)) i = k - 1;
        if (i < 0 && d.Prompt) { d.Input = choice; i = 0; }
        Answer(i);
    }, 0);

    void Answer(int i)
    {
        var d = dialogs[^1];
        if (i < 0 || i >= d.Buttons.Count) throw new Refused("no such button");
        d.Choose(i);
    }

    // The system back button: closes a dialog, else the top popup, else the page handles it (pops navigation).
    public string Back() => Touch(_ =>
    {
        if (dialogs.Count > 0)
        {
            dialogs[^1].Choose(-1);
            return;
        }
        var top = Layers().Last();
        if (top is Mopups.Pages.PopupPage popup)
        {
            if (!popup.SendBackButtonPressed()) MopupService.Instance.PopAsync();
        }
        else if (Window.Navigation.ModalStack.Contains(top))
        {
            if (!top.SendBackButtonPressed()) Window.Navigation.PopModalAsync();
        }
        else if (!top.SendBackButtonPressed())
            Console.WriteLine("[phone] back: the app went to the background");
    }, 0);

    public string Network(bool on, bool slow = false) => Touch(_ => Platform.Network.Switch(on, slow), 0);

    // The number of the first item on the screen whose text holds `text` (a button's label, a row's texts, ...).
    public int Find(string text)
    {
        var hit = System.Text.RegularExpressions.Regex.Matches(Screen, @"\[(\d+)\] ([^\[\n]*)")
            .FirstOrDefault(m => m.Groups[2].Value.Contains(text, StringComparison.OrdinalIgnoreCase));
        return hit != null ? int.Parse(hit.Groups[1].Value) : throw new Refused($"nothing on the screen shows \"{text}\"");
    }

    public string Tap(string text) => Tap(Find(text));

    // The number of the first item after the first text on the screen that holds `text` (a switch beside its label).
    public int Beside(string text)
    {
        var at = Screen.IndexOf(text, StringComparison.OrdinalIgnoreCase);
        var hit = at < 0 ? null : System.Text.RegularExpressions.Regex.Match(Screen[(at + text.Length)..], @"\[(\d+)\]");
        return hit?.Success == true ? int.Parse(hit.Groups[1].Value) : throw new Refused($"nothing on the screen shows \"{text}\"");
    }

    // Runs one typed touch line; returns the screen after it.
    public string Do(string line)
    {
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // N is an item's number or, instead, a text it shows (for tap, the whole rest of the line).
        int N(int i) => parts.Length <= i ? throw new Refused($"{parts[0]}: a number is missing")
            : int.TryParse(parts[i], out var v) ? v : Find(parts[0] == "tap" ? Rest(1) : parts[i]);
        string Rest(int from) => string.Join(' ', line.Trim().Split(' ', from + 1, StringSplitOptions.RemoveEmptyEntries).Skip(from));
        return parts[0].ToLowerInvariant() switch
        {
            "tap" => Tap(N(1)),
            "type" => Type(N(1), Rest(2)),
            "enter" => Enter(N(1)),
            "pick" => Pick(N(1), Rest(2)),
            "toggle" => Toggle(parts.Length > 1 && !int.TryParse(parts[1], out _) ? Beside(Rest(1)) : N(1)),
            "answer" => Answer(Rest(1)),
            "back" => Back(),
            "net" => Network(parts.Length > 1 && parts[1] != "off", parts.Length > 1 && parts[1] == "slow"),
            "wait" => Wait(parts.Length > 1 ? N(1) : 0),
            "gps" => Touch(_ => Platform.Gps.Off = parts.Length > 1 && parts[1] == "off", 0),
            "say" => Touch(_ => Android.Speech.SpeechRecognizer.Listening?.Hear(Rest(1)), 0), // into the microphone
            "screen" => Screen,
            _ => throw new Refused($"unknown touch \"{parts[0]}\"")
        };
    }

    string Wait(int seconds)
    {
        Thread.Sleep(seconds * 1000);
        WaitIdle();
        return Screen;
    }

    public void Stop() => looper.Stop();

    // A touch the screen does not take (no such item, a disabled button, ...).
    public sealed class Refused(string message) : Exception(message);

    // Animations run on the UI thread at 60 frames a second; a running animation keeps the phone busy.
    sealed class Ticker(Looper looper) : ITicker
    {
        IDispatcherTimer timer;
        public bool IsRunning => timer?.IsRunning == true;
        public bool SystemEnabled => true;
        public int MaxFps { get; set; } = 60;
        public Action Fire { get; set; }

        public void Start()
        {
            if (IsRunning) return;
            looper.Hold(1);
            timer = looper.CreateTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
            timer.Tick += (_, _) => Fire?.Invoke();
            timer.Start();
        }

        public void Stop()
        {
            if (!IsRunning) return;
            timer.Stop();
            looper.Hold(-1);
        }
    }
}
