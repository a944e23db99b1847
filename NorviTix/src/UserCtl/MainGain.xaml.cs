/*
 * A MAUI content view for one gain channel: a slider (tBar), a text label for the value, a mute
 * icon button and a bypass button. The float Value is kept on tBar as a whole number of
 * hundredths. The Value setter pushes it to tBar and the label. tBar_ValueChanged reads it back,
 * rounds it to Places, refreshes the label and the mute icon, and raises ValueChanged. The mute
 * and bypass handlers flip their byte state through the properties and then raise their events.
 * Unit, Places and ShowPecText affect the label only at the next value update.
 */
using System;
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using SgDev;

namespace NorviTix.UserCtl;

public partial class MainGain : ContentView
{
    /// <summary>
    /// Upper bound in display units; tBar holds it times 100, so the default 6 becomes a slider
    /// maximum of 600.
    /// </summary>
    private float _maxValue = 6f;

    private float _minValue = -60f;

    /// <summary>
    /// 控件的值
    /// </summary>
    private float _value = 0f;

    /// <summary>
    /// 单位
    /// </summary>
    private string _unit = "";

    /// <summary>
    /// 静音
    /// </summary>
    private byte _mute = 0;

    /// <summary>
    /// 比遍
    /// </summary>
    private byte _bypass = 0;

    /// <summary>
    /// 保留小数位数
    /// </summary>
    private int _places = 0;

    /// <summary>
    /// 是否显示百分比
    /// </summary>
    private bool _showPecText = false;
    
    /// <summary>
    /// 通道号
    /// </summary>
    private string _channel = "Out0";

    #region 获取属性

    /// <summary>
    /// 最大值
    /// </summary>
    public float MaxValue
    {
        get { return _maxValue; }
        set
        {
            _maxValue = value;
            // The maximum is written to tBar before any clamping, so the slider range already
            // includes a Value that was pulled down to the new maximum.
            tBar.Maximum = Convert.ToInt32(_maxValue * 100);
            if (Value > _maxValue)
            {
                // This goes through the Value setter, so the slider, the label and the mute icon
                // are all refreshed to the clamped value.
                Value = _maxValue;
            }
        }
    }

    /// <summary>
    /// 最小值
    /// </summary>
    [Description("最小值")]
    [Category("附加属性")]
    public float MinValue
    {
        get { return _minValue; }
        set
        {
            _minValue = value;
            tBar.Minimum = Convert.ToInt32(_minValue * 100);
            if (Value < _minValue)
            {
                Value = _minValue;
            }
        }
    }

    /// <summary>
    /// 返回控件滑块的值
    /// </summary>
    [Description("控件滑块的值")]
    [Category("附加属性")]
    public float Value
    {
        get { return _value; }
        set
        {
            _value = value;
            tBar.Value = Convert.ToInt32(_value * 100);
            if (_showPecText)
            {
                // The value as a share of the range. For example, with the range -60..6 and a
                // value of -27, this gives (33/66)*100 = 50, shown as "50%".
                var pecvalue = ((_value - _minValue) / (_maxValue - _minValue)) * 100;
                var strpecvalue = pecvalue.ToString("0") + "%";
                lbl_Value.Text = strpecvalue;
            }
            else
            {
                // Rounds only the displayed text; _value itself keeps full precision. For example,
                // -12.345 with Places 1 is shown as "-12.3" plus the unit.
                var chvalue = (float)Math.Round(_value, _places);
                var stxt = chvalue.ToString() + _unit;
                // Rounding a small negative number such as -0.4 with 0 places gives negative zero,
                // which prints as "-0". This check and the next one rewrite it as a plain zero.
                if (stxt == "-0" + _unit)
                {
                    stxt = "0" + _unit;
                }

                if (stxt == "-0.0" + _unit)
                {
                    stxt = "0.0" + _unit;
                }

                lbl_Value.Text = stxt;
            }

            // Picks the speaker icon by value band. While muted, the icon stays as set by Mute.
            // With the default range -60..6, every value above the minimum falls in the spk1 band.
            if (_mute == 0)
            {
                if (_value == _minValue)
                {
                    btn_Mute.Source = "spk0";
                }

                if (_value <= 20f && _value > _minValue)
                {
                    btn_Mute.Source = "spk1";
                }

                if (_value > 20 && _value <= 60)
                {
                    btn_Mute.Source = "spk2";
                }

                if (_value > 60 && _value <= MaxValue)
                {
                    btn_Mute.Source = "spk3";
                }
            }
        }
    }
    
    /// <summary>
    /// 用于保存到文件
    /// </summary>
    public short DevValue
    {
        // The value in hundredths, as a short. For example, -12.5 becomes -1250. Values outside
        // -327.68..327.67 make Convert.ToInt16 throw.
        get { return Convert.ToInt16(_value * 100); }
        // Divides by 100f so that a stored -1250 comes back as -12.5 and passes through the full
        // Value setter.
        set { Value = value / 100f; }
    }

    /// <summary>
    /// 显示百分比
    /// </summary>
    public bool ShowPecText
    {
        get { return _showPecText; }
        set { _showPecText = value; }
    }

    /// <summary>
    /// 静音
    /// </summary>
    public byte Mute
    {
        get { return _mute; }
        set
        {
             // Any nonzero byte counts as muted and shows the "ismute" image. Zero restores the
             // band icon for the current value.
             _mute = value;
            if (_mute == 0)
            {
                if (_value == _minValue)
                {
                    btn_Mute.Source = "spk0";
                }

                if (_value <= 20f && _value > _minValue)
                {
                    btn_Mute.Source = "spk1";
                }

                if (_value > 20 && _value <= 60)
                {
                    btn_Mute.Source = "spk2";
                }

                if (_value > 60 && _value <= MaxValue)
                {
                    btn_Mute.Source = "spk3";
                }
            }
            else
            {
                btn_Mute.Source = ImageSource.FromFile("ismute");
            }
        }
    }

