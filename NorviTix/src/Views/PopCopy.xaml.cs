/*
 * Shows a popup for copying one output channel's settings to others: the user picks one source
 * channel and one or more target channels, then the popup closes with "OK" or "NO". The ChNum
 * setter builds a matching pair of checkboxes per channel, one in the source column and one in the
 * target column, so it must be set before the lists have any entries. Ticking a source unticks the
 * other sources and blocks its own channel as a target. After an "OK" result, the caller reads
 * FromChn and ToChnList, which the OK handler fills.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using NorviTix.UserCtl;
using System;
using System.Collections.Generic;

namespace NorviTix.Views;

public partial class PopCopy : Popup
{
    private string _fromchn = "";
    private List<string> _toList = new List<string>();
    private int _chNum = 8;
    public PopCopy()
    {
        InitializeComponent();

        AppCommon.SetAndroidDisplay();
        Microsoft.Maui.Devices.DisplayInfo displayInfo = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo;
        // Display sizes are in pixels, so dividing by density gives device-independent units; for
        // example, 1920 px at density 2 gives 960, and the popup then takes a third of that, 320,
        // at full height.
        double width = displayInfo.Width / displayInfo.Density;
        double height = displayInfo.Height / displayInfo.Density;

        this.Size = new Microsoft.Maui.Graphics.Size((float)width / 3, (float)height);
    }
    public string FromChn
    {
        get
        {
            return _fromchn;
        }
    }
    public Page ParentPage { get; set; } = null;
    public List<string> ToChnList
    {
        get
        {
            return _toList;
        }
    }
    public int ChNum
    {
        get { return _chNum; }
        // Each set appends new checkboxes for channels 0 to value-1 to both columns.
        set
        {
            _chNum = value;
            for (int i = 0; i < _chNum; i++)
            {
                // Channel ids are zero-based ("Out0"), while titles are one-based. Titles pad
                // one-digit numbers with two spaces ("OUT  1") and drop the spaces from 10 up
                // ("OUT10").
                string chn = "Out" + i.ToString();
                string title = string.Format("OUT  {0}", i + 1);
                if (i + 1 >= 10)
                {
                    title = string.Format("OUT{0}", i + 1);
                }

                CheckBoxEx fromChk = new CheckBoxEx();
                fromChk.Text = title;
                fromChk.Channel = chn;
                // Only source boxes get the handler, so ticking a target never changes the other
                // boxes.
                fromChk.CheckedChanged += chk_CheckedChanged;
                fromChk.HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center;

                vls_from.Children.Add(fromChk);
                CheckBoxEx toChk = new CheckBoxEx();
                toChk.Text = title;
                toChk.Channel = chn;
                toChk.HorizontalOptions = Microsoft.Maui.Controls.LayoutOptions.Center;

                vls_to.Children.Add(toChk);
            }
        }
    }

    private void chk_CheckedChanged(object? sender, EventArgs e)
    {
        // Ticking a source unticks and disables the target with the same channel and enables every
        // other target. Unticking a source re-enables all targets.
        CheckBoxEx chk = (CheckBoxEx)sender;
        foreach (Microsoft.Maui.IView obj in vls_to.Children)
        {
            if (obj is CheckBoxEx)
            {
                CheckBoxEx toChk = (CheckBoxEx)obj;
                if (chk.IsChecked)
                {
                    if (toChk.Channel == chk.Channel)
                    {
                        toChk.IsChecked = false;
                    }
                    if (chk.Channel == toChk.Channel)
                    {
                        toChk.Enable = false;
                    }
                    else
                    {
                        toChk.Enable = true;
                    }
                }
                else
                {
                    toChk.Enable = true;
                }
            }
        }
        // Unticking every other source keeps at most one source ticked by the user.
        foreach (var obj in vls_from.Children)
        {
            if (obj is CheckBoxEx)
            {
                CheckBoxEx otherChk = (CheckBoxEx)obj;
                if (otherChk.Channel != chk.Channel)
                {
                    otherChk.IsChecked = false;
                }
            }
        }
    }

    private async void btn_Close_Clicked(object sender, EventArgs e)
    {
        await this.CloseAsync("NO");
    }

    private async void btn_Ok_Clicked(object sender, EventArgs e)
    {
        // The results are reset on each press, and again when the notice is shown, so a refused
        // press leaves nothing behind.
        _fromchn = "";
        _toList.Clear();
        // The first ticked source in column order is taken.
        foreach (Microsoft.Maui.IView obj in vls_from.Children)
        {
            if (obj is CheckBoxEx)
            {
                CheckBoxEx chk = (CheckBoxEx)obj;
                if (chk.IsChecked)
                {
                    _fromchn = chk.Channel;
                    break;
                }
            }
        }
        foreach (Microsoft.Maui.IView obj in vls_to.Children)
        {
            if (obj is CheckBoxEx)
            {
                CheckBoxEx chk = (CheckBoxEx)obj;
                if (chk.IsChecked)
                {
                    // Targets are collected in column order.
                    _toList.Add(chk.Channel);
                }
            }
        }

        // Both a source and at least one target are required before the popup closes with "OK".
        if (_fromchn == "" || _toList.Count == 0)
        {
            var toast = Toast.Make("Please select the copy source channel and target channel.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14);
            _fromchn = "";
            _toList.Clear();
            await toast.Show();

            return;
        }
        await this.CloseAsync("OK");
    }
}
