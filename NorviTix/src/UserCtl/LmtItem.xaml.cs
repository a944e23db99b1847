namespace NorviTix.UserCtl;

/// <summary>
/// One limiter value (threshold, attack or release): caption, slider and a value button that
/// opens the keypad.
/// </summary>
public partial class LmtItem : ContentView
{
    private float _value;
    private bool _auto;
    // Set while code moves the slider, so only the user's moves raise ValueChanged.
    private bool _busy;

    public LmtItem()
    {
        InitializeComponent();
    }

    public string Name { get; set; } = "";

    public object Tag { get; set; }

    public string Output { get; set; } = "Out0";

    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }

    /// <summary>
    /// True while the value is computed automatically: the slider and the value button are
    /// disabled and the item is greyed out.
    /// </summary>
    public bool Auto
    {
        get { return _auto; }
        set
        {
            _auto = value;
            sld.IsEnabled = !_auto;
            btn_Val.IsEnabled = !_auto;
            grd.Opacity = _auto ? 0.4 : 1;
        }
    }

    public float MinValue
    {
        get { return (float)sld.Minimum; }
        set
        {
            _busy = true;
            if (value > sld.Maximum)
                sld.Maximum = value;
            sld.Minimum = value;
            _busy = false;
        }
    }

    public float MaxValue
    {
        get { return (float)sld.Maximum; }
        set
        {
            _busy = true;
            if (value < sld.Minimum)
                sld.Minimum = value;
            sld.Maximum = value;
            _busy = false;
        }
    }

    public float Value
    {
        get { return _value; }
        set
        {
            _value = value;
            _busy = true;
            sld.Value = value;
            _busy = false;
            ShowValue();
        }
    }

    private void ShowValue()
    {
        btn_Val.Text = _value.ToString("0.#");
    }

    /// <summary>
    /// Raised when the user moves the slider; Value already holds the new whole number.
    /// </summary>
    public event EventHandler? ValueChanged;

    /// <summary>
    /// Raised when the user taps the value.
    /// </summary>
    public event EventHandler? ValueClicked;

    private void sld_ValueChanged(object? sender, ValueChangedEventArgs e)
    {
        if (_busy)
            return;
        _value = (float)Math.Round(e.NewValue);
        ShowValue();
        ValueChanged?.Invoke(this, new EventArgs());
    }

    private void btn_Val_Clicked(object? sender, EventArgs e)
    {
        ValueClicked?.Invoke(this, new EventArgs());
    }
}
