namespace NorviTix.UserCtl;

/// <summary>
/// A check box with a caption, tagged with a channel key.
/// </summary>
public partial class CheckBoxEx : ContentView
{
    // Set while code changes the box: only the user's toggles raise CheckedChanged, so a handler
    // that unticks other boxes does not run again for each of them.
    private bool _busy;

    public CheckBoxEx()
    {
        InitializeComponent();
    }

    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }

    public string Channel { get; set; } = "Out0";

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

    public bool Enable
    {
        get { return chk.IsEnabled; }
        set
        {
            chk.IsEnabled = value;
            lbl_Text.Opacity = value ? 1 : 0.4;
        }
    }

    public event EventHandler? CheckedChanged;

    private void chk_CheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        if (_busy)
            return;
        CheckedChanged?.Invoke(this, new EventArgs());
    }
}
