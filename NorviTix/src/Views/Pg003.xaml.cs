/*
 * Shows and edits the high-pass and low-pass filter of each output channel, both as curves on the
 * eq view and as type and frequency controls. InitilCtr builds one button per entry of
 * CSysMess.Dm.HpList, then loads the filter type table for the device's proid. Every edit writes
 * CSysMess.Dm.HpList or LpList for the channel in _chn and passes that entry to AmFunBuild.ChHpSet
 * or ChLpSet. Type choices, keyboard input and channel copies are passed on at once. Curve drags
 * and up/down steps wait for the 150 ms timer. RefreshPage then redraws the selected channel and
 * overlays the other checked channels.
 */
using SgDev;
using BradeNor;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using NorviTix.Modes;
using NorviTix.UserCtl;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Timers;
using Microsoft.Maui.Controls.Shapes;

namespace NorviTix.Views;

public partial class Pg003 : ContentView, IVew
{
	/// <summary>
	/// Delays the send of a curve drag or up/down step; tm_Elapsed switches it off, so each enable
	/// leads to at most one send.
	/// </summary>
	TimerEx _tm;
	ObservableCollection<object> _tpList;
	/// <summary>
	/// "H" or "L": which filter of _chn was edited last, and so which one tm_Elapsed passes on.
	/// </summary>
	string _horl = "H";
	/// <summary>
	/// Key of the selected channel, "Out" plus a zero-based index, used both as the HpList/LpList
	/// key and, parsed, as the channel byte.
	/// </summary>
	string _chn = "Out0";
	/// <summary>
	/// Filter names in device type order, so a stored Type value indexes it directly.
	/// </summary>
	List<string> hltpList=new List<string>();
	/// <summary>
	/// Hex codes parallel to hltpList; the entry at a Type index is the curve code eq expects for
	/// that type.
	/// </summary>
	List<string> EqhltpList = new List<string>();
	/// <summary>
	/// Checked channels other than _chn, drawn as extra curves.
	/// </summary>
	List<string> _filterList = new List<string>();
	/// <summary>
	/// Colour d is used for button d, for the main curve when channel d is selected and, through
	/// eq.OtherColorList key d, for its overlay.
	/// </summary>
	Color[] _colorList = [Colors.Red, Colors.Yellow, Colors.Green, Colors.Blue, Colors.DarkViolet,
	Colors.GreenYellow, Colors.Cyan, Colors.LightCoral, Colors.DeepSkyBlue,
	Colors.White, Colors.Orange, Colors.Indigo, Colors.Gray, Colors.Magenta, Colors.Maroon, Colors.Tan];
	Dictionary<string, ChBtn> _dicBtn = new Dictionary<string, ChBtn>();
	public Pg003()
	{
		InitializeComponent();
		_tm = new TimerEx();
		_tm.Interval = 150;
		_tm.AutoReset = true;
		_tm.Elapsed += tm_Elapsed;
        eq.ValueChanged += onValueChanged;
		eq.InitiCallback += eq_InitiCallback;
    }
	public async void InitilCtr()
	{
		// Buttons are built before Initil, which resets _chn to Out0, the channel whose button is
		// shown selected.
		await MainThread.InvokeOnMainThreadAsync(async () =>
		{
			InitiChBtn();
			Initil();
			await Task.Delay(1);
		});
		slv.IsVisible = true;
	}
	public void Initil()
	{
		// Keys 0 to 15 match channel numbers, so overlay d is drawn in the same colour as button
		// d.
		eq.OtherColorList = new Dictionary<int, Color>();
		for (int d = 0; d < _colorList.Length; d++)
		{
			if (!eq.OtherColorList.ContainsKey(d))
			{
				eq.OtherColorList.Add(d, _colorList[d]);
			}
			else
			{
                eq.OtherColorList[d] = _colorList[d];
            }
		}
        _filterList.Clear();
        _chn = "Out0";
		hltpList.Clear();
        
		
		// No row for this proid leaves the name lists and _tpList as they were, and the method
		// returns.
		DataRow[] pkr = AppCommon.DeviceDt.Select("proid='" + CSysMess.Dm.DevInfo.ProId +"'");
		if(pkr.Length==0){
			return;
		}
		
        // typelist holds names and hex codes as two comma lists joined by '|'; newlines are
        // removed first so they do not end up in the last item.
        string[] hltp=pkr[0]["typelist"].ToString().Replace("\n","").Split('|');
        hltpList = hltp[0].Split(',').ToList();
        EqhltpList = hltp[1].Split(',').ToList();
		
		string[] nlist = ("ButterWorth 06dB,ButterWorth 12dB,ButterWorth 18dB,ButterWorth 24dB,ButterWorth 36dB,ButterWorth 48dB,"+
		"Bessel 12dB,Bessel 24dB,Bessel 36dB,Bessel 48dB,"+
		"Linkwitz 12dB,Linkwitz 24dB,Linkwitz 36dB,Linkwitz 48dB").Split(",");
		_tpList = new ObservableCollection<object>();
        // Entry 0 of the popup list is OFF; onSelectedItemChanged reads index 0 as bypass, not as
        // a type.
        HlpType wp = new HlpType();
		wp.Text = "OFF";
		wp.McuIdx = 0;
        wp.EqIdx = 0;
                
        _tpList.Add(wp);
        
        foreach (string nt in nlist)
		{
			HlpType tp = new HlpType();
			tp.Text=nt;
			// Each name is looked up by position in the device list. For example, if "Bessel 12dB"
			// is at position 7 and EqhltpList[7] is "1A", the entry gets McuIdx 7 and EqIdx 26.
			int idx=hltpList.IndexOf(nt);
			tp.McuIdx=(byte)idx;
			tp.EqIdx = Convert.ToByte(EqhltpList[idx], 16);
			_tpList.Add(tp);
		}
	}
	private void InitiChBtn(){
		vsl.Clear();
		grd.Children.Clear();
        grd.ColumnDefinitions.Clear();
		
		_dicBtn.Clear();
		// Up to eight channels share a grid in equal star columns; more go into vsl as 110-wide
		// buttons.
		if(CSysMess.Dm.HpList.Count<=8){
			vsl.IsVisible = false;
            grd.IsVisible = true;
		}else{
			vsl.IsVisible = true;
            grd.IsVisible = false;
		}
		for(int d=0;d<CSysMess.Dm.HpList.Count;d++){
			string OutName = "Out" + d.ToString();
			string ChnName = "OUT " + (d + 1).ToString();
			ChBtn btn = new ChBtn();
			btn.Text = ChnName;
			btn.Channel = OutName;
			btn.ChkColor = _colorList[d];
            btn.VerticalOptions = Microsoft.Maui.Controls.LayoutOptions.Fill;

            // Out0 starts with the selected colours, since Initil sets _chn to Out0.
            if(d==0){
				btn.BackColor = Microsoft.Maui.Graphics.Color.FromRgb(82, 82, 82);
                btn.TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 150, 255);
            }
			btn.CheckedChanged += onCheckedChanged;
			btn.Clicked+=onClicked;

            _dicBtn.Add(OutName, btn);

			if(CSysMess.Dm.HpList.Count<=8){
				btn.HorizontalOptions= Microsoft.Maui.Controls.LayoutOptions.Fill;
                grd.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                Grid.SetColumn(btn, d);
				grd.Children.Add(btn);
			}else{
                btn.WidthRequest = 110;
                vsl.Add(btn);
            }
			// A 1-wide black line follows every button but the last. In grid mode it shares the
			// button's column, aligned to its right edge.
			if(d<CSysMess.Dm.HpList.Count-1){
				Image lin=new Image();
                lin.WidthRequest = 1;
                lin.Background = Microsoft.Maui.Graphics.Colors.Black;
				lin.HorizontalOptions= Microsoft.Maui.Controls.LayoutOptions.End;
				lin.VerticalOptions= Microsoft.Maui.Controls.LayoutOptions.Fill;
                if(CSysMess.Dm.HpList.Count<=8){
					
					Grid.SetColumn(lin, d);
					grd.Children.Add(lin);
				}else{
					vsl.Add(lin);
				}
			}
		}
    }
    private void setFilterList()
    {
        // Keys are copied to an array first, because removing entries while enumerating the
        // dictionary itself would throw.
        int[] kr=eq.HLpList.Keys.ToArray();
        foreach (int kj in kr)
        {

            if (eq.HLpList.ContainsKey(kj))
            {
                eq.HLpList.Remove(kj);
            }
            
        }
        for (int d = 0; d < _filterList.Count; d++)
        {
            string ch = _filterList[d];

            // "Out3" gives curve key 3, which picks colour 3 from OtherColorList.
            int idx = int.Parse(ch.Replace("Out", ""));
            if (!eq.HLpList.ContainsKey(idx))
            {
                eq.AddHlpList(idx);
            }
            // The stored Type is turned into the curve code through EqhltpList, as in RefreshPage.
            byte eqIdx = Convert.ToByte(EqhltpList[CSysMess.Dm.HpList[ch].Type], 16);
            eq.SetOtherHlp(idx, "H", CSysMess.Dm.HpList[ch].Fc, eqIdx, CSysMess.Dm.HpList[ch].Bypass);
            eqIdx = Convert.ToByte(EqhltpList[CSysMess.Dm.LpList[ch].Type], 16);
            eq.SetOtherHlp(idx, "L", CSysMess.Dm.LpList[ch].Fc, eqIdx, CSysMess.Dm.LpList[ch].Bypass);
        }
    }
    /// <summary>
    /// Redraws the selected channel from the model: slot 1 is its high-pass curve and slot 2 its
    /// low-pass curve. Any lookup failure, such as a missing key or type index, is caught and shown
    /// in an alert.
    /// </summary>
    public void RefreshPage()
	{
		try{
		byte eqIdx=Convert.ToByte(EqhltpList[CSysMess.Dm.HpList[_chn].Type],16);
		eq.setHlp(1,CSysMess.Dm.HpList[_chn].Fc,eqIdx,CSysMess.Dm.HpList[_chn].Bypass);
		
		eqIdx=Convert.ToByte(EqhltpList[CSysMess.Dm.LpList[_chn].Type],16);
		eq.setHlp(2,CSysMess.Dm.LpList[_chn].Fc,eqIdx,CSysMess.Dm.LpList[_chn].Bypass);

		// With bypass set the dropdown shows OFF but the stored Type is kept, so choosing the type
		// again brings it back.
		if(CSysMess.Dm.HpList[_chn].Bypass==1){
			dwn_H.Text="OFF";
		}else{
			dwn_H.Text=hltpList[CSysMess.Dm.HpList[_chn].Type];
		}
		if(CSysMess.Dm.LpList[_chn].Bypass==1){
			dwn_L.Text="OFF";
		}else{
			dwn_L.Text=hltpList[CSysMess.Dm.LpList[_chn].Type];
		}
			upt_H.Value=CSysMess.Dm.HpList[_chn].Fc;
			upt_L.Value=CSysMess.Dm.LpList[_chn].Fc;

            int nch = int.Parse(_chn.Replace("Out", ""));
            // Out3 gives colour index 3, Blue, the same colour as its button.
            eq.MainCurveColor = _colorList[nch];
            setFilterList();
		}
		catch(Exception ex){
			Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Err",ex.Message,"OK");
		}
	}
	void onClicked(object? sender, EventArgs e)
	{
		ChBtn  btn = (ChBtn)sender;
		// A pending timed send still belongs to the old channel, so it is flushed before _chn
		// changes.
		if (_tm.Enabled) tm_Elapsed(_tm, null);
        _chn = btn.Channel;
		_filterList.Clear();
        // Every button gets the plain colours and the selected one is coloured again below. The
        // overlay list is rebuilt without the new selection, so it is never drawn twice.
        foreach (string k in _dicBtn.Keys)
        {
			ChBtn bt = _dicBtn[k];
            bt.BackColor = Microsoft.Maui.Graphics.Color.FromRgb(42, 42, 42);
            bt.TextColor = Microsoft.Maui.Graphics.Colors.White;
            if (bt.IsChecked)
            {
                if (_chn != bt.Channel)
                {
                    _filterList.Add(bt.Channel);
                }
            }

        }

        btn.BackColor = Microsoft.Maui.Graphics.Color.FromRgb(82, 82, 82);
        btn.TextColor = Microsoft.Maui.Graphics.Color.FromRgb(0, 150, 255);

        RefreshPage();
	}
	void onCheckedChanged(object? sender, EventArgs e)
	{
		ChBtn  btn = (ChBtn)sender;
        // Checking rebuilds the list from every checked button; unchecking only removes that
        // channel.
        if (btn.IsChecked)
        {
			_filterList.Clear();
            foreach (string k in _dicBtn.Keys)
            {
                ChBtn bt = _dicBtn[k];

                if (bt.IsChecked)
                {
                    if (_chn != bt.Channel)
                    {
                        _filterList.Add(bt.Channel);
                    }
                }

            }

        }
        else if (_filterList.Contains(btn.Channel))
        {
            _filterList.Remove(btn.Channel);
			if(_filterList.Count==0){
				// Asks the curve view to redraw, so the last removed overlay disappears.
				eq.Invalidate();
			}
        }
		setFilterList();
	}
	void dwn_onClicked(object? sender, EventArgs e)
	{
		DisplayInfo mainDisplayInfo = DeviceDisplay.Current.MainDisplayInfo;

		// Pixels are divided by density to get device-independent units; 1080 px at density 3
		// gives 360, and the popup is 120 wide.
		var width = mainDisplayInfo.Width / mainDisplayInfo.Density;
		var height = mainDisplayInfo.Height / mainDisplayInfo.Density;

		PopList stp=new PopList();
		stp.Size =new Size( (float)width/3,(float)height);
		// The pressed button goes along with the popup and comes back as e.TriView, which is how
		// the handler tells dwn_H from dwn_L.
		stp.TriView=sender as DownBtn;
		stp.SelectedItemChanged += onSelectedItemChanged;
		stp.ItemList = _tpList;
		Application.Current.MainPage.ShowPopupAsync<PopList>(stp);
	}
	void onSelectedItemChanged(object? sender, SelectedChangedEventArgs e)
	{
		DownBtn dw = e.TriView as DownBtn;
		byte idx=byte.Parse(_chn.Replace("Out",""));
		byte[] bts=null;
		if (e.SelectedItemIndex == 0)
		{
			if (dw.StyleId.Equals("dwn_H"))
			{
				// Choosing OFF only sets bypass and keeps the previous Type.
				CSysMess.Dm.HpList[_chn].Bypass = 1;
                AmFunBuild.ChHpSet(CSysMess.Dm.DevInfo.ProId, 0, idx, CSysMess.Dm.HpList[_chn], true, ref bts);
			}
			else
			{
				CSysMess.Dm.LpList[_chn].Bypass = 1;
                AmFunBuild.ChLpSet(CSysMess.Dm.DevInfo.ProId, 0, idx, CSysMess.Dm.LpList[_chn], true, ref bts);
			}
		}
		else
		{
			HlpType hp = e.SelectedItem as HlpType;

			if (dw.StyleId.Equals("dwn_H"))
			{
				
				CSysMess.Dm.HpList[_chn].Bypass = 0;
				// McuIdx is the device's type index, the value hltpList and EqhltpList are indexed
				// by.
				CSysMess.Dm.HpList[_chn].Type=hp.McuIdx;
				AmFunBuild.ChHpSet(CSysMess.Dm.DevInfo.ProId, 0, idx, CSysMess.Dm.HpList[_chn], true, ref bts);
			}
			else
			{
				CSysMess.Dm.LpList[_chn].Bypass=0;
                CSysMess.Dm.LpList[_chn].Type=hp.McuIdx;
                AmFunBuild.ChLpSet(CSysMess.Dm.DevInfo.ProId, 0, idx, CSysMess.Dm.LpList[_chn], true, ref bts);
			}
        }
		RefreshPage();
	}
	void onValueChanged(object sender, CurveEventArgs e)
	{
		// Type 1 is the high-pass handle and 2 the low-pass handle; 0 changes nothing here.
		if(e.Type==0){
			return;
		}
		// Switching between the H and L handles sends the other filter's pending change first.
		if (_tm.Enabled && _horl != (e.Type == 1 ? "H" : "L")) tm_Elapsed(_tm, null);
		if(e.Type==1){
			_horl="H";
			// The dragged frequency is cut to a whole ushort before it is stored and shown.
			CSysMess.Dm.HpList[_chn].Fc=(ushort)(eq.MainHLpList[0].Fc);
			upt_H.Value=CSysMess.Dm.HpList[_chn].Fc;
		}
		if(e.Type==2){
			_horl="L";
			CSysMess.Dm.LpList[_chn].Fc=(ushort)(eq.MainHLpList[1].Fc);
			upt_L.Value=CSysMess.Dm.LpList[_chn].Fc;
		}
        // Drag events only update the model; the send waits for the timer.
        _tm.Enabled = true;
    }
	void tm_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
	{
		// Also called directly to flush a pending change; switching off here stops a second send
		// from the timer.
		_tm.Enabled = false;
		byte[] bts=null;
		byte idx=byte.Parse(_chn.Replace("Out",""));
		// Only the filter last touched, recorded in _horl, is sent; a change still waiting for the
		// other filter or channel is sent before _horl or _chn moves on.
		if(_horl=="H"){
			AmFunBuild.ChHpSet(CSysMess.Dm.DevInfo.ProId,0,idx,CSysMess.Dm.HpList[_chn],true,ref bts);
		}else{
            AmFunBuild.ChLpSet(CSysMess.Dm.DevInfo.ProId, 0, idx, CSysMess.Dm.LpList[_chn], true, ref bts);
        }
	}

	private void upt_ValueChanged(object sender, EventArgs e)
	{
		UpdText upt=sender as UpdText;
		// As in onValueChanged, the pending change of the other filter is sent before _horl moves
		// on.
		if (_tm.Enabled && _horl != (upt.StyleId.Equals("upt_H") ? "H" : "L")) tm_Elapsed(_tm, null);
		if(upt.StyleId.Equals("upt_H")){
			// High-pass may not go above low-pass. With LP at 2000 Hz, entering 2500 for HP gives
			// 2000.
			if(Convert.ToUInt16(upt.Value)>CSysMess.Dm.LpList[_chn].Fc){
				upt.Value=CSysMess.Dm.LpList[_chn].Fc;
			}
			CSysMess.Dm.HpList[_chn].Fc=(ushort)upt.Value;
			_horl="H";
		}else{
			// Likewise low-pass may not go below high-pass.
			if(Convert.ToUInt16(upt.Value)<CSysMess.Dm.HpList[_chn].Fc){
				upt.Value=CSysMess.Dm.HpList[_chn].Fc;
			}
			CSysMess.Dm.LpList[_chn].Fc=(ushort)upt.Value;
			_horl="L";
		}
		// The page is redrawn at once, while the device send waits for the timer.
		RefreshPage();
		_tm.Enabled=true;
	}
	public async void CopyChannel()
	{
		DisplayInfo mainDisplayInfo = DeviceDisplay.Current.MainDisplayInfo;

		var width = mainDisplayInfo.Width / mainDisplayInfo.Density;
		var height = mainDisplayInfo.Height / mainDisplayInfo.Density;

		PopCopy stp=new PopCopy();
		stp.Size =new Size( (float)width/3,(float)height);
		stp.ChNum=CSysMess.Dm.HpList.Count;
		var result = await Application.Current.MainPage.ShowPopupAsync<PopCopy>(stp);
		// A null result means the popup closed without a choice, so nothing is copied.
		if(result==null){
			return;
		}
		string fromch=stp.FromChn;
        foreach (string tc in stp.ToChnList)
        {
			// Each target gets its own Copy of the source entries instead of sharing them, and
			// both filters of each target are passed on.
			CSysMess.Dm.HpList[tc]=CSysMess.Dm.HpList[fromch].Copy();
			CSysMess.Dm.LpList[tc]=CSysMess.Dm.LpList[fromch].Copy();
			byte[] bts = null;
			byte idx = byte.Parse(tc.Replace("Out", ""));
			AmFunBuild.ChHpSet(CSysMess.Dm.DevInfo.ProId,0, idx, CSysMess.Dm.HpList[tc], true, ref bts);
            AmFunBuild.ChLpSet(CSysMess.Dm.DevInfo.ProId,0, idx, CSysMess.Dm.LpList[tc], true, ref bts);
        }
		RefreshPage();
		// Targets are copied for any non-null result; the toast appears only when the result reads
		// "OK".
		if(result.ToString()=="OK"){
			var toast = Toast.Make("Channel copy successful!", ToastDuration.Short,14);
			await toast.Show();
		}

	}
    private void upt_H_ValueClicked(object sender, EventArgs e)
    {
        PopKeyBoard stp = new PopKeyBoard();
		// Whole numbers from 20 to 20000; OptType tells keyValueChanged which filter to write.
		stp.Places = 0;
		stp.OptType="H";
		stp.MaxValue=20000;
        stp.MinValue=20;
		stp.Value=CSysMess.Dm.HpList[_chn].Fc;
		stp.Places=0;
		stp.ValueChanged+=keyValueChanged;
		Application.Current.MainPage.ShowPopupAsync<PopKeyBoard>(stp);

    }
    private void upt_L_ValueClicked(object sender, EventArgs e)
    {
        PopKeyBoard stp = new PopKeyBoard();
		stp.Places = 0;
		stp.OptType="L";
		stp.MaxValue=20000;
        stp.MinValue=20;
		stp.Value=CSysMess.Dm.LpList[_chn].Fc;
		stp.Places=0;
		stp.ValueChanged+=keyValueChanged;
		Application.Current.MainPage.ShowPopupAsync<PopKeyBoard>(stp);
    }
	/// <summary>
	/// Applies a keyboard value with the same HP ≤ LP clamping as upt_ValueChanged, but passes it
	/// on at once instead of through the timer.
	/// </summary>
	void keyValueChanged(object sender, EventArgs e)
	{
		PopKeyBoard pk = sender as PopKeyBoard;
		float val=pk.Value;
		byte[] bts = null;
        byte idx = byte.Parse(_chn.Replace("Out", ""));
		if(pk.OptType=="H"){
			if(Convert.ToUInt16(val)>CSysMess.Dm.LpList[_chn].Fc){
				val=CSysMess.Dm.LpList[_chn].Fc;
			}
			CSysMess.Dm.HpList[_chn].Fc=(ushort)val;
			AmFunBuild.ChHpSet(CSysMess.Dm.DevInfo.ProId,0, idx, CSysMess.Dm.HpList[_chn], true, ref bts);
		}else{
			if(Convert.ToUInt16(val)<CSysMess.Dm.HpList[_chn].Fc){
				val=CSysMess.Dm.HpList[_chn].Fc;
			}
			CSysMess.Dm.LpList[_chn].Fc=(ushort)val;
            AmFunBuild.ChLpSet(CSysMess.Dm.DevInfo.ProId, 0, idx, CSysMess.Dm.LpList[_chn], true, ref bts);
        }
		RefreshPage();
	}
    private void eq_InitiCallback(object sender, CurveEventArgs e)
    {
        // Once the curve view is set up, the selected channel and overlays are drawn from the
        // model.
        RefreshPage();
    }
}
