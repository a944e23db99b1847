/*
 * Shows one preset file's name and time and re-raises each of its three button taps as its own
 * event, with this item as the sender, so a handler can tell the file apart.
 */
namespace NorviTix.UserCtl;

/// <summary>
/// One preset file on the tablet: its name and time, with Load, View and Delete buttons.
/// </summary>
public partial class PstItem : ContentView
{
    public PstItem()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Nothing in this control reads the path; handlers get it back from the sender of the events.
    /// </summary>
    public string Path { get; set; } = "";

    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }

    public string CreateTime
    {
        get { return lbl_Time.Text; }
        set { lbl_Time.Text = value; }
    }

    public event EventHandler? LoadClicked;

    public event EventHandler? ViewClicked;

    public event EventHandler? DelClicked;

    private void btn_Load_Clicked(object? sender, EventArgs e)
    {
        LoadClicked?.Invoke(this, new EventArgs());
    }

    private void btn_View_Clicked(object? sender, EventArgs e)
    {
        ViewClicked?.Invoke(this, new EventArgs());
    }

    private void btn_Del_Clicked(object? sender, EventArgs e)
    {
        DelClicked?.Invoke(this, new EventArgs());
    }
}
