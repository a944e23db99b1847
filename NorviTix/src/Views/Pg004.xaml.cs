/*
 * Builds and drives a limiter settings page with one group of threshold, attack and release items
 * per output in SgDev.CSysMess.Dm.LimitList, plus a row of status indicators. Edits land in that
 * shared LimitList before they are sent. Slider edits start a 150 ms timer that sends the entry
 * once. Popup keyboard edits send it at once. While auto mode is on, a threshold change also
 * derives attack and release from the output's HpList Fc. Incoming data with command id 0x1f01
 * updates the status row from LmtStaList.
 */
using CommunityToolkit.Maui.Views;


namespace NorviTix.Views;

public partial class Pg004 : ContentView, IVew
{
    
    /// <summary>
    /// One-shot send delay: item_ValueChanged stores the output key in Output and enables it, and
    /// tm_Elapsed disables it before sending.
    /// </summary>
    private UserCtl.TimerEx _tm;
    /// <summary>
    /// Mirrors the auto switch; true until btn_Swt_SwitchChanged changes it, and it decides whether
    /// a threshold edit also rewrites attack and release.
    /// </summary>
    private bool _auto = true;
    /// <summary>
    /// Maps output keys "Out0", "Out1", ... to their control groups, so handlers can reach a
    /// group's items by the names Out{n}_Thd, Out{n}_Atk and Out{n}_Rel.
    /// </summary>
    private Dictionary<string, UserCtl.ChCnt> _chlist=new Dictionary<string,UserCtl.ChCnt> ();
    private bool _isRead;
    /// <summary>
    /// False while controls are being rebuilt, so RefreshPage does nothing until InitilCtr has
    /// finished.
    /// </summary>
    private bool _isIniti;
    public Pg004()
	{
		InitializeComponent();
        _tm=new UserCtl.TimerEx ();
        _tm.Interval = 150;
        _tm.AutoReset = true;
        _tm.Elapsed += tm_Elapsed;
        // Subscribes to a static device event, so onDataReceived checks visibility itself before
        // updating anything.
        SgDev.BleOpt.DataReceived += onDataReceived;

    }
    public async void InitilCtr()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            //重新建立結構
            int numOut = SgDev.CSysMess.Dm.LimitList.Count;
            // The return only exits the lambda, so the progress bar is still hidden and _isIniti
            // still set below when the output count has not changed.
            if (vsllmt.Children.Count == numOut) return;
            //修改成員後重新讀取參數
            _isIniti = false;
            var maindisplayInfo = DeviceDisplay.Current.MainDisplayInfo;
            double width = maindisplayInfo.Width / maindisplayInfo.Density;
            // Item width in device-independent units: a 1200 px wide display at density 1 gives
            // (1200 / 1.2 - 200) / 3 ≈ 266.7 per item.
            double wt = (width / 1.2f - 200) / 3;
            //清除
            grdst.ColumnDefinitions.Clear();
            grdst.Children.Clear();
            vsllmt.Children.Clear();
            _chlist.Clear();
            for (int i = 0; i < numOut; i++)
            {
                // Keys are zero-based ("Out0") while labels are one-based ("OUT 1"), and the
                // status label drops the space ("OUT1").
                string output = "Out" + i.ToString();
                if (!_chlist.ContainsKey(output))
                {
                    string text = "OUT " + (i + 1).ToString();
                    UserCtl.ChCnt Ctrl = new UserCtl.ChCnt();
                    Ctrl.StyleId = output;
                    if (!_chlist.ContainsKey(output)) 
                        _chlist.Add(output, Ctrl);
                    /*============================*/
                    UserCtl.LmtItem thd = new UserCtl.LmtItem();
                    thd.Name = output + "_Thd";
                    thd.Tag = "Thd";
                    thd.WidthRequest = wt;
                    thd.HeightRequest = 85;
                    // Threshold is never in auto mode; only attack and release follow the switch.
                    thd.Auto = false;
                    thd.Margin = new Thickness(0, 20, 0, 20);
                    thd.Output = output;
                    thd.Text = "Threshold";
                    thd.MinValue = -60;
                    thd.MaxValue = 6;
                    thd.ValueChanged += item_ValueChanged;
                    thd.ValueClicked += onValueClicked;
                    Ctrl.AddItem(thd);
                    /*============================*/
                    UserCtl.LmtItem attack = new UserCtl.LmtItem();
                    attack.Name = output + "_Atk";
                    attack.Tag = "Atk";
                    attack.WidthRequest = wt;
                    attack.HeightRequest = 85;
                    attack.Auto = true;
                    attack.Margin = new Thickness(40, 20, 0, 20);
                    attack.Output = output;
                    attack.Text = "Attack";
                    attack.MinValue = 0;
                    attack.MaxValue = 200;
                    attack.ValueClicked += onValueClicked;
                    attack.ValueChanged += item_ValueChanged;
                    Ctrl.AddItem(attack);
                    /*============================*/
                    UserCtl.LmtItem release = new UserCtl.LmtItem();
                    release.Name = output + "_Rel";
                    release.Tag = "Rel";
                    release.WidthRequest = wt;
                    release.HeightRequest = 85;
                    release.Auto = true;
                    release.Margin = new Thickness(40, 20, 0, 20);
                    release.Output = output;
                    release.Text = "Release";
                    release.MinValue = 0;
                    release.MaxValue = 990;
                    release.ValueClicked += onValueClicked;
                    release.ValueChanged += item_ValueChanged;
                    Ctrl.AddItem(release);
                    /*============================*/
                    thd.Value = SgDev.CSysMess.Dm.LimitList[output].Thrd;
                    // LimitList stores attack in tenths, so a stored 50 shows as 5.0, and every
                    // write multiplies by 10 to match.
                    attack.Value = SgDev.CSysMess.Dm.LimitList[output].Attack/10f;
                    release.Value = SgDev.CSysMess.Dm.LimitList[output].Release;
                    /*============================*/
                    Ctrl.Text = text;
                    vsllmt.Children.Add(Ctrl);
                    /*============================*/
                    grdst.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    UserCtl.LmtSta sta = new UserCtl.LmtSta();
                    sta.Name = "sta_" + output;
                    sta.Text = text.Replace(" ", "");
                    sta.Output = output;
                    sta.Margin = new Thickness(0, 5, 0, 5);
                    sta.State = 0;
                    sta.VerticalOptions = LayoutOptions.Fill;
                    // Status indicator i sits in column i, one equal-width star column per output.
                    grdst.SetColumn(sta, i);
                    grdst.Children.Add(sta);
                    // Yields between outputs so the main thread can render each group as it is
                    // added.
                    await Task.Delay(10);
                }
            }
        });
        this.pbar.IsRunning=false;
        this.pbar.IsVisible = false;
        this.grd.IsVisible = true;
        _isIniti = true;
    }
    public async void RefreshPage()
    {
        // Ignored until InitilCtr has built the groups, because FindView would otherwise find
        // nothing to update.
        if (!_isIniti) return;
        //進行設定
        foreach (string output in _chlist.Keys)
        {
            UserCtl.ChCnt Ctrl = _chlist[output];
            ((Ctrl.FindView(output + "_Atk")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[output].Attack / 10f;
            ((Ctrl.FindView(output + "_Rel")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[output].Release;
            ((Ctrl.FindView(output + "_Thd")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[output].Thrd;
            // Yields after each output so a long list does not block the page in one pass.
            await Task.Delay(1);
        }
    }
    /// <summary>
    /// 調整極限值(聲響)
    /// </summary>
    private void onValueClicked(object? sender, EventArgs e)
    {
        UserCtl.LmtItem item = sender as UserCtl.LmtItem;
        // The keyboard gets the item's range and current value with no decimal places, and its
        // OptType (the item's Tag) selects the branch in keyValueChanged.
        PopKeyBoard keyBoard = new PopKeyBoard();
        keyBoard.Places = 0;
        keyBoard.TriView = item;
        keyBoard.OptType = item.Tag.ToString();
        keyBoard.MaxValue = item.MaxValue;
        keyBoard.MinValue = item.MinValue;
        keyBoard.Value = item.Value;
        keyBoard.Places = 0;
        keyBoard.ValueChanged += keyValueChanged;
        Microsoft.Maui.Controls.Application.Current.MainPage.ShowPopupAsync(keyBoard);
    }
    /// <summary>
    /// 取得鍵盤輸入
    /// </summary>
    private void keyValueChanged(object? sender, EventArgs e)
    {
        PopKeyBoard keyBoard = sender as PopKeyBoard;
        UserCtl.LmtItem target = keyBoard.TriView as UserCtl.LmtItem;
        // Each branch updates the tapped item and its LimitList entry; unlike the slider path, the
        // entry is then sent at once without the timer.
        switch (keyBoard.OptType)
        {
            case "Thd":
                target.Value = keyBoard.Value;
                SgDev.CSysMess.Dm.LimitList[target.Output].Thrd = (short)keyBoard.Value;
                if (_auto == true)
                {
                    //自動設定
                    double x = 560 * Math.Pow(SgDev.CSysMess.Dm.HpList[target.Output].Fc, -1.042);
                    short count = short.Parse(x.ToString("0"));
                    if (count < 1) count = 1;
                    SgDev.CSysMess.Dm.LimitList[target.Output].Attack = (short)(count * 10);
                    SgDev.CSysMess.Dm.LimitList[target.Output].Release = (short)(16 * count);

                    UserCtl.ChCnt Ctrl = _chlist[target.Output];
                    ((Ctrl.FindView(target.Output + "_Atk")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[target.Output].Attack / 10f;
                    ((Ctrl.FindView(target.Output + "_Rel")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[target.Output].Release;
                }
                break;
            case "Atk":
                target.Value = keyBoard.Value;
                SgDev.CSysMess.Dm.LimitList[target.Output].Attack = (short)(keyBoard.Value*10);
                break;
            case "Rel":
                target.Value = keyBoard.Value;
                SgDev.CSysMess.Dm.LimitList[target.Output].Release = (short)keyBoard.Value;
                break;
        }
        byte[] bw = null;
        // The output key's number is the command index, so "Out3" sends index 3.
        byte com = byte.Parse(target.Output.Replace("Out",""));
        SgDev.AmFunBuild.LimitSet(SgDev.CSysMess.Dm.DevInfo.ProId, 0, com, SgDev.CSysMess.Dm.LimitList[target.Output], true,ref bw);
    }
    /*============================*/
    private void item_ValueChanged(object? sender, EventArgs e)
    {
        UserCtl.LmtItem item = (UserCtl.LmtItem)sender;
        // mms[0] is the output key taken from a name such as "Out2_Atk".
        string[] mms = item.Name.Split('_');
        // Item type is chosen by substring of the name, so any name without "Thd" or "Atk" is
        // treated as release.
        if (item.Name.Contains("Thd"))
        {
            SgDev.CSysMess.Dm.LimitList[mms[0]].Thrd = (short)item.Value;
            if (_auto == true)
            {
                //自動設定
                double x = 560 * Math.Pow(SgDev.CSysMess.Dm.HpList[mms[0]].Fc, -1.042);
                short count = short.Parse(x.ToString("0"));
                if (count < 1) count = 1;
                SgDev.CSysMess.Dm.LimitList[mms[0]].Attack = (short)(count * 10);
                SgDev.CSysMess.Dm.LimitList[mms[0]].Release = (short)(16 * count);

                UserCtl.ChCnt Ctrl = _chlist[mms[0]];
                ((Ctrl.FindView(mms[0] + "_Atk")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[mms[0]].Attack / 10f;
                ((Ctrl.FindView(mms[0] + "_Rel")) as UserCtl.LmtItem).Value = SgDev.CSysMess.Dm.LimitList[mms[0]].Release;
            }
        }
        else if (item.Name.Contains("Atk"))
        {
            SgDev.CSysMess.Dm.LimitList[mms[0]].Attack = (short)(item.Value * 10);
        }
        else
        {
            SgDev.CSysMess.Dm.LimitList[mms[0]].Release = (short)item.Value;
        }
        // Only the most recent output key is stored, and the timer sends that output's current
        // LimitList entry when it fires.
        _tm.Output = mms[0];
        _tm.Enabled= true;
    }
    private void tm_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        // Disabled first so each enable results in a single send.
        _tm.Enabled= false;
        
        byte[] bw = null;
        byte com=byte.Parse(_tm.Output.Replace("Out", ""));
        SgDev.AmFunBuild.LimitSet(SgDev.CSysMess.Dm.DevInfo.ProId, 0, com, SgDev.CSysMess.Dm.LimitList[_tm.Output],true, ref bw);
    }
    /// <summary>
    /// 自動設定
    /// </summary>
    private void btn_Swt_SwitchChanged(object? sender, EventArgs e)
    {
        // Takes the new auto state from the switch and passes it to the attack and release items
        // of every group, using each group's StyleId to rebuild their names.
        _auto = btn_Swt.Auto;
        foreach (var item in vsllmt.Children)
        {
            if (item is UserCtl.ChCnt)
            {
                UserCtl.ChCnt c = (UserCtl.ChCnt)item;
                string output = c.StyleId;
                ((c.FindView(output + "_Atk")) as UserCtl.LmtItem).Auto = _auto;
                ((c.FindView(output + "_Rel")) as UserCtl.LmtItem).Auto = _auto;
            }
        }
    }
    /*============================*/
    private void onDataReceived(byte[] write, byte[] recdata, ushort comId)
    {
        // Moves the update onto the UI thread, because the status controls are changed here.
        this.Dispatcher.Dispatch(() =>
        {
            if (this.IsVisible == false) return;
            // Only command id 0x1f01 carries what is shown here; the handler copies the stored
            // LmtStaList state into each status indicator by its output key.
            if (comId != 0x1f01) return;
            foreach (var item in grdst.Children)
            {
                if(item is UserCtl.LmtSta)
                {
                    UserCtl.LmtSta sta = (UserCtl.LmtSta)item;
                    sta.State = SgDev.CSysMess.Dm.LmtStaList[sta.Output].State;
                }
            }
        });
    }
}
