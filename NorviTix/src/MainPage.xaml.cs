/*
 * Hosts the main screen of a Bluetooth controller app, builds every settings view at start-up and
 * keeps one shared device model in CSysMess.Dm in step with the connected device. On first layout
 * it sets up the system, builds the model and opens the device-list page. A successful link sends
 * a broadcast; its reply starts a batch read in which each further reply releases the next queued
 * frame to BleOpt.DataList. When the batch ends, a first link asks for a password before the
 * one-second status timer is enabled. Preset loads reuse the same queue, and the _isRead flag
 * blocks timer polls and most buttons while any batch runs.
 */
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using NorviTix.UserCtl;
using NorviTix.UsrDisplayAlert;
using NorviTix.Views;
using BradeNor;
using SgDev;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace NorviTix;


public partial class MainPage : ContentPage
{
    //system----------------
    private List<byte[]> _data;
    /// <summary>
    /// Product id used to build the device model; OnResultReturned replaces it and InitiDev
    /// restores it from the current model when a build fails.
    /// </summary>
    private ushort proid = 0xF16E;
    /// <summary>
    /// Frames still to send in the current batch; onDataReceived moves one into BleOpt.DataList per
    /// reply, and a new batch replaces the whole queue.
    /// </summary>
    private Queue<byte[]> _datalist = new Queue<byte[]>();
    private TimerEx _tm;
    /// <summary>
    /// True while a batch of frames is being exchanged; the timer, connect, preset, menu and memory
    /// handlers all return early while it is set.
    /// </summary>
    private bool _isRead;
    /// <summary>
    /// Marks a batch started by a broadcast reply, so its completion shows the password popup; a
    /// preset batch leaves it false.
    /// </summary>
    private bool _isFirstLink;
    /// <summary>
    /// Set only when InitiDev succeeds; OnSizeAllocated and OnAppearing check it before touching
    /// CSysMess.Dm.
    /// </summary>
    private bool _isIniti;
    /// <summary>
    /// Key of the view now shown; the reset and bypass buttons act only when it is "Pg005" or
    /// "Pg006".
    /// </summary>
    private string _pgKey = "Home";

    private ObservableCollection<object> _memList;

    public MainPage()
    {
        InitializeComponent();

        _tm = new TimerEx
        {
            Interval = 1 * 1000,
            AutoReset = true,
        };
        _tm.Elapsed += tm_Elapsed;

        // BleOpt.Ble must be assigned before its OnInitiCompleted event can be subscribed on the
        // next lines.
        BleOpt.Ble = new BleService();
        BleOpt.DataReceived += onDataReceived;
        BleOpt.Ble.OnInitiCompleted += ble_OnInitiCompleted;
        BleOpt.DevLeaved += onDevLeaved; 
        //System----------------
        pbar.IsVisible = false;


        // Each view is registered under a key string that SetTitel, the reset and bypass buttons
        // and AppCommon.ShowView rely on. Pg005 and Home are the only views not created hidden.
        var pg01 = new Pg001 { IsVisible = false };
        AppCommon.ViewList.Add("Pg001", pg01);
        grd_main.Children.Add(pg01);
        var pg02 = new Pg002 { IsVisible = false };
        AppCommon.ViewList.Add("Pg002", pg02);
        grd_main.Children.Add(pg02);
        var pg03 = new Pg003 { IsVisible = false };
        AppCommon.ViewList.Add("Pg003", pg03);
        grd_main.Children.Add(pg03);
        var pg04 = new Pg004 { IsVisible = false };
        AppCommon.ViewList.Add("Pg004", pg04);
        grd_main.Children.Add(pg04);
        var pg05 = new Pg005{ };
        AppCommon.ViewList.Add("Pg005", pg05);
        grd_main.Children.Add(pg05);
        var pg06 = new Pg006 { IsVisible = false };
        AppCommon.ViewList.Add("Pg006", pg06);
        grd_main.Children.Add(pg06);
        var pg07 = new Pg007 { IsVisible = false };
        AppCommon.ViewList.Add("Pg007", pg07);
        grd_main.Children.Add(pg07);
        var pg08 = new Pg008 { IsVisible = false };
        AppCommon.ViewList.Add("Pg008", pg08);
        grd_main.Children.Add(pg08);
        var pg09 = new Pg009 { IsVisible = false };
        AppCommon.ViewList.Add("Pg009", pg09);
        grd_main.Children.Add(pg09);
        var pg10 = new Pg010 { IsVisible = false };
        AppCommon.ViewList.Add("Pg010", pg10);
        grd_main.Children.Add(pg10);
        var h = new Home();
        AppCommon.ViewList.Add("Home", h);
        grd_main.Children.Add(h);
    }

