namespace NorviTix.UserCtl;

/// <summary>
/// A channel button; its check box marks the channel's curve to be drawn over the current one.
/// </summary>
public partial class ChBtn : ContentView
{
    // Set while code changes the check box, so only the user's toggles raise CheckedChanged.
    private bool _busy;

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

    public bool IsChecked
    {
        get { return chk.IsChecked; }
        set
        {
            _busy = true;
            chk.IsChecked = value;
            _busy = false;
        }
    }

    public event EventHandler? CheckedChanged;

    public event EventHandler? Clicked;

    private void chk_CheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (_busy)
            return;
        CheckedChanged?.Invoke(this, new EventArgs());
    }

    private void btn_Clicked(object? sender, EventArgs e)
    {
        Clicked?.Invoke(this, new EventArgs());
    }
}
