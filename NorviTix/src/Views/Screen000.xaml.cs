/*
 * Hosts the master gain control, one limiter status indicator per channel and a voltage readout.
 * Slider moves store the gain in CSysMess.Dm and arm a 150 ms timer whose handler sends the master
 * volume command. Mute clicks send that command at once. Device replies arrive through
 * BleOpt.DataReceived and, while the view is visible, refresh the voltage label or the indicator
 * states from shared model data.
 */
using NorviTix.UserCtl;
using SgDev;
namespace NorviTix.Views
{
    public partial class Pg010 : ContentView, IVew
    {
        /// <summary>
        /// 连续发送指令定时器
        /// </summary>
        TimerEx? _tmSend;

        bool _isRead = false;

        public Pg010()
        {
            InitializeComponent();
            _tmSend = new TimerEx();
            // The timer auto-resets, but its handler disables it first, so each enabling produces
            // a single send about 150 ms later.
            _tmSend.Interval = 150;
            _tmSend.AutoReset = true;
            _tmSend.Elapsed += _tmSend_Elapsed;
            BleOpt.DataReceived += onDataReceived;
        }


        /// <summary>
        ///  创建监控元素
        /// </summary>
        public async void InitilCtr()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    int limitNum = CSysMess.Dm.LimitList.Count;
                    // Only the child count is compared: with four limiters and four existing
                    // children the grid is kept as is.
                    if (grdst.Children.Count == limitNum)
                        return;

                    grdst.Children.Clear();
                    grdst.ColumnDefinitions.Clear();
                    for (int i = 0; i < limitNum; i++)
                    {
                        ///构建LED限制器状态控件
                        string name = "Out" + i.ToString();
                        // Labels are one-based, so index 0 shows "CH 1". Output "Out0" is the key
                        // later used to look up LmtStaList.
                        string text = "CH " + (i + 1).ToString();
                        grdst.ColumnDefinitions.Add(new ColumnDefinition()
                        {
                            Width = new GridLength(1, GridUnitType.Star)
                        });
                        LmtSta lmtSta = new LmtSta
                        {
                            Name = "sta_" + name,
                            Text = text,
                            Output = name,
                            Margin = new Thickness(0, 3, 0, 5),
                            WidthRequest = 40,
                            State = 0,
                            VerticalOptions = LayoutOptions.Fill

                        };
                        grdst.SetColumn(lmtSta, i);
                        grdst.Children.Add(lmtSta);
                        // Pauses 10 ms after each indicator, so eight channels take at least 80 ms
                        // to build.
                        await Task.Delay(10);
                    }
                    // The grid is shown only after every column and indicator has been added.
                    grdst.IsVisible = true;
                });
        }

        public void RefreshPage()
        {
            main.Value = CSysMess.Dm.MainGain.Gain;
            main.Mute = CSysMess.Dm.MainGain.Mute;
        }


        private void main_ValueChanged(object sender, EventArgs e)
        {
            // Convert.ToByte rounds the slider value and throws if it falls outside 0–255.
            CSysMess.Dm!.MainGain!.Gain = Convert.ToByte(main.Value);
            ///发布指令
            _tmSend!.Output = "main";
            _tmSend.Enabled = true;
        }

        private void main_MuteClicked(object sender, EventArgs e)
        {
            CSysMess.Dm.MainGain.Mute = main.Mute;
            byte[]? bt = null;
            // Mute bypasses the timer and sends immediately with the current gain and mute. The
            // built bytes in bt are not used here.
            AmFunBuild.MasterVolSet(CSysMess.Dm.DevInfo.ProId, CSysMess.Dm.MainGain, true, ref bt);
        }


        /// <summary>
        /// 连续发送电平定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _tmSend_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // Switching off before sending keeps the auto-reset timer from repeating the command.
            _tmSend!.Enabled = false;
            byte[]? bt = null;
            AmFunBuild.MasterVolSet(CSysMess.Dm.DevInfo.ProId, CSysMess.Dm.MainGain, true, ref bt);
        }


        /// <summary>
        /// 数据接收
        /// </summary>
        /// <param name="write"></param>
        /// <param name="recdata"></param>
        /// <param name="comId"></param>
        private void onDataReceived(byte[]? write, byte[]? recdata, ushort comId)
        {
            Dispatcher.Dispatch(async () =>
            {
                // Replies that arrive while the view is hidden are ignored.
                if (IsVisible)
                {
                    await Task.Delay(2);
                    if (comId == 0x2001)
                    {
                        // Vol is held in hundredths of a volt: 1250 becomes "12.5V".
                        var vol = CSysMess.Dm.Vol.Vol / 100f;
                        lbl_V.Text = vol.ToString() + "V";
                    }
                    else if (comId == 0x1f01)
                    {
                        foreach (var item in grdst.Children)
                        {
                            if (item is LmtSta)
                            {
                                LmtSta lmtSta = (LmtSta)item;
                                // Each indicator reads its state from the entry keyed by its
                                // Output name.
                                lmtSta.State = CSysMess.Dm.LmtStaList[lmtSta.Output].State;
                            }
                        }
                    }


                }
            });
        }
    }
}
