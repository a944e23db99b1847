/*
 * Shows one delay slider per channel, converts between the stored delay and the slider value, and
 * writes slider edits back to the shared delay table. Edits are not passed on at once:
 * item_ValueChanged stores the new time and arms _tmSend with the row's output key, and
 * _tmSend_Elapsed later turns that key into a channel byte and passes the table entry to
 * ChDelaySet. A unit button opens a popup list whose choice is kept in _unit and pushed to every
 * row. InitilCtr must complete before RefreshPage updates anything.
 */
using CommunityToolkit.Maui.Views;
using System.Collections.ObjectModel;
using System.Timers;

namespace NorviTix.Views;

public partial class Pg008 : ContentView,IVew
{
    /// <summary>
    /// 控制间隔发送时钟
    /// </summary>
    private UserCtl.TimerEx _tmSend;
    /// <summary>
    /// Built on the first unit button press and reused for every later popup.
    /// </summary>
    private ObservableCollection<object> _unitList = null;
    private bool _isIniti = false;
    /** 界面单位 **/
    private string _unit = "mm";
	public Pg008()
	{
		InitializeComponent();

        // Delay changes are debounced. Each slider change re-enables this timer, which sends the
        // channel that changed last.
        _tmSend = new UserCtl.TimerEx();
        // Milliseconds; _tmSend_Elapsed disables the timer itself, so AutoReset does not lead to
        // repeated sends of one change.
        _tmSend.Interval = 150;
        _tmSend.AutoReset = true;
        _tmSend.Elapsed += _tmSend_Elapsed;
    }

    /// <summary>
    /// 界面初始化
    /// </summary>
    public async void InitilCtr()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Rebuild only when the row count differs from the channel count; on this early return
            // the lines after the await still reveal the list and set _isIniti.
            if (vsl.Children.Count == SgDev.CSysMess.Dm.ChGainList.Count)
            {
                return;
            }
            _isIniti = false;
            vsl.Children.Clear();
            for (int i = 0; i < SgDev.CSysMess.Dm.ChGainList.Count; i++)
            {
                var ctl = new UserCtl.DelayItem()
                {
                    Slv = slv,
                };
                var output = "Out" + i.ToString();
                var txt = "OUT " + (i + 1).ToString();
                ctl.HeightRequest = 85;
                ctl.MaximumHeightRequest = 100;
                // The slider works in stored units divided by 100, so a maximum of 20 matches a
                // stored time of 2000.
                ctl.MaxValue = 20;
                // Stored time is in hundredths of a slider step: a stored 250 shows as 2.5.
                ctl.Value = SgDev.CSysMess.Dm.DelayList[output].Time / 100F;
                ctl.Margin = new Thickness(0, 6, 0, 6);
                ctl.Text = txt;
                ctl.Output = output;
                // Rows show the unit last picked from the unit list.
                ctl.Unit = _unit;
                ctl.ValueChanged += item_ValueChanged;
                vsl.Children.Add(ctl);
                // Gives the UI a moment between rows while the list fills.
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
    /// 切换界面时自动刷新数据
    /// </summary>
    public async void RefreshPage()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if(!_isIniti)
            {
                return;
            }
            foreach(var item in vsl.Children)
            {
                if(item is UserCtl.DelayItem)
                {
                    var ctl = item as UserCtl.DelayItem;
                    // Same scaling as in InitilCtr, so a refreshed row matches a freshly built
                    // one.
                    ctl.Value = SgDev.CSysMess.Dm.DelayList[ctl.Output].Time / 100F;
                }
            }
            await Task.Delay(1);
            return;
        });
    }

    /// <summary>
    /// 通道延时改变事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void item_ValueChanged(object? sender, EventArgs e)
    {
        var ctl = sender as UserCtl.DelayItem;
        // Reverse of the load scaling: 2.5 becomes 250; the cast drops any fraction, so 2.567
        // gives 256.
        SgDev.CSysMess.Dm.DelayList[ctl.Output].Time = (UInt16)(ctl.Value * 100);
        // Only one output key is held, so a change still waiting for another channel is sent
        // first.
        if (_tmSend.Enabled && _tmSend.Output != ctl.Output) _tmSend_Elapsed(_tmSend, null);
        _tmSend.Output = ctl.Output;
        _tmSend.Enabled = true;

    }

    /// <summary>
    /// 延时发送
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _tmSend_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // Switching off here lets item_ValueChanged see that no change is waiting.
        _tmSend.Enabled = false;
        // The key Out7 gives channel byte 7.
        byte ch = byte.Parse(_tmSend.Output.Replace("Out", ""));

        byte[]? buf = null;
        SgDev.AmFunBuild.ChDelaySet(SgDev.CSysMess.Dm.DevInfo.ProId, 0, ch, SgDev.CSysMess.Dm.DelayList[_tmSend.Output], true, ref buf);
    }

    /// <summary>
    /// 单位切换
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btn_Unit_Clicked(object sender, EventArgs e)
    {
        if (_unitList == null)
        {
            _unitList = new()
            {
                new Modes.LstItem() { Text = "mm", Idx = 0 },
                new Modes.LstItem() { Text = "ms", Idx = 0 },
                new Modes.LstItem() { Text = "inch", Idx = 0 },
            };
        }
        var dis = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo;
        // Pixel width divided by density gives device-independent units; at 1080 pixels and
        // density 2.75 that is about 392.7, so the popup is about 98 wide and 153 high.
        var mw = dis.Width / dis.Density;
        var ctl = new PopMem()
        {
            Size = new Microsoft.Maui.Graphics.Size((float)mw / 4, 153),
        };
        ctl.SelectedItemChanged += unit_SelectedItemChanged;
        ctl.ItemList = _unitList;
        Application.Current.MainPage.ShowPopupAsync(ctl);
    }

    private void unit_SelectedItemChanged(object? sender, SelectedChangedEventArgs e)
    {
        // The chosen Text becomes the unit for the existing rows and for rows built later by
        // InitilCtr.
        _unit = (e.SelectedItem as Modes.LstItem).Text;
        foreach (var item in vsl.Children)
        {
            if (item is UserCtl.DelayItem ctl)
            {
                ctl.Unit = _unit;
            }
        }
    }
}
