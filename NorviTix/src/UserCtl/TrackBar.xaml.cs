namespace NorviTix.UserCtl;

public partial class TrackBar : ContentView
{
    public TrackBar()
    {
        InitializeComponent();
    }

    public float Minimum
    {
        get { return (float)sld.Minimum; }
        set
        {
            // Slider refuses a minimum above its maximum, so the maximum moves up first; XAML can
            // then set the two in either order.
            if (value > sld.Maximum)
                sld.Maximum = value;
            sld.Minimum = value;
        }
    }

    public float Maximum
    {
        get { return (float)sld.Maximum; }
        set
        {
            if (value < sld.Minimum)
                sld.Minimum = value;
            sld.Maximum = value;
        }
    }

    public float Value
    {
        get { return (float)sld.Value; }
        set
        {
            // Equal in float precision counts as no change, so a handler that writes back a value
            // it converted from this one does not start the event over again.
            if ((float)sld.Value == value)
                return;
            sld.Value = value;
        }
    }

    public Size ThumbSize { get; set; } = new Size(35, 35);

    public double TrackHeight { get; set; } = 10;

    public Color TrackColor
    {
        get { return sld.MaximumTrackColor; }
        set { sld.MaximumTrackColor = value; }
    }

    public Color ProgressColor
    {
        get { return sld.MinimumTrackColor; }
        set { sld.MinimumTrackColor = value; }
    }

    /// <summary>
    /// The scroll view that holds this bar.
    /// </summary>
    public ScrollView Slv { get; set; }

    /// <summary>
    /// Raised on every change of the value, whether moved by the user or set from code.
    /// </summary>
    public event EventHandler<EventArgs>? ValueChanged;

    private void sld_ValueChanged(object? sender, ValueChangedEventArgs e)
    {
        ValueChanged?.Invoke(this, new EventArgs());
    }
}
