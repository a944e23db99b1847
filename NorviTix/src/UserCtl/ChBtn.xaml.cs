/*
 * Wraps a button and a check box and re-raises their events with this control as the sender, so
 * one handler can serve many buttons and read Channel and IsChecked from the sender.
 */
namespace NorviTix.UserCtl;

/// <summary>
/// A channel button; its check box marks the channel's curve to be drawn over the current one.
/// </summary>
public partial class ChBtn : ContentView
{
    public ChBtn()
    {
        InitializeComponent();
    }

    public string Text
    {
        get { return btn.Text; }
        set { btn.Text = value; }
    }

    public string Channel { get; set; } = "Out0";

    public Color ChkColor
    {
        get { return chk.Color; }
        set { chk.Color = value; }
    }

    public bool ChkIsVisible
    {
        get { return chk.IsVisible; }
        set { chk.IsVisible = value; }
    }

    public Color BackColor
    {
        get { return btn.BackgroundColor; }
        set { btn.BackgroundColor = value; }
    }

    public Color TextColor
    {
        get { return btn.TextColor; }
        set { btn.TextColor = value; }
    }

    /// <summary>
    /// There is no setter, so the box changes only through the inner check box, and every such
    /// change raises CheckedChanged.
    /// </summary>
    public bool IsChecked
    {
        get { return chk.IsChecked; }
    }

    public event EventHandler? CheckedChanged;

    public event EventHandler? Clicked;

    private void chk_CheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        CheckedChanged?.Invoke(this, new EventArgs());
    }

    private void btn_Clicked(object? sender, EventArgs e)
    {
        Clicked?.Invoke(this, new EventArgs());
    }
}
