/*
 * A gain slider control that keeps a float value in display units, mirrors it ×100 onto the
 * integer slider tBar, and shows it in lbl_Value either rounded with a unit or as a percentage of
 * the range. The speaker icon on btn_Mute is picked from the value's band while unmuted, and
 * btn_Bp toggles a bypass flag. Both the Value setter and tBar_ValueChanged refresh the label and
 * icon, but only the slider handler raises ValueChanged. MinValue, MaxValue, Places and Unit are
 * read when Value is drawn, so they should be set before Value.
 */
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using System.ComponentModel;


namespace NorviTix.UserCtl;

public partial class GainItem : ContentView
{
    /// <summary>
    /// Held in display units; the slider stores it ×100 as an int, giving a step of 0.01 (e.g.
    /// -12.5 is stored as -1250).
    /// </summary>
    private float _value;
    /// <summary>
    /// These defaults are not pushed to tBar by themselves; only the MaxValue and MinValue setters
    /// write the slider bounds.
    /// </summary>
    private float _maxValue = 6;
    private float _minValue = -60;
    private string _unit = "";
    private byte _mute;
    /// <summary>
    /// 0 means unmuted; any nonzero value shows the "ismute" image.
    /// </summary>
    private byte _bypass;
    private int _places;
    private string _channel = "Out0";
    private bool _showPecText;//百分比显示

    public float MaxValue
    {
        get
        {
            return _maxValue;
        }
        set
        {
            _maxValue = value;
            // A maximum of 6 becomes a slider maximum of 600.
            tBar.Maximum = Convert.ToInt32(_maxValue * 100);
            // The clamp goes through the Value setter, so the slider, label and icon are redrawn
            // too.
            if (Value > _maxValue)
                Value = _maxValue;
        }
    }

    [Description("最小值")]
    [Category("附加属性")]
    public float MinValue
    {
        get
        {
            return _minValue;
        }
        set
        {
            _minValue = value;
            tBar.Minimum = Convert.ToInt32(_minValue * 100);
            if (Value < _minValue)
                Value = _minValue;
        }
    }

