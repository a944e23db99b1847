namespace NorviTix.UserCtl;

/// <summary>
/// A drop-down style button: shows the current choice, the page opens the list on Clicked.
/// </summary>
public partial class DownBtn : ContentView
{
    public DownBtn()
    {
        InitializeComponent();
    }

    public string Text
    {
        get { return btn.Text; }
        set { btn.Text = value; }
    }

    public Color BackColor
    {
        get { return btn.BackgroundColor; }
        set { btn.BackgroundColor = value; }
    }

    public event EventHandler? Clicked;

    private void btn_Clicked(object? sender, EventArgs e)
    {
        Clicked?.Invoke(this, new EventArgs());
    }
}
