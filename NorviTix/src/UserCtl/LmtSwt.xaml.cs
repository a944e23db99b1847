namespace NorviTix.UserCtl;

/// <summary>
/// The limiter's automatic switch: one button that shows and toggles AUTO / MANUAL.
/// </summary>
public partial class LmtSwt : ContentView
{
    private bool _auto = true;

    public LmtSwt()
    {
        InitializeComponent();
    }

    public bool Auto
    {
        get { return _auto; }
        set
        {
            _auto = value;
            btn_Swt.Text = _auto ? "AUTO" : "MANUAL";
            btn_Swt.Background = _auto ? Color.FromRgb(65, 139, 248) : Color.FromRgb(42, 42, 42);
        }
    }

    /// <summary>
    /// Raised when the user presses the switch, after Auto has flipped.
    /// </summary>
    public event EventHandler? SwitchChanged;

    private void btn_Swt_Clicked(object? sender, EventArgs e)
    {
        Auto = !_auto;
        SwitchChanged?.Invoke(this, new EventArgs());
    }
}
