namespace NorviTix.UserCtl;

/// <summary>
/// A value between a minus and a plus button; tapping the value lets the page open a keypad.
/// </summary>
public partial class UpdText : ContentView
{
    private float _value;
    private float _minValue;
    private float _maxValue = 100;
    private int _places;
    private float _step = 1;

    public UpdText()
    {
        InitializeComponent();
        ShowValue();
    }

    /// <summary>
    /// Kept inside MinValue..MaxValue. Setting it from code raises no event.
    /// </summary>
    public float Value
    {
        get { return _value; }
        set
        {
            _value = Math.Clamp(value, _minValue, Math.Max(_minValue, _maxValue));
            ShowValue();
        }
    }

    public float MinValue
    {
        get { return _minValue; }
        set
        {
            _minValue = value;
            Value = _value;
        }
    }

    public float MaxValue
    {
        get { return _maxValue; }
        set
        {
            _maxValue = value;
            Value = _value;
        }
    }

    /// <summary>
    /// Decimal places shown (and kept when stepping).
    /// </summary>
    public int Places
    {
        get { return _places; }
        set
        {
            if (value < 0)
                return;
            _places = value;
            ShowValue();
        }
    }

    public float Step
    {
        get { return _step; }
        set { _step = value; }
    }

    private void ShowValue()
    {
        btn_Val.Text = _value.ToString("F" + _places);
    }

    /// <summary>
    /// Raised when the user steps the value with - or +.
    /// </summary>
    public event EventHandler? ValueChanged;

    public event EventHandler? ValueClicked;

    private void StepBy(float delta)
    {
        Value = (float)Math.Round(_value + delta, _places);
        ValueChanged?.Invoke(this, new EventArgs());
    }

    private void btn_Dec_Clicked(object? sender, EventArgs e)
    {
        StepBy(-_step);
    }

    private void btn_Add_Clicked(object? sender, EventArgs e)
    {
        StepBy(_step);
    }

    private void btn_Val_Clicked(object? sender, EventArgs e)
    {
        ValueClicked?.Invoke(this, new EventArgs());
    }
}