    /// <summary>
    /// Sets the app-wide language and version strings and registers this page as
    /// AppCommon.MainPage.
    /// </summary>
    private void InitiSys()
    {
        //system---------------
        AppCommon.InitiSystemSet();
        CSysMess.SysLang = "L003";
        CSysMess.Ver = "v 1.0.0";
        CSysMess.VerDate = "2025-12-16";
        AppCommon.MainPage = this;//set main page

    }

    private void InitiDev(ushort pid)
    {

        try
        {
            // Any exception leaves _isIniti false, which lets OnSizeAllocated try the setup again.
            // A model that can't be built (null) leaves the current one and its product id in place.
            var dm = AppCommon.InlitDevMess(pid);
            dm.DevInfo.ProId = proid;
            CSysMess.Dm = dm;
            _isIniti = true;
        }
        catch (Exception)
        {
            if (CSysMess.Dm != null) proid = CSysMess.Dm.DevInfo.ProId;
        }
    }

    /// <summary>
    /// Returns every output in the model's OutModeList to its mix default, then reinitializes and
    /// refreshes all views. The order matters: views re-read the model only after it has been
    /// reset.
    /// </summary>
    private void RestCtr()
    {
        foreach(var item in CSysMess.Dm.OutModeList.Keys)
        {
            AppCommon.SetMixDefault(item);
        }
        InitilAll();
        RefreshAll();
    }

    /// <summary>
    /// Casts every registered view to IVew and calls InitilCtr on it, so every entry in ViewList
    /// must implement that interface.
    /// </summary>
    private void InitilAll()
    {
        foreach (var key in AppCommon.ViewList.Keys)
        {
            var pg = AppCommon.ViewList[key] as IVew;
            pg.InitilCtr();
        }
    }

    /// <summary>
    /// Refreshes every registered view, then this page's header last, so the connection icon,
    /// device name and preset name match the model.
    /// </summary>
    private void RefreshAll()
    {
        foreach (var key in AppCommon.ViewList.Keys)
        {
            var pg = AppCommon.ViewList[key] as IVew;
            pg.RefreshPage();
        }
        RefreshPage();
    }

