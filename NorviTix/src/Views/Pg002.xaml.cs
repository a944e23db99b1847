/*
 * Shows one gain slider per output channel, stacked in an absolute layout, plus a master control
 * named main, all mirrored from Dm.ChGainList and Dm.MainGain. Channel gains are stored as
 * hundredths, so values are multiplied or divided by 100 when they pass between control and model.
 * Slider changes update the model at once but reach the device only when a 150 ms timer fires
 * after the last change, together with a channel linked to the changed one through _linkList. Mute
 * clicks are sent immediately. RefreshPage copies model values back into the controls once
 * InitilCtr has finished.
 */
using System.Buffers.Text;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using NorviTix.UserCtl;
using SgDev;
using static SgDev.CSysMess;

namespace NorviTix.Views
{
    public partial class Pg002 : ContentView, IVew
    {
        /// <summary>
        /// Each entry names two linked channels as OutA-OutB, split on the dash; moving one channel
        /// moves its partner by the same amount.
        /// </summary>
        private List<string> _linkList = new List<string>();
        /// <summary>
        /// Controls keyed by Out0, Out1 and so on, matching the keys of Dm.ChGainList.
        /// </summary>
        private Dictionary<string, GainItem> _itemlist = new Dictionary<string, GainItem>();
        /// <summary>
        /// Debounce timer; its Output holds the key of the channel waiting to be sent, or main for
        /// the master control.
        /// </summary>
        private TimerEx _tm;
        private bool _isIniti = false;

        public Pg002()
        {
            InitializeComponent();
            _tm = new TimerEx();
            _tm.Interval = 150;
            _tm.AutoReset = true;
            _tm.Elapsed += tm_Elapsed;

        }

        public async void InitilCtr()
        {

            // A control count equal to the channel count is taken as already built, so the rebuild
            // is skipped.
            if (vsl.Children.Count == Dm.ChGainList.Count) return;
            _isIniti = false;
            main.Slv = slv;
            _itemlist.Clear();
            _linkList.Clear();
            vsl.Children.Clear();
            int hei = 85;
            // 批量加载控件(减少UI线程阻塞)
            int batchSize = 2;
            for (int i = 0; i < Dm.ChGainList.Count; i++)
            {
                GainItem item = new GainItem();
                item.Slv = slv;
                var key = "Out" + i.ToString();
                var val = "OUT " + (i + 1).ToString();
                item.StyleId = key;
                item.HeightRequest = hei;
                // Each row sits at i * 85 with height 84, leaving a one-unit gap, so row 2 starts
                // at 170; width is proportional, so 1 means full width.
                AbsoluteLayout.SetLayoutBounds(item, new Rect(0, i * hei, 1, hei-1));
                AbsoluteLayout.SetLayoutFlags(item, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.WidthProportional);
                item.MaximumHeightRequest = 100;
                item.Text = val;
                item.Channel = key;
                item.Unit = "dB";
                // Model gains are hundredths, so -1250 shows as -12.5.
                item.Value = Dm.ChGainList[key].Gain / 100F;
                item.Mute = Dm.ChGainList[key].Mute;
                item.ValueChanged += onValueChanged;
                item.MuteClicked += onMuteClicked;
                if (!_itemlist.ContainsKey(key))
                {
                    _itemlist.Add(key, item);
                    vsl.Children.Add(item);
                }
               
                // Yields after every second control so the UI thread can keep drawing during a
                // long build.
                if ((i + 1) % batchSize == 0)
                {
                    await Task.Yield();
                }
            }
            pbar.IsRunning = false;
            pbar.IsVisible = false;
            slv.IsVisible = true;
            _isIniti = true;
        }

