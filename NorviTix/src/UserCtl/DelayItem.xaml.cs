/*
 * A delay value in milliseconds is kept in step with a slider and a text label, and can be edited
 * by dragging the slider or by pressing plus and minus buttons. Every write to Value goes through
 * SetVal, which moves the slider and rewrites the label in the chosen unit. User edits also raise
 * ValueChanged. Holding a button starts a repeating timer, and its ticks keep stepping the value
 * in the direction stored in _cbtn, speeding up after one second.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using System;
using System.ComponentModel;
using Microsoft.Maui.Controls.Shapes;

namespace NorviTix.UserCtl;

public partial class DelayItem : ContentView
{
    /// <summary>
    /// Upper bound in ms for Value; the buttons and the timer clamp to it, and the slider's range
    /// is derived from it.
    /// </summary>
    private float _maxValue = 20f;
    private float _value;
    private string _unit = "mm";
    private string _output = "Out0";
    /// <summary>
    /// Amount in ms added or removed on each button press and on each timer tick.
    /// </summary>
    private float _step = 0.021f;
    public float MaxValue
    {
        get { return _maxValue; }
        set
        {
            _maxValue = value;
            // The slider works in tenths of a millimetre, so its maximum is the converted length
            // times 10; Value is clamped afterwards so a lowered maximum does not leave it out of
            // range.
            tBar.Maximum = AppCommon.MsToMm(_maxValue) * 10;
            if (Value > _maxValue)
            {
                Value = _maxValue;
            }
        }
    }
    /// <summary>
    /// 控件滑块的值
    /// </summary>
    [Description("控件滑块的值"), Category("附加属性")]
    public float Value
    {
        get
        {
            return _value;
        }
        set
        {
            // Each assignment, including those from the slider and the timer, pushes the value
            // back to the slider and the label; ValueChanged is not raised here.
            _value = value;
            SetVal();
        }
    }
    public string Unit
    {
        get { return _unit; }
        set
        {
            _unit = value;
            SetVal();
        }
    }
    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }
    public string Output
    {
        get
        {
            return _output;
        }

        set
        {
            _output = value;
        }
    }
    public ScrollView Slv
    {
        get
        {
            return tBar.Slv;
        }

        set
        {
            tBar.Slv = value;
        }
    }
    private void SetVal()
    {
        tBar.Value = AppCommon.MsToMm(Value) * 10;

        string strVal = "";
        // An unrecognised unit leaves strVal empty, so the label shows only the unit text.
        switch (_unit)
        {
            case "ms":
                strVal = Value.ToString("0.000");
                break;
            case "mm":
                strVal = AppCommon.MsToMm(Value).ToString("0.0");
                break;
            case "inch":
                strVal = AppCommon.MsToOther(Value, "in").ToString("0.00");
                break;
        }
        lbl_Value.Text = strVal + _unit;
    }
    public DelayItem()
    {
        InitializeComponent();
        _tm = new TimerEx();
        _tm.Interval = 150;
        _tm.AutoReset = true;
        _tm.Elapsed += _tm_Elapsed;
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        if (bd == null)
        {
            return;
        }
        // The border takes half the control's height, with corners of half its own height, giving
        // fully rounded ends; for example, a height of 40 gives a border 20 high with radius 10.
        bd.HeightRequest = height / 2;
        float radius = (float)bd.HeightRequest / 2;
        bd.StrokeShape = new RoundRectangle
        {
            CornerRadius = new CornerRadius(radius, radius, radius, radius)
        };
    }
    public event EventHandler<EventArgs> ValueChanged;
    private void tBar_ValueChanged(object sender, EventArgs e)
    {
        // Dividing by 10 undoes the tenths scaling before the value is converted back to ms.
        Value = AppCommon.MmtoMs(tBar.Value / 10f);
        ValueChanged?.Invoke(this, new EventArgs());
    }

    private void btn_Add_TouchDown(object sender, Point e)
    {
        float val = _value + _step;
        if (val > _maxValue)
        {
            val = _maxValue;
        }
        Value = val;
        ValueChanged?.Invoke(this, new EventArgs());
        // _cbtn records the held direction (1 up, -1 down) for the timer ticks, and mouseDownTime
        // starts the hold clock used to speed them up.
        _cbtn = 1;
        mouseDownTime = DateTime.Now;

        _tm.Enabled = true;
    }

    private void btn_Add_TouchCancel(object sender, Point e)
    {
        _tm.Enabled = false;
        // Resets the repeat rate for the next hold, undoing the 20 ms rate a long hold may have
        // set; the first hold after construction uses 150 ms instead.
        _tm.Interval = 200;
        _cbtn = 0;
    }
    private void btn_Red_TouchDown(object sender, Point e)
    {
        float val = _value - _step;
        if (val < 0)
        {
            val = 0;
        }
        Value = val;
        ValueChanged?.Invoke(this, new EventArgs());
        _cbtn = -1;
        mouseDownTime = DateTime.Now;

        _tm.Enabled = true;

    }
    private void btn_Red_TouchCancel(object sender, Point e)
    {
        _tm.Enabled = false;
        _tm.Interval = 200;
        _cbtn = 0;
    }
    internal DateTime mouseDownTime;
    private TimerEx _tm;
    internal int _cbtn;
    private void _tm_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // The step runs through the control's Dispatcher so the slider and label are updated on
        // the UI thread.
        Dispatcher.Dispatch(() =>
        {
            // A tick still queued when the button is released does nothing.
            if (_cbtn == 0) return;
            TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - mouseDownTime.Ticks);
            // After a hold longer than one second, ticks repeat every 20 ms.
            if (ts.TotalMilliseconds > 1000)
            {
                _tm.Interval = 20;
            }
            float vt = _value;
            if (_cbtn == 1)
            {
                vt = _value + _step;
                if (vt > _maxValue)
                {
                    vt = _maxValue;
                }
            }
            else if (_cbtn == -1)
            {
                vt = _value - _step;
                if (vt < 0)
                {
                    vt = 0;
                }
            }
            // At a bound the clamped value equals the current one, so no update or event fires
            // while the button stays held.
            if (vt != _value)
            {
                Value = vt;
                ValueChanged?.Invoke(this, e);
            }
        });
    }
}
