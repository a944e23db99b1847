/*
 * Builds one phase row per output channel on the main thread, keeps each row's phase in step with
 * the shared channel gain table, and writes edits back. InitilCtr must finish before RefreshPage
 * does anything, because _isIniti gates the refresh. A row's ValueChanged stores the new phase in
 * the table and hands that channel's entry to ChGainSet.
 */
using CommunityToolkit.Maui.Views;
using System;
using System.Threading.Tasks;

namespace NorviTix.Views;

public partial class Pg007 : ContentView,IVew
{
    /// <summary>
    /// False while rows are being rebuilt, so RefreshPage leaves a half-built list alone.
    /// </summary>
    bool _isIniti = false;
    public Pg007()
    {
        InitializeComponent();
    }

    public async void InitilCtr()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            //增益
            var chNum = SgDev.CSysMess.Dm.LimitList.Count;

            // Rows are rebuilt only when the channel count changes; on this early return the code
            // after the await still hides the progress ring, shows the list and sets _isIniti.
            if (vsllmt.Children.Count == chNum)
            {
                return;
            }
            _isIniti = false;

            vsllmt.Children.Clear();
            for (int i = 0; i < chNum; i++)
            {
                var output = "Out" + i.ToString();
                var txt = "OUT " + (i + 1).ToString();
                var item = new UserCtl.PhaseItem()
                {
                    HeightRequest = 90,
                    Phase = SgDev.CSysMess.Dm.ChGainList[output].Phase,
                    Output = output,
                    Text = txt,
                };
                item.ValueChanged += item_ValueChanged;
                vsllmt.Children.Add(item);
                // Yields between rows, so the list fills in step by step rather than in one block.
                await Task.Delay(10);
            }

            return;
        });

        pbar.IsRunning = false;
        pbar.IsVisible = false;
        slv.IsVisible = true;
        _isIniti = true;
    }

    /// <summary>
    /// 刷新所有控件的数据
    /// </summary>
    public async void RefreshPage()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (!_isIniti)
            {
                return;
            }
            foreach (var item in vsllmt.Children)
            {
                if (item is UserCtl.PhaseItem)
                {
                    var ctl = (UserCtl.PhaseItem)item;
                    // Each row finds its table entry through the Output key it was given when
                    // built.
                    ctl.Phase = SgDev.CSysMess.Dm.ChGainList[ctl.Output].Phase;
                }
            }
            await Task.Delay(1);

            return;
        });
    }

    /// <summary>
    /// 数据改变发送协议
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void item_ValueChanged(object? sender, EventArgs e)
    {
        var ctl = sender as UserCtl.PhaseItem;

        // The table is updated before the channel entry is handed to ChGainSet, so the call works
        // from the new phase.
        SgDev.CSysMess.Dm.ChGainList[ctl.Output].Phase = ctl.Phase;

        // Keys have the form Out plus a zero-based index, so Out3 gives channel byte 3, while that
        // row's label reads OUT 4.
        var ch = byte.Parse(ctl.Output.Replace("Out", ""));
        byte[]? buf = null;
        SgDev.AmFunBuild.ChGainSet(SgDev.CSysMess.Dm.DevInfo.ProId, 0, ch, SgDev.CSysMess.Dm.ChGainList[ctl.Output], true, ref buf);
    }
}
