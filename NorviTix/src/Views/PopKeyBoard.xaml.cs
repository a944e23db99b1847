using System.Globalization;
using CommunityToolkit.Maui.Views;

namespace NorviTix.Views;

/// <summary>
/// Number pad. It opens showing Value; the first digit typed replaces it. OK clamps the typed
/// number into MinValue..MaxValue, rounds it to Places decimals, stores it in Value and raises
/// ValueChanged; Cancel closes without a change.
/// </summary>
public partial class PopKeyBoard : Popup
{
    private float _value;
    private int _places;
    private string _text = "";
    // True while the pad still shows the initial value, which the first key replaces.
    private bool _fresh = true;

    public PopKeyBoard()
    {
        InitializeComponent();

        var info = DeviceDisplay.Current.MainDisplayInfo;
        Size = new Size(info.Width / info.Density / 3, info.Height / info.Density * 0.8);
        ShowValue();
    }

    public event EventHandler ValueChanged;

    public float MinValue { get; set; }
    public float MaxValue { get; set; }
    public string OptType { get; set; }
    public IView TriView { get; set; }

    /// <summary>Not clamped when set: callers set the limits in any order.</summary>
    public float Value
    {
        get { return _value; }
        set { _value = value; ShowValue(); }
    }

    public int Places
    {
        get { return _places; }
        set { _places = Math.Clamp(value, 0, 6); ShowValue(); }
    }

    private void ShowValue()
    {
        if (_fresh)
            _text = _value.ToString("F" + _places, CultureInfo.InvariantCulture);
        lbl_Value.Text = _text;
    }

    /// <summary>Any key but the sign starts a fresh entry from empty.</summary>
    private void Edit(Func<string, string> change)
    {
        if (_fresh)
        {
            _fresh = false;
            _text = "";
        }
        _text = change(_text);
        lbl_Value.Text = _text;
    }

    private void key_Clicked(object sender, EventArgs e)
    {
        string digit = ((Button)sender).Text;
        Edit(t => t.Length < 10 ? t + digit : t);
    }

    private void btn_Dot_Clicked(object sender, EventArgs e)
    {
        Edit(t => t.Contains('.') ? t : (t.TrimStart('-') == "" ? t + "0." : t + "."));
    }

    private void btn_Sign_Clicked(object sender, EventArgs e)
    {
        _fresh = false;
        _text = _text.StartsWith('-') ? _text.Substring(1) : "-" + _text;
        lbl_Value.Text = _text;
    }

    private void btn_Del_Clicked(object sender, EventArgs e)
    {
        Edit(t => t.Length > 0 ? t.Substring(0, t.Length - 1) : t);
    }

    private void btn_Clr_Clicked(object sender, EventArgs e)
    {
        Edit(t => "");
    }

    private void btn_Cancel_Clicked(object sender, EventArgs e)
    {
        Close(null);
    }

    private void btn_Ok_Clicked(object sender, EventArgs e)
    {
        if (!float.TryParse(_text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            v = _value;
        // Rounded first, so the limits hold exactly.
        v = (float)Math.Round(v, _places);
        _value = Math.Clamp(v, Math.Min(MinValue, MaxValue), Math.Max(MinValue, MaxValue));
        ValueChanged?.Invoke(this, EventArgs.Empty);
        Close(_value);
    }
}