    /// <summary>
    /// Bypass
    /// </summary>
    public byte Bypass
    {
        get { return _bypass; }
        set
        {
            _bypass = value;
            // A value of 1 means bypassed and is shown as red "OFF". Every other byte value shows
            // white "ON".
            btn_Bp.Text = _bypass == 1 ? "OFF" : "ON";
            btn_Bp.TextColor = _bypass == 1 ? Colors.Red : Colors.White;
        }
    }

    /// <summary>
    /// 保留小数位数
    /// </summary>
    public virtual int Places
    {
        get { return _places; }
        set
        {
            // Negative place counts are ignored so that the earlier count stays in use.
            if (value < 0)
            {
                return;
            }

            _places = value;
        }
    }

    /// <summary>
    /// 控件单位
    /// </summary>
    public string Unit
    {
        get { return _unit; }
        set { _unit = value; }
    }

    /// <summary>
    /// 设置或获取lbl_Text文本
    /// </summary>
    public string Text
    {
        get { return lbl_Text.Text; }
        set { lbl_Text.Text = value; }
    }
    
    
    /// <summary>
    /// 通道号
    /// </summary>
    public string Channel
    {
        get { return _channel; }
        set { _channel = value; }
    }

    /// <summary>
    /// 给当前的Slider分配一个滚动控件
    /// </summary>
    public ScrollView Slv
    {
        get { return tBar.Slv; }
        set { tBar.Slv = value; }
    }

    /// <summary>
    /// Bypass显示
    /// </summary>
    public bool BpShow
    {
        get { return btn_Bp.IsVisible; }
        set
        {
            btn_Bp.IsVisible = value;
            // The bypass and mute buttons share one spot: showing one of them hides the other.
            btn_Mute.IsVisible = !btn_Bp.IsVisible;
        }
    }

    public bool ShowLine
    {
        get { return bv_Line.IsVisible; }
        set { bv_Line.IsVisible = value; }
    }

    #endregion

    #region 事件

    public MainGain()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 第一个尺寸
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (bd == null)
        {
            return;
        }

        // Makes the border half the view's height with fully rounded ends. For example, a height
        // of 80 gives a border height of 40 and a corner radius of 20.
        bd.HeightRequest = height / 2;
        var radius = (float)bd.HeightRequest / 2;
        bd.StrokeShape = new RoundRectangle
        {
            CornerRadius = new CornerRadius(radius, radius, radius, radius),
        };
    }

    /// <summary>
    /// 静音按钮事件
    /// </summary>
    public event EventHandler MuteClicked;

    /// <summary>
    /// Any Mute value other than 1, including values other than 0, toggles to 1. The property
    /// setter updates the icon before MuteClicked fires.
    /// </summary>
    private void btn_Mute_Pressed(object sender, EventArgs e)
    {
        if (Mute == 1)
        {
            Mute = 0;
        }
        else
        {
            Mute = 1;
        }

        MuteClicked?.Invoke(this, new EventArgs());
    }


    /// <summary>
    /// 数值改变事件
    /// </summary>
    public event EventHandler<EventArgs> ValueChanged;

    private void tBar_ValueChanged(object sender, EventArgs e)
    {
        // Converts slider hundredths back to units and stores them rounded. For example, a slider
        // value of -1234 with Places 1 stores -12.3, so Value and DevValue return the rounded
        // figure after a drag.
        _value = (float)Math.Round(tBar.Value / 100f, _places);
        if (_mute == 0)
        {
            if (_value == _minValue)
            {
                btn_Mute.Source = "spk0";
            }

            if (_value <= 20f && _value > _minValue)
            {
                btn_Mute.Source = "spk1";
            }

            if (_value > 20 && _value <= 60)
            {
                btn_Mute.Source = "spk2";
            }

            if (_value > 60 && _value <= MaxValue)
            {
                btn_Mute.Source = "spk3";
            }
        }

        if (_showPecText == false)
        {
            // No extra rounding is needed here because _value has already been rounded to Places
            // above.
            var stxt = _value.ToString() + _unit;
            if (stxt == "-0" + _unit)
            {
                stxt = "0" + _unit;
            }

            if (stxt == "-0.0" + _unit)
            {
                stxt = "0.0" + _unit;
            }

            lbl_Value.Text = stxt;
        }
        else
        {
            // Same percentage formula as the Value setter, computed from the rounded _value.
            var pecvalue = ((_value - _minValue) / (_maxValue - _minValue) * 100).ToString("0");
            var strpecvalue = pecvalue + "%";
            lbl_Value.Text = strpecvalue;
        }

        // Raised when the slider moves; setting Value in code moves tBar too, so it can raise it as well.
        ValueChanged?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Bypass按钮事件
    /// </summary>
    public event EventHandler BypssClicked;

    /// <summary>
    /// Mirrors the mute toggle: 1 goes to 0, and anything else goes to 1. The Bypass setter
    /// restyles the button before BypssClicked is raised.
    /// </summary>
    private void btn_Bp_Pressed(object sender, EventArgs e)
    {
        if (Bypass == 1)
        {
            Bypass = 0;
        }
        else
        {
            Bypass = 1;
        }

        BypssClicked?.Invoke(this, new EventArgs());
    }


    #endregion
}
