/*
 * Provides a two-way toggle for choosing phase 0 or phase 180. Pressing either button sets Phase,
 * which restyles both buttons and labels so the chosen side is highlighted and the other greyed
 * out, then raises ValueChanged.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace NorviTix.UserCtl;

public partial class PhaseItem : ContentView
{
    /// <summary>
    /// Zero means the phase 0 side is selected; the setter treats any nonzero value as 180.
    /// </summary>
    private byte _phase;

    /// <summary>
    /// Only stored and returned here; it has no effect on the display.
    /// </summary>
    private string _output = "Out0";

    public PhaseItem()
    {
        InitializeComponent();
    }

    public string Text
    {
        get => lbl_Text.Text; set => lbl_Text.Text = value;
    }

    public byte Phase
    {
        get => _phase;
        set
        {
            // Setting Phase from code restyles the view but raises no event, because only the
            // button handlers fire ValueChanged.
            _phase = value;
            if (_phase == 0)
            {
                btn_Phase0.Source = "phase0";
                btn_Phase180.Source = "phase180dis";
                btn_Phase0.Background = Colors.White;
                btn_Phase180.Background = Color.FromRgb(64, 64, 64);

                lbl_Text0.Background = Colors.Red;
                lbl_Text0.TextColor = Colors.White;
                lbl_Text180.Background = Color.FromRgb(103, 103, 103);
                lbl_Text180.TextColor = Color.FromRgb(169, 169, 169);
            }
            else
            {
                btn_Phase0.Source = "phase0dis";
                btn_Phase180.Source = "phase180";
                btn_Phase180.Background = Colors.White;
                btn_Phase0.Background = Color.FromRgb(64, 64, 64);

                lbl_Text0.Background = Color.FromRgb(103, 103, 103);
                lbl_Text180.Background = Colors.Red;
                lbl_Text180.TextColor = Colors.White;
                lbl_Text0.TextColor = Color.FromRgb(169, 169, 169);
            }
        }
    }

    public string Output { get => _output; set => _output = value; }

    public event EventHandler<EventArgs> ValueChanged;

    private void btn_Phase0_Pressed(object sender, EventArgs e)
    {
        Phase = 0;
        // Phase is updated before the event, so handlers read the new value.
        ValueChanged?.Invoke(this, e);
    }

    private void btn_Phase180_Pressed(object sender, EventArgs e)
    {
        Phase = 1;
        ValueChanged?.Invoke(this, e);
    }
}
