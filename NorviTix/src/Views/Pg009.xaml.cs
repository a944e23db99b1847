/*
 * Manages a DSP mixer's presets: six device slots (2 to 7) shown as buttons, and a list of local
 * JSON files for the connected device's ProId. Picking a button only records the slot, which Save
 * and Load then use. Loading a slot or a local file builds a queue of Bluetooth commands in
 * _datalist and sends them one at a time: each packet from BleOpt.DataReceived pushes the next one
 * into BleOpt.DataList until the queue is empty. While that transfer runs, _isRead blocks every
 * click handler; it is cleared when the queue drains or the device leaves. Local files sit in the
 * DspFiles subfolder of app data, named "<name>.<ProId>", and InitFiles rebuilds their list after
 * each change.
 */
using System.Text.Json;
using SgDev;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using System.Text.Encodings.Web;
using NorviTix.UserCtl;
using NorviTix.UsrDisplayAlert;

namespace NorviTix.Views;

/// <summary>
/// 数字调音台—DSP远程参数预设
/// </summary>
public partial class Pg009 : ContentView, IVew
{
    /// <summary>
    /// Busy flag for a queued Bluetooth transfer; set only when the first command is sent, and
    /// cleared by onDataReceived or onDevLeaved.
    /// </summary>
    private bool _isRead = false;
    //当前预设位置
    private int _pstIdx;
    //用于批量读取预设时存储蓝牙数据
    private Queue<byte[]> _datalist = new();
    //设备预设文件根路径
    private readonly string appDataPath = FileSystem.Current.AppDataDirectory;
    public Pg009()
    {
        InitializeComponent();
        // The page subscribes to BleOpt's static events at construction, so onDataReceived sees
        // every received packet, whichever page sent the command.
        BleOpt.DataReceived += onDataReceived;
        BleOpt.DevLeaved += onDevLeaved;
    }
    /// <summary>
    /// 初始化
    /// </summary>
    public void InitilCtr()
    {
        InitFiles();
    }
    /// <summary>
    /// 刷新显示
    /// </summary>
    public void RefreshPage()
    {
        // Slots 2 to 4 are looked up in grd1 and slots 5 to 7 in grd2, because FindByName is
        // called on each grid separately.
        for (int i = 2; i < 8; i++)
        {
            string name = "btn_" + i;
            if (i < 5)
            {
                var btn = grd1.FindByName(name) as Button;
                btn.Background = i == CSysMess.Dm.PstInfo.Current ? Color.FromRgb(0, 150, 255) : Color.FromRgb(42, 42, 42);
                // A null name leaves the button's current text, so a slot without a name keeps its
                // previous label.
                if (CSysMess.Dm.PstNames[i] != null)
                {
                    btn.Text = CSysMess.Dm.PstNames[i];
                }
            }
            else
            {
                var btn = grd2.FindByName(name) as Button;
                btn.Background = i == CSysMess.Dm.PstInfo.Current ? Color.FromRgb(0, 150, 255) : Color.FromRgb(42, 42, 42);
                if (CSysMess.Dm.PstNames[i] != null)
                {
                    btn.Text = CSysMess.Dm.PstNames[i];
                }
            }
        }
        // Syncing _pstIdx with the highlighted slot keeps Save and Load aimed at the slot the user
        // sees selected.
        _pstIdx = CSysMess.Dm.PstInfo.Current;

        // The list is rebuilt here because only files whose suffix matches the current ProId are
        // shown, and a different device may now be connected.
        InitFiles();
    }
    /// <summary>
    /// 点击事件
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private void btn_Clicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        var btn = (Button)sender;
        // Every slot is reset to grey first, so only the pressed button ends up highlighted.
        for (int i = 2; i < 8; i++)
        {
            string name = "btn_" + i;
            if (i < 5)
            {
                (grd1.FindByName(name) as Button).Background = Color.FromRgb(42, 42, 42);
            }
            else
            {
                (grd2.FindByName(name) as Button).Background = Color.FromRgb(42, 42, 42);
            }
        }
        btn.Background = Color.FromRgb(0, 150, 255);
        // StyleId is expected to be "btn_N"; for "btn_6" the split gives "6", so _pstIdx becomes
        // 6. A non-numeric suffix makes byte.Parse throw.
        string[] ids = btn.StyleId.Split('_');
        _pstIdx = byte.Parse(ids[1]);
    }
    /// <summary>
    /// 保存预设参数
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private async void btn_Save_Clicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        // Valids marks an occupied slot with 1, and only then is the user asked to confirm the
        // overwrite.
        if (CSysMess.Dm.PstInfo.Valids[_pstIdx] == 1)
        {
            var customAlert = new DisplayAlertEx
            {
                Title = "Question",
                Message = "Warning! It will cover the preset,continue?",
                OkText = "Yes",
                CancelText = "No",
                DialogType = DisplayAlertEx.TipsType.YesNo
            };

            await Application.Current.MainPage.ShowPopupAsync(customAlert);
            if (await customAlert.ResultTask != DisplayAlertEx.DialogReslut.OK)
            {
                return;
            }
        }
        byte[] buff = null;
        // The command is built from the device's ProId, the slot and the slot's current name.
        AmFunBuild.PstSave(CSysMess.Dm.DevInfo.ProId, (byte)_pstIdx, CSysMess.Dm.PstNames[_pstIdx], true, ref buff);
        // The local state is updated right away, without waiting for a reply, so the slot counts
        // as filled and current at once.
        CSysMess.Dm.PstInfo.Valids[_pstIdx] = 1;
        CSysMess.Dm.PstInfo.Current = (byte)_pstIdx;
    }
    /// <summary>
    /// 加载预设参数
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private async void btn_Load_Clicked(object sender, EventArgs e)
    {
        if (!CSysMess.Dm.Online)
        {
            return;
        }
        if (_isRead)
        {
            return;
        }
        var customAlert = new DisplayAlertEx
        {
            Title = "Question",
            Message = "Warning! It will cover the preset,continue?",
            OkText = "Yes",
            CancelText = "No",
            DialogType = DisplayAlertEx.TipsType.YesNo
        };

        await Application.Current.MainPage.ShowPopupAsync(customAlert);
        if (await customAlert.ResultTask != DisplayAlertEx.DialogReslut.OK)
        {
            return;
        }
        // The queue holds the slot's preset data commands, and the PstLoad command is appended
        // after them, so it goes out last.
        _datalist = AppCommon.GetDevPresetData((byte)_pstIdx);
        byte[] writedata = null;
        AmFunBuild.PstLoad(CSysMess.Dm.DevInfo.ProId, (byte)_pstIdx, false, ref writedata);
        _datalist.Enqueue(writedata);
        pbar.IsVisible = true;
        pbar.IsRunning = true;
        // Current is set before the transfer finishes; RefreshPage at the end of the transfer then
        // highlights this slot.
        CSysMess.Dm.PstInfo.Current = (byte)_pstIdx;
        _isRead = true;
        // Only the first command is sent here. For a queue of three, the click sends the first,
        // the first two replies send the second and third, and the third reply finds the queue
        // empty and ends the transfer.
        BleOpt.DataList.Enqueue(_datalist.Dequeue());
    }
    /// <summary>
    /// 蓝牙数据接收
    /// </summary>
    /// <param name="write">发送数据</param>
    /// <param name="recdata">接收数据</param>
    /// <param name="comId">指令ID</param>
    private void onDataReceived(byte[] write, byte[] recdata, ushort comId)
    {
        // Packets that arrive when no transfer is running are ignored.
        if (!_isRead)
        {
            return;
        }
        // Any received packet advances the queue, whatever its command id or content. The work is
        // dispatched because it touches UI controls.
        Dispatcher.Dispatch(() =>
        {
            // An empty queue means the reply to the last command has arrived. The busy state is
            // cleared, and RefreshPage redraws the slot names and highlight.
            if (_datalist.Count == 0)
            {
                _isRead = false;
                pbar.IsVisible = false;
                pbar.IsRunning = false;
                RefreshPage();
                return;
            }
            BleOpt.DataList.Enqueue(_datalist.Dequeue());
        });
    }
    /// <summary>
    /// A transfer still under way when the device leaves ends with it, so the page takes presses
    /// again.
    /// </summary>
    private void onDevLeaved(byte[] write, byte[] recdata, ushort comId)
    {
        // The transfer ends without clearing _datalist; that leftover is harmless because both
        // load paths assign a new queue before sending.
        Dispatcher.Dispatch(() =>
        {
            _isRead = false;
            pbar.IsVisible = false;
            pbar.IsRunning = false;
        });
    }
    /// <summary>
    /// 显示设备预设参数
    /// </summary>
    /// <param name="sender">按钮</param>
    /// <param name="e">事件</param>
    private void btn_Dev_Clicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        grd_Dev.IsVisible = true;
        grd_Local.IsVisible = false;
        btn_Dev.Background = Color.FromRgb(20, 20, 20);
        btn_Dev.TextColor = Color.FromRgb(0, 150, 255);
        btn_Local.Background = Color.FromRgb(42, 42, 42);
        btn_Local.TextColor = Colors.White;
    }
    /// <summary>
    /// 显示本地参数配置
    /// </summary>
    /// <param name="sender">按钮</param>
    /// <param name="e">事件</param>
    private void btn_Local_Clicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        grd_Dev.IsVisible = false;
        grd_Local.IsVisible = true;
        btn_Dev.Background = Color.FromRgb(42, 42, 42);
        btn_Dev.TextColor = Colors.White;
        btn_Local.Background = Color.FromRgb(20, 20, 20);
        btn_Local.TextColor = Color.FromRgb(0, 150, 255);
    }
    /// <summary>
    /// 初始化本地参数配置文件显示列表
    /// </summary>
    private void InitFiles()
    {
        string devfolder = Path.Combine(appDataPath, "DspFiles", "");
        // If the folder is missing, the method returns before Clear, so whatever list is shown
        // stays as it is.
        if (!Directory.Exists(devfolder))
        {
            return;
        }
        vsl.Children.Clear();
        string[] files = Directory.GetFiles(devfolder, "*.*");
        foreach (string file in files)
        {
            string[] infos = Path.GetFileName(file).Split('.');
            // Files are named "<name>.<ProId>", and the name may hold dots itself; only files whose
            // last dot-separated part matches the connected device's ProId are listed.
            if (infos[^1] != CSysMess.Dm.DevInfo.ProId.ToString())
            {
                continue;
            }
            var v = new PstItem();
            v.Path = file;
            // Only the last extension is stripped, so a file "Live.Mix.17" is shown as "Live.Mix".
            v.Text = Path.GetFileNameWithoutExtension(file);
            // The creation time is shown day-first with a 24-hour clock, in the same format as in
            // item_ViewClicked.
            v.CreateTime = File.GetCreationTime(file).ToString("dd/MM/yyyy HH:mm:ss");
            v.DelClicked += item_DelClicked;
            v.ViewClicked += item_ViewClicked;
            v.LoadClicked += item_LoadClicked;
            vsl.Children.Add(v);
        }
    }
    /// <summary>
    /// 配置文件中的预设参数加载
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private async void item_LoadClicked(object sender, EventArgs e)
    {
        try
        {
            if (_isRead)
            {
                return;
            }
            var item = sender as PstItem;
            string path = item.Path;
            if (!File.Exists(path))
            {
                return;
            }

            var customAlert = new DisplayAlertEx
            {
                Title = "Question",
                Message = "Warning! It will cover the current parameter,continue?",
                OkText = "Yes",
                CancelText = "No",
                DialogType = DisplayAlertEx.TipsType.YesNo
            };

            await Application.Current.MainPage.ShowPopupAsync(customAlert);
            if (await customAlert.ResultTask != DisplayAlertEx.DialogReslut.OK)
            {
                return;
            }
            string jsonString = File.ReadAllText(path);
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true // 忽略大小写
            };
            // Property names match without regard to case. A file whose JSON is null or lacks
            // Presets fails below with an exception, which the catch shows as a toast.
            DevFactory mod = JsonSerializer.Deserialize<DevFactory>(jsonString, options);
            // Only the first preset and the MCU preset of the file are applied, along with its
            // boot preset.
            CSysMess.Dm.PstInfo.StartUp = mod.BootPreset;
            AppCommon.TbCurrPreset(mod.Presets[0]);
            AppCommon.TbCurrMcuPreset(mod.McuPreset);
            // The file is applied to the in-memory state before this check, so when offline it
            // changes local parameters only and the built queue is never sent.
            _datalist = AppCommon.SetDevAllData(0);
            if (CSysMess.Dm.Online)
            {
                pbar.IsVisible = true;
                pbar.IsRunning = true;
                _isRead = true;
                // If SetDevAllData returns an empty queue, Dequeue throws, and the catch shows the
                // exception as a toast.
                BleOpt.DataList.Enqueue(_datalist.Dequeue());
            }
        }
        catch (Exception ex)
        {
            // The toast shows the full exception text, stack trace included.
            var toast1 = Toast.Make($"{ex.ToString()}", ToastDuration.Short, 14);
            await toast1.Show();
        }
    }
    /// <summary>
    /// 显示预设文件内容
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private void item_ViewClicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        var item = sender as PstItem;
        var p = new PopView();
        p.FilePath = item.Path;
        p.Text = item.Text;
        p.DateText = File.GetCreationTime(item.Path).ToString("dd/MM/yyyy HH:mm:ss");
        // The popup task is not awaited, so this handler returns as soon as the popup is shown.
        Application.Current.MainPage.ShowPopupAsync(p);
    }
    /// <summary>
    /// 删除预设文件
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private async void item_DelClicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        var item = sender as PstItem;
        string path = item.Path;
        if (!File.Exists(path))
        {
            return;
        }

        var customAlert = new DisplayAlertEx
        {
            Title = "Question",
            Message = "Are you sure to delete this archive file?",
            OkText = "Yes",
            CancelText = "No",
            DialogType = DisplayAlertEx.TipsType.YesNo
        };

        await Application.Current.MainPage.ShowPopupAsync(customAlert);
        if (await customAlert.ResultTask != DisplayAlertEx.DialogReslut.OK)
        {
            return;
        }

        // The list is rebuilt after the delete so the removed entry disappears.
        File.Delete(path);
        InitFiles();
    }
    /// <summary>
    /// 保存配置文件到本地
    /// </summary>
    /// <param name="sender">按钮源</param>
    /// <param name="e">事件</param>
    private async void btn_LocSave_Clicked(object sender, EventArgs e)
    {
        if (_isRead)
        {
            return;
        }
        AppCommon.SetAndroidDisplay();
        if (string.IsNullOrEmpty(ent_Text.Text))
        {
            var toast1 = Toast.Make("The name is empty, failed to save!", ToastDuration.Short, 14);
            await toast1.Show();
            return;
        }
        try
        {
            string devfolder = Path.Combine(appDataPath, "DspFiles", "");
            if (!Directory.Exists(devfolder))
            {
                Directory.CreateDirectory(devfolder);
            }
            // The name gets the ProId as its last dot part, matching the filter in InitFiles, so
            // the file is listed only while a device with the same ProId is connected.
            string fileName = Path.Combine(appDataPath, "DspFiles", ent_Text.Text + "." + CSysMess.Dm.DevInfo.ProId.ToString());
            // An existing file is never overwritten; the user must pick another name.
            if (File.Exists(fileName))
            {
                var toast1 = Toast.Make("The same file name already exists, failed to save!", ToastDuration.Short, 14);
                await toast1.Show();
                return;
            }
            DevFactory mod = new DevFactory();
            mod.DevUint = CSysMess.Dm.DevUnit;
            // The file holds a single preset slot, filled from a snapshot of the current
            // parameters; item_LoadClicked reads back only index 0.
            mod.PresetNames = new string[1];
            mod.PresetPws = new string[1];
            mod.Presets = new DevPreset[1];
            mod.ProId = CSysMess.Dm.DevInfo.ProId.ToString();
            mod.McuPreset = AppCommon.BuildMcuPreset();
            mod.Presets[0] = AppCommon.BuildPreset();
            mod.PresetNames[0] = CSysMess.Dm.DevUnit;
            // The stored preset name is the device unit, not the text the user typed; that text
            // only names the file.
            mod.PresetPws[0] = CSysMess.Dm.PstPws[0];
            try
            {
                var options = new JsonSerializerOptions
                {
                    WriteIndented = true, // 美化输出格式
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping // 允许 Unicode 字符
                };
                string json = JsonSerializer.Serialize<DevFactory>(mod, options);
                File.WriteAllText(fileName, json);
                // The entry is cleared only after a successful write, so a failed save keeps the
                // typed name for a retry.
                ent_Text.Text = "";
                InitFiles();
            }
            catch (Exception ex)
            {
                var toast1 = Toast.Make(ex.ToString(), ToastDuration.Short, 14);
                await toast1.Show();
            }
        }
        catch (Exception ex)
        {
            var toast1 = Toast.Make(ex.ToString(), ToastDuration.Short, 14);
            await toast1.Show();
        }
    }
}
