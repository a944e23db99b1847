namespace NorviTix.UserCtl;

/// <summary>
/// One output's row: its title and a horizontally scrolling strip of items.
/// </summary>
public partial class ChCnt : ContentView
{
    public ChCnt()
    {
        InitializeComponent();
    }

    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }

    public HorizontalStackLayout Hsl
    {
        get { return hsl; }
    }

    public void AddItem(View item)
    {
        hsl.Children.Add(item);
    }

    /// <summary>
    /// Returns the item whose Name (LmtItem) or StyleId equals name, or null.
    /// </summary>
    public View FindView(string name)
    {
        foreach (var child in hsl.Children)
        {
            if (child is LmtItem lmt && lmt.Name == name)
                return lmt;
            if (child is View v && v.StyleId == name)
                return v;
        }
        return null;
    }

    /// <summary>
    /// Moves the strip to x without animation, e.g. to follow another row.
    /// </summary>
    public void SetSrollTo(double x)
    {
        slv.ScrollToAsync(x, 0, false);
    }

    public event EventHandler<ScrolledEventArgs>? OnScrolled;

    private void slv_Scrolled(object? sender, ScrolledEventArgs e)
    {
        OnScrolled?.Invoke(this, e);
    }
}
