namespace NorviTix.UserCtl;

/// <summary>
/// A limiter light: the led turns red while the output's limiter is working.
/// </summary>
public partial class LmtSta : ContentView
{
    private byte _state;

    public LmtSta()
    {
        InitializeComponent();
    }

    public string Name { get; set; } = "";

    public string Output { get; set; } = "Out0";

    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }

    /// <summary>
    /// 0 is off; any other value lights the led.
    /// </summary>
    public byte State
    {
        get { return _state; }
        set
        {
            _state = value;
            led.Color = _state != 0 ? Colors.Red : Color.FromRgb(126, 126, 126);
        }
    }
}