    protected override async void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // OnSizeAllocated can run many times; once _isIniti is set, later size changes do nothing
        // more.
        if (_isIniti) return;
        InitiSys();
        InitiDev(proid);
        BleOpt.SendStart();
        // Opens the device-list page after the model exists, so that page can read CSysMess.Dm.
        await Shell.Current.GoToAsync("PopDevList");
    }

    /// <summary>
    /// A result of 0 keeps the current product id and model; any other value becomes proid and
    /// rebuilds the model. Either way the outputs are reset and all views redrawn.
    /// </summary>
    public void OnResultReturned(ushort result)
    {
        if (result != 0)
        {
            proid = result;
            InitiDev(proid);
        }
        RestCtr();
    }

    protected override  void OnAppearing()
    {
        base.OnAppearing();
        // Dispatching runs the refresh after the appearing call returns; before _isIniti is set
        // there may be no model to read.
        Dispatcher.Dispatch(() =>
        {
            if (_isIniti)
            {
                RefreshPage();
            }
        });
    }
    private async void RefreshPage()
    {
        try
        {
            btn_Cnnt.Source = CSysMess.Dm.Online ? "online.png" : "offline.png";
            lbl_Dev.Text = CSysMess.Dm.DevName;
            // Only preset indices above 1 carry a name to show; these are the indices 2 to 7 that
            // the memory popup offers.
            if (CSysMess.Dm.PstInfo.Current > 1)
            {
                btn_Memory.Text = CSysMess.Dm.PstNames[CSysMess.Dm.PstInfo.Current];
            }
        }
        catch (Exception ex)
        {
            // Any failure reading the model is shown in an alert instead of being thrown out of
            // this async void method.
            await DisplayAlert("Err", ex.Message, "OK");
        }
    }
    private async void btn_Cnnt_Pressed(object sender, EventArgs e)
    {
        // Ignored during a batch exchange. When online it sets BleOpt.Stop and disconnects; when
        // offline it starts a scan.
        if (_isRead) return;
        if (CSysMess.Dm.Online)
        {
            BleOpt.Stop = true;
            await BleOpt.Ble.DisconnectDeviceAsync();
            CSysMess.Dm.Online = false;
            btn_Cnnt.Source = "offline.png";
        }
        else
        {
            AppCommon.ScandBle();
        }
    }

    /// <summary>
    /// Runs each second once a batch has finished and enabled the timer. It skips while offline,
    /// during a batch, or while frames are still waiting in BleOpt.DataList, then asks AmFunBuild
    /// for the voltage and limiter-status requests, passing the limiter count.
    /// </summary>
    private void tm_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        if (!CSysMess.Dm.Online) return;
        if (_isRead) return;
        if (BleOpt.DataList.Count > 0) return;

        byte[] data = null;
        AmFunBuild.VoltageGet(CSysMess.Dm.DevInfo.ProId, true, ref data);
        AmFunBuild.LimitStaGet(CSysMess.Dm.DevInfo.ProId, (byte)CSysMess.Dm.LmtStaList.Count, true, ref data);
    }

    /// <summary>
    /// On a successful link it clears pending frames and sends the broadcast whose reply starts the
    /// full read in onDataReceived; on failure it only shows a toast.
    /// </summary>
    private async void ble_OnInitiCompleted(object? sender, bool e)
    {
        if (e)
        {
            BleOpt.SendStart();
            BleOpt.DataList.Clear();
            AmFunBuild.SendBroadcast();
        }
        else
        {
            await Toast.Make("Bluetooth connection failed!", ToastDuration.Short, 14).Show();
        }

    }

    private void onDataReceived(byte[] write, byte[] recdata, ushort comId)
    {
        // All handling goes through the dispatcher because it changes controls and the shared
        // batch state.
        Dispatcher.Dispatch(async () =>
        {

            // A reply with this command id is handled only as a voltage update and never advances
            // a batch.
            if (comId == 0x2001) 
            {
                // The raw value is in hundredths of a volt. For example 1150 gives 11.5, which is
                // above 11 and at most 11.5, so "vol_115" is shown; 1151 would show "vol_12".
                var vol = CSysMess.Dm.Vol.Vol/ 100.0f;

                if (vol <= 10f)
                {
                    ima_V.Source = "vol_10";
                }
                if (vol > 10f && vol <= 11f)
                {
                    ima_V.Source = "vol_11";
                }
                if (vol > 11f && vol <= 11.5f)
                {
                    ima_V.Source = "vol_115";
                }
                if (vol > 11.5f)
                {
                    ima_V.Source = "vol_12";
                }
                return;
            }

            if (comId == AmFunBuild.Broadcast)
            {
                BleOpt.DataList.Clear();
                // A clone of the current model is kept so it can be put back if no model can be
                // built for the reported product id.
                var dev = (DevMess)CSysMess.Dm.Clone();
                var devInfo = CSysMess.Dm.DevInfo;
                // Rebuilds the model from the product id the device reported, keeping the DevInfo
                // that was just received.
                CSysMess.Dm = AppCommon.InlitDevMess(devInfo.ProId);
                if (CSysMess.Dm == null)
                {
                    CSysMess.Dm = dev;
                    // On that fallback the old model returns with proid restored, and no read is
                    // started.
                    CSysMess.Dm.DevInfo.ProId = proid;
                    return;
                }
                CSysMess.Dm.Online = true;
                CSysMess.Dm.DevInfo = devInfo;

                InitilAll();


                BleOpt.DataList.Clear();
                // Starts the full read: the first frame goes straight into BleOpt.DataList and
                // each later reply releases the next one.
                _datalist = AppCommon.GetDevAllData(0);
                _isRead = true;
                _isFirstLink = true;
                BleOpt.DataList.Enqueue(_datalist.Dequeue());
                pbar.IsVisible = true;
                pbar.IsRunning = true;
            }
            else
            {
                // Replies that arrive outside a batch are ignored.
                if (!_isRead) return;
                // An empty queue on a reply means the last frame has been answered, so the batch
                // is closed and the progress indicator hidden.
                if (_datalist.Count == 0)
                {
                    _isRead = false;
                    pbar.IsVisible = false;
                    pbar.IsRunning = false;

                    if (_isFirstLink)
                    {
                       
                        var pass = new PopPwSet();
                        var r = await  this.ShowPopupAsync(pass);
                        // Any popup result other than "OK", including a dismissed popup, drops the
                        // link: the model is rebuilt for the same product id, the device
                        // disconnected and the views reset.
                        if (r == null || r.ToString() != "OK")
                        {
                            CSysMess.Dm.Online = false;
                            InitiDev(CSysMess.Dm.DevInfo.ProId);
                            await BleOpt.Ble.DisconnectDeviceAsync();
                            btn_Cnnt.Source = "offline.png";
                            InitilAll();
                        }
                        else
                        {
                            _tm.Enabled = true;
                            await Toast.Make("Connection successful!", ToastDuration.Short, 14).Show();
                        }


                    }
                    else
                    {
                        _tm.Enabled = true;
                    }
                    // Runs for both outcomes, and clearing _isFirstLink makes later preset batches
                    // skip the password prompt.
                    RefreshAll();
                    _isFirstLink = false;
                }
                else
                {
                    BleOpt.DataList.Enqueue(_datalist.Dequeue());
                }
            }
        });
    }

    /// <summary>
    /// Raised when the device leaves. The disconnect runs on the calling thread; the UI changes go
    /// through the dispatcher. A batch read still under way ends with it.
    /// </summary>
    private async void onDevLeaved(byte[] write, byte[] recdata, ushort comId)
    {

        await BleOpt.Ble.DisconnectDeviceAsync();
        Dispatcher.Dispatch(() =>
        {
            // Clearing _isRead makes later replies stop advancing the queue; frames left in
            // _datalist are replaced when the next batch starts.
            CSysMess.Dm.Online = false;
            _isRead = false;
            pbar.IsVisible = false;
            pbar.IsRunning = false;
            btn_Cnnt.Source = "offline.png";
        });
    }


    private async void btn_Memory_Clicked(object sender, EventArgs e)
    {
        if (!CSysMess.Dm.Online) return;
        if (_isRead) return;
        // The preset list is built only on the first open and kept for later ones, covering
        // indices 2 to 7.
        if (_memList == null)
        {
            _memList = new ObservableCollection<object>();
            for(int i=2; i<8; i++)
            {
                var item = new NorviTix.Modes.LstItem { };
                item.Text = CSysMess.Dm.PstNames[i];
                item.Idx = (byte)i;
                _memList.Add(item);
            }
        }

        var displayInfo = DeviceDisplay.Current.MainDisplayInfo;
        // Screen size in device-independent units; for example 1080 by 2400 pixels at density 3
        // gives 360 by 800, so the popup is 90 wide and 600 tall.
        var width = displayInfo.Width / displayInfo.Density;
        var height = displayInfo.Height / displayInfo.Density;

        var p = new PopMem
        {
            Size = new Microsoft.Maui.Graphics.Size((float)width / 4, ((float)height / 4) * 3),
        };
        p.SelectedItemChanged += mem_SelectedItemChanged;
        p.ItemList = _memList;
        this.ShowPopupAsync(p);
    }

    /// <summary>
    /// After a Yes answer it loads the chosen preset as a batch: the preset's frames first, then
    /// the load command appended last.
    /// </summary>
    private async void mem_SelectedItemChanged(object? sender, SelectedChangedEventArgs e)
    {
        if (!CSysMess.Dm.Online) return;
        if (_isRead) return;

        var customAlert = new DisplayAlertEx
        {
            Title = "Question",
            Message = "Warning! It will cover the preset,continue?",
            OkText = "Yes",
            CancelText = "Cancel",
            DialogType = DisplayAlertEx.TipsType.YesNo
        };
        await this.ShowPopupAsync(customAlert);

        if (await customAlert.ResultTask != DisplayAlertEx.DialogReslut.OK) return;
        // A null selection stops here even after the user has confirmed.
        if (e.SelectedItem == null) return;
        byte memidx = (e.SelectedItem as NorviTix.Modes.LstItem).Idx;

       
        _datalist = AppCommon.GetDevPresetData(memidx);
        byte[] data = null;
        AmFunBuild.PstLoad(CSysMess.Dm.DevInfo.ProId, memidx, false, ref data);
        _datalist.Enqueue(data);
        pbar.IsVisible = true;
        pbar.IsRunning = true;
        // The current preset index is set before the transfer runs, so the header shows the new
        // name when the batch ends and RefreshAll runs.
        CSysMess.Dm.PstInfo.Current = memidx;
        _isRead = true;
        // Sending the first frame starts the batch; the rest follow one per reply in
        // onDataReceived, and completion only re-enables the timer.
        BleOpt.DataList.Enqueue(_datalist.Dequeue());

    }

    /// <summary>
    /// Reset applies only to the two EQ views; on any other page the press does nothing.
    /// </summary>
    private async void btn_Rst_Clicked(object sender, EventArgs e)
    {
        switch (_pgKey)
        {
            case "Pg005":
                var pg5 = AppCommon.ViewList[_pgKey] as Pg005;
                pg5.ResetEq();
                break;
            case "Pg006":
                var pg6 = AppCommon.ViewList[_pgKey] as Pg006;
                pg6.ResetEq();
                break;
        }
    }

    /// <summary>
    /// Bypass follows the same rule as reset and acts only on the two EQ views.
    /// </summary>
    private void btn_Bp_Clicked(object sender, EventArgs e)
    {
        switch (_pgKey)
        {
            case "Pg005":
                var pg5 = AppCommon.ViewList[_pgKey] as Pg005;
                pg5.BypassEq();
                break;
            case "Pg006":
                var pg6 = AppCommon.ViewList[_pgKey] as Pg006;
                pg6.BypassEq();
                break;
        }
    }

    /// <summary>
    /// Always acts on the crossover view, whichever page is showing.
    /// </summary>
    private void btn_Copy_Clicked(object sender, EventArgs e)
    {

        var pg03 = AppCommon.ViewList["Pg003"] as Pg003;
        pg03.CopyChannel();


    }

    private void btn_Set_Clicked(object sender, EventArgs e)
    {
        if (_isRead) return;
        grd_Menu.IsVisible = true;
    }

    /// <summary>
    /// The pressed menu button's Par value is used as the key of the view to show.
    /// </summary>
    private void item_Clicked(object sender, EventArgs e)
    {
        grd_Menu.IsVisible = false;
        var par = ((DownButton)sender).Par;
        AppCommon.ShowView(par.ToString());
    }

    private void grd_Menu_Tapped(object sender, TappedEventArgs e)
    {
        grd_Menu.IsVisible = false;
    }

    private void titel_Tapped(object sender, TappedEventArgs e)
    {
        AppCommon.ShowView("Home");
    }

    /// <summary>
    /// Records the key for the reset and bypass buttons, then switches the header: Home shows the
    /// preset area and logo, Pg003 the crossover bar, Pg005 and Pg006 the EQ bar. An unknown key
    /// changes only _pgKey.
    /// </summary>
    public void SetTitel(string key)
    {

        _pgKey = key;

        switch (key)
        {
            case "Home":
                if (CSysMess.Dm.PstInfo.Current > 1)
                {
                    btn_Memory.Text = CSysMess.Dm.PstNames[CSysMess.Dm.PstInfo.Current];
                }
                grd_Pst.IsVisible = true;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                lbl_Titel.Text = "";
                ima_logo.IsVisible = true;
                lbl_Dev.IsVisible = true; 
                ima_Dev.IsVisible = false;
                break;
            case "Pg001":
                lbl_Titel.Text = "Routing";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg002":
                lbl_Titel.Text = "Level";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg003":
                lbl_Titel.Text = "Crossover";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = true;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg004":
                lbl_Titel.Text = "Limiter";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg005":
                lbl_Titel.Text = "EQ IN";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = true;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg006":
                lbl_Titel.Text = "EQ OUT";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = true;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg007":
                lbl_Titel.Text = "Phase";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg008":
                lbl_Titel.Text = "Delay";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg009":
                lbl_Titel.Text = "Save Settings";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
            case "Pg010":
                lbl_Titel.Text = "Monitor";
                grd_Pst.IsVisible = false;
                grd_Eq.IsVisible = false;
                grd_Cvr.IsVisible = false;
                ima_logo.IsVisible = false;
                lbl_Titel.IsVisible = true;
                break;
        }
    }
    protected override bool OnBackButtonPressed()
    {
        // Back closes the whole app instead of navigating within the shell.
        Application.Current.Quit();

        return base.OnBackButtonPressed();
    }

}