        public async void RefreshPage()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (!_isIniti)
                    return;
                foreach (var key in _itemlist.Keys)
                {
                    var item = _itemlist[key];
                    item.Value = Dm.ChGainList[key].Gain / 100F;
                    item.Mute = Dm.ChGainList[key].Mute;
                }
                main.Value = Dm.MainGain.Gain;
                main.Mute = Dm.MainGain.Mute;
                await Task.Delay(1);

            });
        }

        private void onMuteClicked(object sender, EventArgs e)
        {
            GainItem item = sender as GainItem;
            // Mute changes skip the timer and are sent at once with the channel's current gain
            // record.
            Dm.ChGainList[item.Channel].Mute = item.Mute;
            byte[] hex = null;
            byte cs = byte.Parse(item.Channel.Replace("Out", ""));
            AmFunBuild.ChGainSet(Dm.DevInfo.ProId, 0, cs, Dm.ChGainList[item.Channel], true, ref hex);
        }

        private void onValueChanged(object sender, EventArgs e)
        {
            GainItem item = sender as GainItem;
            // Computed before the model is overwritten so that a linked channel can follow by the
            // same step: an old gain of -1000 and a new value of -8.5 give (-850 + 1000) / 100 =
            // 1.5.
            var delta = (item.Value*100 - Dm.ChGainList[item.StyleId].Gain) / 100;
            Dm.ChGainList[item.Channel].Gain = Convert.ToInt16(item.Value * 100);
            foreach (var link in _linkList)
            {
                var arrCh = link.Split('-');
                if (arrCh[0].EndsWith(item.Channel) || arrCh[1].EndsWith(item.Channel))
                {

                    // Removing this channel's name and the dash leaves the partner key, so
                    // Out0-Out2 with Out0 gives Out2.
                    var ch = link.Replace(item.Channel, "").Replace("-", "");
                    var g = _itemlist[ch];
                    if (g is not null)
                    {
                        var oldval = g.Value;
                        // The partner is clamped to its own range, and every branch breaks, so
                        // only the first matching link is moved.
                        if (oldval + delta > g.MaxValue)
                        {
                            g.Value = g.MaxValue;
                            Dm.ChGainList[ch].Gain = (short)(g.Value * 100);
                            break;
                        }
                        if (oldval + delta < g.MinValue)
                        {
                            g.Value = g.MinValue;
                            Dm.ChGainList[ch].Gain = (short)(g.Value * 100);
                            break;
                        }
                        g.Value = oldval + delta;
                        Dm.ChGainList[ch].Gain = (short)(g.Value * 100);
                        break;
                    }



                }
            }
            // Restarts the 150 ms timer so that a slider drag sends one command after it settles,
            // not one per step. A change still waiting for another channel is sent first.
            if (_tm.Enabled && _tm.Output != item.Channel) tm_Elapsed(_tm, null);
            // Records which channel the next timer tick must send.
            _tm.Output = item.Channel;
            _tm.Enabled = true;
        }

        private void tm_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // Disabled first because the timer auto-resets; without this it would resend every 150
            // ms.
            _tm.Enabled = false;
            byte[] hex = null;
            if (_tm.Output == "main")
            {
               
                AmFunBuild.MasterVolSet(Dm.DevInfo.ProId, Dm.MainGain, true, ref hex);
                return;
            }
            // Out5 parses to channel 5; the partner found below is sent the same way, so linked
            // channels stay in step on the device.
            byte ch = byte.Parse(_tm.Output.Replace("Out", ""));
            AmFunBuild.ChGainSet(Dm.DevInfo.ProId, 0, ch, Dm.ChGainList[_tm.Output], true, ref hex);

            foreach (var link in _linkList)
            {
                var arrCh = link.Split('-');
                if (arrCh[0].EndsWith(_tm.Output) || arrCh[1].EndsWith(_tm.Output))
                {

                    var ch2 = link.Replace(_tm.Output, "").Replace("-", "");

                    ch = byte.Parse(ch2.Replace("Out", ""));
                    AmFunBuild.ChGainSet(Dm.DevInfo.ProId, 0, ch, Dm.ChGainList[ch2], true, ref hex);

                    break;
                }
            }
        }

        private void main_ValueChanged(object sender, EventArgs e)
        {
            // main.Value is converted to a byte with no scaling, unlike the factor of 100 used for
            // each channel.
            Dm.MainGain.Gain = Convert.ToByte(main.Value);
            // As with channel sliders, a change still pending for another target is sent before
            // the timer is pointed at main.
            if (_tm.Enabled && _tm.Output != "main") tm_Elapsed(_tm, null);
            _tm.Output = "main";
            _tm.Enabled = true;
        }

        private void main_MuteClicked(object sender, EventArgs e)
        {
            // Master mute is sent immediately rather than through the timer.
            Dm.MainGain.Mute = main.Mute;
            byte[] hex = null;
            AmFunBuild.MasterVolSet(Dm.DevInfo.ProId, Dm.MainGain, true, ref hex);
        }
    }
}