    [Description("控件滑块的值")]
    [Category("附加属性")]
    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            _value = value;
            tBar.Value = Convert.ToInt32(_value * 100);
            if (_showPecText)
            {
                string getStr;
                // With min -60, max 6 and value -27, this gives (33 / 66) × 100 = 50, shown as
                // "50%".
                float percent = ((_value - _minValue) / (_maxValue - _minValue)) * 100;
                getStr = percent.ToString("0") + "%";
                lbl_Value.Text = getStr;
            }
            else
            {
                float getV = (float)Math.Round(_value, _places);
                string getStr = getV.ToString() + _unit;
                // Rounding a small negative such as -0.04 to one place gives negative zero, whose
                // text keeps a minus sign; these checks rewrite it as plain zero.
                if (getStr == "-0" + _unit) getStr = "0" + _unit;
                if (getStr == "-0.0" + _unit) getStr = "0.0" + _unit;
                lbl_Value.Text = getStr;
            }
            // Icon bands: exactly min → spk0, above min up to -40 → spk1, above -40 up to -20 →
            // spk2, above -20 up to max → spk3. A value outside every band leaves the icon
            // unchanged.
            if (_mute == 0)
            {
                if (_value == _minValue)
                {
                    btn_Mute.Source = "spk0";
                }
                else if (_value <= -40 && _value > _minValue)
                {
                    btn_Mute.Source = "spk1";
                }
                else if (_value > -40 && _value <= -20)
                {
                    btn_Mute.Source = "spk2";
                }
                else if (_value > -20 && _value <= MaxValue)
                {
                    btn_Mute.Source = "spk3";
                }
            }
        }
    }

    public short DevValue
    {
        get
        {
            // The value -12.34 becomes -1234; Convert.ToInt16 throws OverflowException outside
            // roughly ±327.67.
            return Convert.ToInt16(_value * 100);
        }
        set
        {
            Value = value / 100.0f;
        }
    }

    public bool ShowPecText
    {
        get 
        { 
            return _showPecText; 
        }
        set 
        {
            // The label keeps its old format until Value is next set or the slider moves.
            _showPecText = value; 
        }
    }

    public byte Mute
    {
        get { return _mute; }
        set
        {
            _mute = value;
            if (_mute == 0)
            {
                if (_value == _minValue)
                {
                    btn_Mute.Source = "spk0";
                }
                else if (_value <= -40 && _value > _minValue)
                {
                    btn_Mute.Source = "spk1";
                }
                else if (_value > -40 && _value <= -20)
                {
                    btn_Mute.Source = "spk2";
                }
                else if (_value > -20 && _value <= MaxValue)
                {
                    btn_Mute.Source = "spk3";
                }
                return;
            }
            btn_Mute.Source = ImageSource.FromFile("ismute");
        }
    }

    public byte Bypass
    {
        get { return _bypass; }
        set
        {
            _bypass = value;
            // Bypass 1 shows red "OFF"; any other value shows white "ON".
            btn_Bp.Text = _bypass == 1 ? "OFF" : "ON";
            btn_Bp.TextColor = _bypass == 1 ? Colors.Red : Colors.White;
        }
    }

    public virtual int Places
    {
        get { return _places; }
        set
        {
            // Negative counts are ignored. Places is passed to Math.Round, which throws for more
            // than 15 digits.
            if (value < 0)
                return;
            _places = value;
        }
    }

    public string Unit
    {
        get { return _unit; }
        set { _unit = value; }
    }

    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }

    public string Channel
    {
        get { return _channel; }
        set { _channel = value; }
    }

    public ScrollView Slv
    {
        get { return tBar.Slv; }
        set { tBar.Slv = value; }
    }

    public bool BpShow
    {
        get { return btn_Bp.IsVisible; }
        set
        {
            btn_Bp.IsVisible = value;
            // Only one of the bypass and mute buttons is visible at a time.
            btn_Mute.IsVisible = !btn_Bp.IsVisible;
        }
    }

    public bool ShowLine
    {
        get { return bv_Line.IsVisible; }
        set { bv_Line.IsVisible = value; }
    }

    public event EventHandler? MuteClicked;
    public event EventHandler<EventArgs>? ValueChanged;
    public event EventHandler? BypssClicked;


    public GainItem()
	{
		InitializeComponent();
	}


    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (bd == null)
            return;
        // This gives a pill shape: a height of 40 gives bd 20 and a corner radius of 10.
        bd.HeightRequest = height / 2;
        float rad = (float)bd.HeightRequest / 2;
        bd.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
        {
            CornerRadius = new CornerRadius(rad, rad, rad, rad)
        };
    }

    private void btn_Mute_Pressed(object sender, EventArgs e)
    {
        // Only a Mute of exactly 1 turns into 0; 0 or any other value becomes 1.
        if (Mute == 1)
            Mute = 0;
        else
            Mute = 1;
        // The event is raised after Mute has changed, so handlers read the new state.
        MuteClicked?.Invoke(this,new EventArgs());
    }

    private void tBar_ValueChanged(object sender, EventArgs e)
    {
        // A slider value of -1234 with one place gives -12.3. This writes the field directly
        // rather than through the Value setter, so tBar is not written back.
        _value = (float)Math.Round(tBar.Value / 100f, _places);
        if (_mute == 0)
        {
            if (_value == _minValue)
            {
                btn_Mute.Source = "spk0";
            }
            // These are separate ifs rather than else-ifs, but the bands do not overlap, so the
            // icon matches the setter's choice.
            if (_value <= -40 && _value > _minValue)
            {
                btn_Mute.Source = "spk1";
            }
            if (_value > -40 && _value <= -20)
            {
                btn_Mute.Source = "spk2";
            }
            if (_value > -20 && _value <= MaxValue)
            {
                btn_Mute.Source = "spk3";
            }
        }

        if (!_showPecText)
        {
            // _value was already rounded to Places above, so no second rounding is needed.
            string getStr = _value.ToString() + _unit;
            if (getStr == "-0" + _unit) getStr = "0" + _unit;
            if (getStr == "-0.0" + _unit) getStr = "0.0" + _unit;
            lbl_Value.Text = getStr;
        }
        else
        {
            string getStr;
            float percent = ((_value - _minValue) / (_maxValue - _minValue)) * 100;
            getStr = percent.ToString("0") + "%";
            lbl_Value.Text = getStr;
        }
        // The event is raised only for slider changes, not when code sets Value.
        ValueChanged?.Invoke(this, new EventArgs());
    }

    private void btn_Bp_Pressed(object sender, EventArgs e)
    {
        if (Bypass == 1)
            Bypass = 0;
        else
            Bypass = 1;
        // The event is raised after Bypass has changed, so handlers see the new label and state.
        BypssClicked?.Invoke(this,new EventArgs());
    }

}
