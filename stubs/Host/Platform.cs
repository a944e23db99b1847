// Stand-in for Android and MAUI's platform layer: the device's display, app-data folder and app info,
// and the handlers that stand where the platform's native views would be.
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Primitives;

namespace Host;

/// <summary>A landscape tablet: 2560x1600 pixels at density 2, so 1280x800 device units.</summary>
sealed class TabletDisplay : IDeviceDisplay
{
    public const double Density = 2;
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo { get; } =
        new DisplayInfo(2560, 1600, Density, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60);
    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

sealed class AppFiles : IFileSystem
{
    readonly string _data;
    public AppFiles(string data) { _data = data; Directory.CreateDirectory(data); }
    public string AppDataDirectory => _data;
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "norvitix-cache")).FullName;
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}

sealed class AppDetails : IAppInfo
{
    readonly Version _v = typeof(NorviTix.App).Assembly.GetName().Version ?? new Version(1, 0, 0);
    public string PackageName => "com.norvitix.app";
    public string Name => "NorviTix";
    public string VersionString => _v.ToString(3);
    public Version Version => _v;
    public string BuildString => _v.Revision < 0 ? "0" : _v.Revision.ToString();
    public void ShowSettingsUI() { }
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>A do-nothing handler that only carries the MauiContext (for the Window).</summary>
sealed class ElementStub<T> : ElementHandler<T, object> where T : class, IElement
{
    public ElementStub() : base(new PropertyMapper<T, ElementStub<T>>()) { }
    protected override object CreatePlatformElement() => new();
}

/// <summary>The Application's handler: Application.Quit() ends the host.</summary>
sealed class AppStub : ElementHandler<IApplication, object>
{
    public static bool QuitRequested;
    public AppStub() : base(new PropertyMapper<IApplication, AppStub>(),
        new CommandMapper<IApplication, AppStub> { ["Terminate"] = (h, v, a) => QuitRequested = true }) { }
    protected override object CreatePlatformElement() => new();
}

/// <summary>Measures and arranges a view as the platform's container views do: through MAUI's cross-platform layout.</summary>
static class Measuring
{
    public static Size Desired(IView v, double wc, double hc, Size own)
    {
        double w = Dimension.IsExplicitSet(v.Width) ? v.Width : own.Width;
        double h = Dimension.IsExplicitSet(v.Height) ? v.Height : own.Height;
        if (Dimension.IsExplicitSet(v.MinimumWidth)) w = Math.Max(w, v.MinimumWidth);
        if (Dimension.IsExplicitSet(v.MinimumHeight)) h = Math.Max(h, v.MinimumHeight);
        w = Math.Min(w, v.MaximumWidth);
        h = Math.Min(h, v.MaximumHeight);
        return new Size(Math.Min(w, wc), Math.Min(h, hc));
    }
}

sealed class ViewStub : ViewHandler<IView, object>
{
    public ViewStub() : base(new PropertyMapper<IView, ViewStub>()) { }
    protected override object CreatePlatformView() => new();

    public override Size GetDesiredSize(double wc, double hc)
    {
        var v = VirtualView;
        double Fit(double want) => double.IsInfinity(wc) ? want : Math.Min(wc, want);
        Size own = v switch
        {
            ICrossPlatformLayout l => l.CrossPlatformMeasure(wc, hc),
            ILabel lb => new Size(Fit((lb.Text?.Length ?? 0) * 8), 20),
            IButton => new Size(Fit(120), 44),
            ITextInput => new Size(Fit(200), 40),
            ISlider => new Size(Fit(200), 40),
            ICheckBox or ISwitch => new Size(40, 40),
            _ => Size.Zero,
        };
        return Measuring.Desired(v, wc, hc, own);
    }

    public override void PlatformArrange(Rect frame)
    {
        if (VirtualView is ICrossPlatformLayout l)
            l.CrossPlatformArrange(new Rect(0, 0, frame.Width, frame.Height));
    }
}

/// <summary>
/// A GraphicsView's handler: its platform view is the Android View stand-in, so a TouchGraphicsView attaches
/// its touch listener to it and the host delivers finger touches through DispatchTouchEvent.
/// </summary>
sealed class GraphicsStub : ViewHandler<IGraphicsView, Android.Views.View>
{
    public GraphicsStub() : base(new PropertyMapper<IGraphicsView, GraphicsStub>()) { }
    protected override Android.Views.View CreatePlatformView() => new();

    // Like an Android view without its own size: it takes the room it is offered.
    public override Size GetDesiredSize(double wc, double hc) =>
        Measuring.Desired(VirtualView, wc, hc, new Size(double.IsInfinity(wc) ? 0 : wc, double.IsInfinity(hc) ? 0 : hc));

    public override void PlatformArrange(Rect frame) { }
}

#pragma warning disable CS0612 // named sizes are obsolete, yet the app's XAML uses them
/// <summary>Named font sizes (FontSize="Large" in XAML), which only the platform knows.</summary>
sealed class FontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 12,
        NamedSize.Medium => 16,
        NamedSize.Large => 20,
        NamedSize.Body => 14,
        NamedSize.Header => 48,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}
