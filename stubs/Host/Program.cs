// Stand-in for Android and MAUI's platform layer: starts the app as the platform does, then reads one
// command a line from standard input, delivers it as the screen would, and prints the screen after each.
//
//   Host [--data DIR]      app-data folder: --data, else $NORVITIX_DATA, else ~/.norvitix/appdata
//   screen | tap NAME | press NAME | release NAME | type NAME TEXT | slide NAME VALUE
//   touch NAME down|move|up X Y (device units, relative to the view) | back | outside | wait MS | quit
//   amp volt N (hundredths of a volt) | amp limit CH STATE | amp leave [N] (after N more frames) | amp show
// Each command is echoed ("> tap btn_Cnnt"), the app is let run until idle, then the screen is printed:
// "page: A > B", "title: ...", one line per visible element "NAME Kind value", each open popup
// ("popup: Type", its elements indented), the last toasts ("toast: TEXT"). Blank lines and lines
// starting with # are skipped; the host ends at end of input, on quit, or when the app quits ("app quit").
using System.Globalization;
using System.Reflection;
using System.Threading.Channels;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;

namespace Host;

static class Program
{
    static int Main(string[] args)
    {
        string data = Environment.GetEnvironmentVariable("NORVITIX_DATA");
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--data") data = args[i + 1];
        if (string.IsNullOrEmpty(data))
            data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".norvitix", "appdata");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        // Exceptions on other threads end the process, as on the device; say so first.
        AppDomain.CurrentDomain.UnhandledException += (s, e) => { Console.WriteLine("UNHANDLED: " + e.ExceptionObject); Console.Out.Flush(); };
        var loop = new MainLoop();
        var session = new Session(loop, Path.GetFullPath(data));
        loop.Run(session.RunAsync);
        Console.Out.Flush();
        return 0;
    }
}

sealed partial class Session
{
    const double W = 1280, H = 800;
    readonly MainLoop _loop;
    readonly string _data;
    readonly List<Popup> _popups = new();
    readonly List<string> _toasts = new();
    IMauiContext _ctx;
    Shell _shell;

    public Session(MainLoop loop, string data) { _loop = loop; _data = data; }

    public async Task RunAsync()
    {
        Install();
        Start();
        await Pump();

        var lines = Channel.CreateUnbounded<string>();
        var reader = new Thread(() =>
        {
            for (string l; (l = Console.In.ReadLine()) != null;) lines.Writer.TryWrite(l);
            lines.Writer.TryComplete();
        }) { IsBackground = true };
        reader.Start();

        while (await lines.Reader.WaitToReadAsync())
        {
            if (!lines.Reader.TryRead(out var line)) continue;
            line = line.Trim();
            if (line == "" || line.StartsWith('#')) continue;
            Console.WriteLine("> " + line);
            if (line == "quit") return;
            try { await Command(line); }
            catch (Exception e) { Console.WriteLine("UNHANDLED: " + e); }
            await Pump();
            Console.Write(Print());
            if (AppStub.QuitRequested)
            {
                Console.WriteLine("app quit");
                return;
            }
        }
    }

    /// <summary>What Android and MAUI's platform layer supply before the app starts.</summary>
    void Install()
    {
        DispatcherProvider.SetCurrent(new LoopDispatcherProvider(_loop));
#pragma warning disable CS0612
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontSizes());
#pragma warning restore CS0612
        SetCurrent(typeof(DeviceDisplay), new TabletDisplay());
        SetCurrent(typeof(FileSystem), new AppFiles(_data));
        SetCurrent(typeof(AppInfo), new AppDetails());
        Android.App.Application.Context.Resources.DisplayMetrics.Density = (float)TabletDisplay.Density;
        Microsoft.Maui.ApplicationModel.AndroidPlatform.Activity = new Android.App.Activity();

        Popup.Opened += p => OnLoop(() => _popups.Add(p));
        Popup.Dismissed += p => OnLoop(() => _popups.Remove(p));
        Toast.Shown += t => OnLoop(() =>
        {
            _toasts.Add(t);
            if (_toasts.Count > 3) _toasts.RemoveAt(0);
        });
        InstallAmp();
    }

    void OnLoop(Action a)
    {
        if (_loop.IsOnLoop) a(); else _loop.Post(a);
    }

    // Essentials' static SetCurrent(impl) is not public; the platform layer is what calls it.
    static void SetCurrent(Type t, object impl) =>
        t.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, new[] { impl });

    /// <summary>Starts the app as the platform does: app, window, and the Shell's first page.</summary>
    void Start()
    {
        var app = NorviTix.MauiProgram.CreateMauiApp();
        var iapp = app.Services.GetRequiredService<IApplication>();
        _ctx = new MauiContext(app.Services);
        var ah = new AppStub();
        ah.SetMauiContext(_ctx);
        iapp.Handler = ah;
        var window = (Window)iapp.CreateWindow(new ActivationState(_ctx));
        var wh = new ElementStub<IWindow>();
        wh.SetMauiContext(_ctx);
        window.Handler = wh;
        _shell = (Shell)window.Page;
        ((IShellContentController)_shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
    }

    Page CurrentPage => _shell?.CurrentPage;

    /// <summary>
    /// Lets dispatched work, timers, async continuations and the radio run until the app is idle: 50 ms
    /// with no Bluetooth work, no frame waiting to go out on a live link, and at most one loop item
    /// (loop work alone is waited for ~2 s at most, Bluetooth work ~5 s). A frame waits while the app
    /// sits out the reply timeout of one whose reply was lost when the link dropped.
    /// </summary>
    async Task Settle()
    {
        for (int i = 0; i < 100; i++)
        {
            long n = _loop.Executed, r = Android.Bluetooth.BluetoothAdapter.Runs;
            await Task.Delay(50);
            bool radio = r != Android.Bluetooth.BluetoothAdapter.Runs || Android.Bluetooth.BluetoothAdapter.Busy
                || (SgDev.BleOpt.Ble?.IsConnected == true && !SgDev.BleOpt.DataList.IsEmpty);
            if (!radio && (_loop.Executed - n <= 1 || i >= 40)) return;
        }
    }

    /// <summary>Settles, gives new views handlers and lays out the shown page and popups, until nothing changes.</summary>
    async Task Pump()
    {
        for (int round = 0; round < 8; round++)
        {
            await Settle();
            int added = LayoutAll();
            if (added == 0 && round > 0) break;
        }
    }

    int LayoutAll()
    {
        int added = 0;
        if (CurrentPage is Page page)
        {
            added += Attach(page);
            page.Measure(W, H);
            page.Arrange(new Rect(0, 0, W, H));
        }
        foreach (var p in _popups.ToList())
        {
            added += Attach(p);
            double w = p.Size.Width > 0 ? p.Size.Width : W, h = p.Size.Height > 0 ? p.Size.Height : H;
            p.Measure(w, h);
            p.Arrange(new Rect((W - w) / 2, (H - h) / 2, w, h));
        }
        return added;
    }

    /// <summary>Gives every view without a handler one: GraphicsViews the Android view stand-in, the rest a layout-only one.</summary>
    int Attach(Element root)
    {
        int n = 0;
        void Walk(IVisualTreeElement e)
        {
            if (e is IView v && v.Handler == null)
            {
                IViewHandler h = e is IGraphicsView ? new GraphicsStub() : new ViewStub();
                h.SetMauiContext(_ctx);
                v.Handler = h;
                n++;
            }
            foreach (var c in e.GetVisualChildren()) Walk(c);
        }
        Walk(root);
        return n;
    }

    string Print()
    {
        // The Shell's stack starts with null for its root page.
        var root = ((IShellContentController)_shell.CurrentItem.CurrentItem.CurrentItem).Page;
        var stack = _shell.Navigation.NavigationStack.Select(p => (p ?? root)?.GetType().Name);
        return Screen.Print(CurrentPage, _popups, stack.ToList(), _toasts);
    }
}
