/*
 * Drives an output-channel parametric EQ editor. It builds one selector button per entry in
 * CSysMess.Dm.HpList, then edits the bands of the selected channel through the eq curve control,
 * three steppers, hold-to-repeat gain buttons and numeric keypad popups. Band values live in
 * CSysMess.Dm.EqList, keyed by channel name. Gain and Q are stored as hundredths and divided by
 * 100 for display. Each edit path writes the stored band, redraws it with eq.setEq, then reaches
 * the device through AmFunBuild, either at once or through the _tmSend throttle. The selected
 * channel _chn and eq.CurrEqIndex together pick the band that every handler reads and writes.
 */
using CommunityToolkit.Maui.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using BradeNor;
using SgDev;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using NorviTix.UserCtl;
using NorviTix.UsrDisplayAlert;
using System.Data;
using System.Timers;
using System.Threading.Tasks;

namespace NorviTix.Views
{

    public partial class Pg006 : ContentView, IVew
    {
        /// <summary>
        /// Key of the selected channel in EqList, in the "Out"+index form that InitilCtr gives the
        /// buttons. The digits after "Out" are parsed as the byte channel number sent to the
        /// device, so "Out3" sends 3.
        /// </summary>
        string _chn = "Out0";
        /// <summary>
        /// True while the channel counts as bypassed. It drives lbl_Bypass and is recomputed by
        /// RefreshPage and toggled by BypassEq.
        /// </summary>
        bool _eqBypass = true;
        /// <summary>
        /// Throttle for single-band sends; see _tmSend_Elapsed.
        /// </summary>
        private TimerEx _tmSend;
        /// <summary>
        /// Repeat timer for the gain buttons, enabled only between a Pressed and a Released
        /// handler.
        /// </summary>
        private TimerEx _tm;
        /// <summary>
        /// Moment the gain button went down; _tm_Elapsed uses it to speed up after one second of
        /// holding.
        /// </summary>
        internal DateTime mouseDownTime;
        /// <summary>
        /// Gain step in stored hundredths, so 100 means a step of 1.00 on screen.
        /// </summary>
        private float _increment = 100;
        /// <summary>
        /// Direction of the held gain button: 1 means up, -1 means down and 0 means none.
        /// </summary>
        internal int _cbtn;
        /// <summary>
        /// Selector buttons keyed by channel name. InitilCtr rebuilds them, and ch_Clicked walks
        /// them to reset highlights.
        /// </summary>
        Dictionary<string, ChBtn> _dicBtn = new Dictionary<string, ChBtn>();

        /// <summary>
        /// Hooks the curve control's events and builds both timers disabled, so nothing is sent
        /// until an edit enables one.
        /// </summary>
        public Pg006()
        {
            InitializeComponent();
            eq.ValueChanged += eq_ValueChanged;
            eq.ClickedCallback += eq_ClickedCallback;
            eq.PressedCallback += eq_PressedCallback;
            eq.InitiCallback += eq_InitiCallback;
            _tmSend = new TimerEx();
            _tmSend.Interval = 150;
            _tmSend.AutoReset = true;
            _tmSend.Elapsed += _tmSend_Elapsed;
            _tm = new TimerEx();
            _tm.Interval = 150;
            _tm.AutoReset = true;
            _tm.Elapsed += _tm_Elapsed;
            eq.Slv = scrollViewForEq;
        }

        /// <summary>
        /// Rebuilds the channel selector on the main thread from CSysMess.Dm.HpList. Up to 8
        /// channels each get a star-sized Grid column; with more, the buttons go into the scrolling
        /// stack vsl at 110 wide. Button i gets key "Out"+i and label "OUT "+(i+1), so 10 channels
        /// give Out0..Out9 labelled OUT 1..OUT 10. It is async void, so callers cannot await it.
        /// </summary>
        public async void InitilCtr()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Clearing the containers and _dicBtn first lets this run again, because
                // Dictionary.Add throws on a repeated key.
                vsl.Clear();
                grd.Children.Clear();
                grd.ColumnDefinitions.Clear();
                _dicBtn.Clear();
                if (CSysMess.Dm.HpList.Count <= 8)
                {
                    vsl.IsVisible = false;
                    grd.IsVisible = true;
                }
                else
                {
                    vsl.IsVisible = true;
                    grd.IsVisible = false;
                }
                for (int i = 0; i < CSysMess.Dm.HpList.Count; i++)
                {
                    string key = "Out" + i.ToString();
                    string text = "OUT " + (i + 1).ToString();
                    ChBtn ch = new ChBtn
                    {
                        Text = text,
                        Channel = key,
                        ChkIsVisible = false,
                        VerticalOptions = LayoutOptions.Fill
                    };
                    // Only the first button is drawn highlighted, matching the initial _chn value
                    // of "Out0".
                    if (i == 0)
                    {
                        ch.BackColor = Color.FromRgb(82, 82, 82);
                        ch.TextColor = Color.FromRgb(0, 150, 255);
                    }
                    ch.Clicked += ch_Clicked;
                    _dicBtn.Add(key, ch);
                    if (CSysMess.Dm.HpList.Count <= 8)
                    {
                        ch.HorizontalOptions = LayoutOptions.Fill;
                        grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                        Grid.SetColumn(ch, i);
                        grd.Children.Add(ch);
                    }
                    else
                    {
                        ch.WidthRequest = 110;
                        vsl.Add(ch);
                    }

                    // A 1-wide black separator follows every button except the last. In the grid
                    // it shares the button's column and sits at its right edge through
                    // LayoutOptions.End.
                    if (i < CSysMess.Dm.HpList.Count - 1)
                    {
                        Image line = new Image
                        {
                            WidthRequest = 1,
                            Background = Colors.Black,
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Fill
                        };
                        if (CSysMess.Dm.HpList.Count <= 8)
                        {
                            Grid.SetColumn(line, i);
                            grd.Children.Add(line);
                        }
                        else
                        {
                            vsl.Add(line);
                        }
                    }
                    // Yields between buttons, so the main thread can handle other work while a
                    // long list is built.
                    await Task.Delay(1);
                }
            });
        }
        /// <summary>
        /// Redraws every band of _chn on the curve and loads the current band into the steppers.
        /// Any band with Bypass 0 clears _eqBypass, so the label shows only when all bands are
        /// bypassed; with no bands it stays true. Stored values are divided by 100, so a Gain of
        /// -350 displays as -3.5.
        /// </summary>
        public void RefreshPage()
        {
            eq.PeqCount = CSysMess.Dm.EqList[_chn].Keys.Count;
            _eqBypass = true;
            for (int j = 0; j < CSysMess.Dm.EqList[_chn].Keys.Count; j++)
            {
                if (CSysMess.Dm.EqList[_chn][j].Bypass == 0 && _eqBypass)
                {
                    _eqBypass = false;
                }
                eq.setEq(j,
                    CSysMess.Dm.EqList[_chn][j].Type,
                    CSysMess.Dm.EqList[_chn][j].Fc,
                    CSysMess.Dm.EqList[_chn][j].Gain / 100f,
                    CSysMess.Dm.EqList[_chn][j].Q / 100f,
                    CSysMess.Dm.EqList[_chn][j].Bypass);
            }
            lbl_Bypass.IsVisible = _eqBypass;
            // The stepper Value setters below raise no ValueChanged, so nothing is sent back.
            upd_Fc.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc;
            upd_Q.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f;
            upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;
        }

        /// <summary>
        /// A press on a band shows the gain step buttons and loads that band, now eq.CurrEqIndex,
        /// into the steppers.
        /// </summary>
        private void eq_PressedCallback(object? sender, CurveEventArgs e)
        {
            btn_Add.IsVisible = true;
            btn_Dec.IsVisible = true;
            upd_Fc.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc;
            upd_Q.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f;
            upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;
        }

        /// <summary>
        /// Hides the gain step buttons that eq_PressedCallback shows.
        /// </summary>
        private void eq_ClickedCallback(object? sender, CurveEventArgs e)
        {
            btn_Add.IsVisible = false;
            btn_Dec.IsVisible = false;
        }

        /// <summary>
        /// The curve control's init callback triggers the first full redraw of the selected
        /// channel.
        /// </summary>
        private void eq_InitiCallback(object? sender, CurveEventArgs e)
        {
            RefreshPage();
        }

        /// <summary>
        /// A drag on the curve copies band e.Index from eq.MainPeqList back into stored units, so a
        /// gain of 2.5 becomes 250. The send is left to the throttle timer. Convert.ToUInt16 rounds
        /// Fc to the nearest whole number, while the short casts for Gain and Q drop the fraction.
        /// </summary>
        private void eq_ValueChanged(object? sender, CurveEventArgs e)
        {
            CSysMess.Dm.EqList[_chn][e.Index].Gain = (short)(eq.MainPeqList[e.Index].Gain * 100);
            CSysMess.Dm.EqList[_chn][e.Index].Fc = Convert.ToUInt16(eq.MainPeqList[e.Index].Fc);
            CSysMess.Dm.EqList[_chn][e.Index].Q = (short)(eq.MainPeqList[e.Index].Q * 100);
            upd_Fc.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc;
            upd_Q.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f;
            upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;
            _tmSend.Enabled = true;
        }

        /// <summary>
        /// Asks for confirmation, then restores every band of _chn to defaults from the DeviceDt
        /// row whose proid matches the device. Band i takes the i-th comma-separated value of eqfc,
        /// every band shares the single eqq value, and Gain, Type and Bypass become 0. The whole
        /// channel is sent in one ChEqMultiSet call without the throttle. It returns with nothing
        /// changed if the user cancels or no row matches.
        /// </summary>
        public async void ResetEq()
        {
            DisplayAlertEx customAlert = new DisplayAlertEx
            {
                Title = "Question",
                Message = "Reset all equalization for this channel?",
                OkText = "Yes",
                CancelText = "Cancel",
                DialogType = DisplayAlertEx.TipsType.YesNo,
            };
            await Application.Current.MainPage.ShowPopupAsync(customAlert);
            var r = await customAlert.ResultTask;
            if (r != DisplayAlertEx.DialogReslut.OK) return;

            // Single quotes in the id are doubled because DataTable.Select takes a filter
            // expression in which strings are quoted literals.
            var drs = AppCommon.DeviceDt.Select("proid='" + CSysMess.Dm.DevInfo.ProId.ToString().Replace("'", "''") + "'");
            if (drs.Length == 0) return;
            string[] str_eqFc = drs[0]["eqfc"].ToString().Split(',');
            string str_eqQ = drs[0]["eqq"].ToString();
            for (int i = 0; i < CSysMess.Dm.EqList[_chn].Keys.Count; i++)
            {
                CSysMess.Dm.EqList[_chn][i].Bypass = 0;
                CSysMess.Dm.EqList[_chn][i].Fc = Convert.ToUInt16(str_eqFc[i]);
                CSysMess.Dm.EqList[_chn][i].Gain = 0;
                CSysMess.Dm.EqList[_chn][i].Q = Convert.ToInt16(str_eqQ);
                CSysMess.Dm.EqList[_chn][i].Type = 0;
                eq.setEq(i,
                    CSysMess.Dm.EqList[_chn][i].Type,
                    CSysMess.Dm.EqList[_chn][i].Fc,
                    CSysMess.Dm.EqList[_chn][i].Gain / 100f,
                    CSysMess.Dm.EqList[_chn][i].Q / 100f,
                    CSysMess.Dm.EqList[_chn][i].Bypass);
            }
            byte[]? arr = null;
            byte ch = byte.Parse(_chn.Replace("Out", ""));
            AmFunBuild.ChEqMultiSet(CSysMess.Dm.DevInfo.ProId, 0, ch, CSysMess.Dm.EqList[_chn], true, ref arr);
            // Every band was just given Bypass 0, so the channel no longer counts as bypassed.
            _eqBypass = false;
            lbl_Bypass.IsVisible = _eqBypass;
            upd_Fc.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc;
            upd_Q.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f;
            upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;
        }

        /// <summary>
        /// Toggles bypass for the whole channel. Each band gets Bypass 1 or 0 from the new flag,
        /// replacing its own value, and the result is sent with ChEqMultiBpSet. For example, if one
        /// band of several was active, _eqBypass was false, so every band becomes bypassed.
        /// </summary>
        public void BypassEq()
        {
            if (_eqBypass)
            {
                _eqBypass = false;
            }
            else
            {
                _eqBypass = true;
            }
            for (int i = 0; i < CSysMess.Dm.EqList[_chn].Keys.Count; i++)
            {
                CSysMess.Dm.EqList[_chn][i].Bypass = (byte)(_eqBypass ? 1 : 0);
                eq.setEq(i,
                    CSysMess.Dm.EqList[_chn][i].Type,
                    CSysMess.Dm.EqList[_chn][i].Fc,
                    CSysMess.Dm.EqList[_chn][i].Gain / 100f,
                    CSysMess.Dm.EqList[_chn][i].Q / 100f,
                    CSysMess.Dm.EqList[_chn][i].Bypass);
            }
            byte[]? arr = null;
            byte ch = byte.Parse(_chn.Replace("Out", ""));
            AmFunBuild.ChEqMultiBpSet(CSysMess.Dm.DevInfo.ProId, 0, ch, CSysMess.Dm.EqList[_chn], true, ref arr);
            lbl_Bypass.IsVisible = _eqBypass;
        }

        /// <summary>
        /// Switches the selected channel. It resets every button to the normal colours, highlights
        /// the clicked one, handles a pending throttled send, then changes _chn and redraws.
        /// </summary>
        private void ch_Clicked(object? sender, EventArgs e)
        {
            ChBtn ch = (ChBtn)sender;
            foreach (string key in _dicBtn.Keys)
            {
                ChBtn btn = _dicBtn[key];
                btn.BackColor = Color.FromRgb(42, 42, 42);
                btn.TextColor = Colors.White;
            }
            ch.BackColor = Color.FromRgb(82, 82, 82);
            ch.TextColor = Color.FromRgb(0, 150, 255);
            if (_tmSend.Enabled) _tmSend_Elapsed(_tmSend, null);
            _chn = ch.Channel;
            RefreshPage();
        }

        private void _tmSend_Elapsed(object? sender, ElapsedEventArgs e)
        {
            // The timer auto-resets, so it is switched off first; each edit re-enables it, so a
            // drag fires at most one ChEqSet every 150 ms with the latest stored values instead of
            // one per move. Channel and band are read on the UI thread, where they change; a change
            // still waiting when the channel is switched is sent first.
            _tmSend.Enabled = false;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                byte[]? arr = null;
                byte ch = byte.Parse(_chn.Replace("Out", ""));
                AmFunBuild.ChEqSet(CSysMess.Dm.DevInfo.ProId, 0, ch, (byte)eq.CurrEqIndex, CSysMess.Dm.EqList[_chn][eq.CurrEqIndex], true, ref arr);
            });
        }

        /// <summary>
        /// Runs on a timer thread, so the step is dispatched to the UI thread. Each tick moves the
        /// held band's gain by _increment and clamps it to ±1500, shown as ±15.00: stepping up from
        /// 1450 gives 1500, not 1550. Only a real change updates the curve and stepper and arms
        /// _tmSend, so holding at the limit sends nothing more.
        /// </summary>
        private void _tm_Elapsed(object? sender, ElapsedEventArgs e)
        {
            Dispatcher.Dispatch(new Action(() =>
            {
                // Hold-to-repeat: after one second of holding, the step rate goes from 150 ms to
                // 20 ms. The Released handlers set the interval back, and a tick still queued then
                // does nothing.
                if (_cbtn == 0) return;
                TimeSpan elapsedTime = new TimeSpan(DateTime.Now.Ticks - mouseDownTime.Ticks);
                if (elapsedTime.TotalMilliseconds > 1000)
                    _tm.Interval = 20;
                float gain = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain;
                if (_cbtn == 1)
                {
                    if (gain + _increment <= 1500f)
                        gain += _increment;
                    else
                        gain = 1500f;
                }
                else if (_cbtn == -1)
                {
                    if (gain - _increment >= -1500f)
                        gain -= _increment;
                    else
                        gain = -1500f;
                }
                if (gain != CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain)
                {
                    CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain = (short)gain;
                    eq.setEq(eq.CurrEqIndex,
                    CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
                    CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                    CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
                    CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
                    CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
                    upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;
                    _tmSend.Enabled = true;
                }

            }));
        }
        /// <summary>
        /// The next hold runs at the 200 ms interval set here until the one-second speed-up.
        /// </summary>
        private void btn_Add_Released(object? sender, EventArgs e)
        {
            _tm.Enabled = false;
            _tm.Interval = 200f;
            _cbtn = 0;
        }

        /// <summary>
        /// The first step happens on the press itself, clamped to 1500, and goes out at once with
        /// ChEqSet rather than through the throttle; _tm then repeats it while the button is held.
        /// Example: a gain of 1450 plus 100 reaches the clamp and stores 1500.
        /// </summary>
        private void btn_Add_Pressed(object? sender, EventArgs e)
        {
            if (CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain + (short)_increment >= 1500)
            {
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain = 1500;
            }
            else
            {
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain += (short)_increment;
            }
            eq.setEq(eq.CurrEqIndex,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
            byte[]? arr = null;
            byte ch = byte.Parse(_chn.Replace("Out", ""));
            AmFunBuild.ChEqSet(
                CSysMess.Dm.DevInfo.ProId,
                0,
                ch,
                (byte)eq.CurrEqIndex,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex],
                true,
                ref arr);
            upd_Fc.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc;
            upd_Q.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f;
            upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;

            // Direction and start time are set before _tm is enabled, so its first tick sees them.
            _cbtn = 1;
            mouseDownTime = DateTime.Now;
            _tm.Enabled = true;
        }

        /// <summary>
        /// Mirrors btn_Add_Pressed towards -1500, so a step down from -1450 stores -1500. The step
        /// is sent at once, then _tm repeats it while held.
        /// </summary>
        private void btn_Dec_Pressed(object? sender, EventArgs e)
        {
            if (CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain - (short)_increment <= -1500)
            {
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain = -1500;
            }
            else
            {
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain -= (short)_increment;
            }
            eq.setEq(eq.CurrEqIndex,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
            byte[]? arr = null;
            byte ch = byte.Parse(_chn.Replace("Out", ""));
            AmFunBuild.ChEqSet(
                CSysMess.Dm.DevInfo.ProId,
                0,
                ch,
                (byte)eq.CurrEqIndex,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex],
                true,
                ref arr);
            upd_Gain.Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f;
            _cbtn = -1;
            mouseDownTime = DateTime.Now;
            _tm.Enabled = true;
        }

        /// <summary>
        /// Same reset as btn_Add_Released: stops the repeat, sets the 200 ms interval and clears
        /// the direction.
        /// </summary>
        private void btn_Dec_Released(object? sender, EventArgs e)
        {
            _tm.Enabled = false;
            _tm.Interval = 200f;
            _cbtn = 0;
        }

        /// <summary>
        /// Shows the copy popup sized to the channel count. For each target channel it replaces
        /// band j with Copy() of source band j, then sends the target with ChEqMultiSet. Source
        /// bands beyond the target's count are skipped, and a target with more bands keeps its
        /// extra ones.
        /// </summary>
        private async void btn_Copy_Clicked(object? sender, EventArgs e)
        {
            var pop = new PopCopy();
            pop.ChNum = CSysMess.Dm.HpList.Count;
            await Application.Current.MainPage.ShowPopupAsync(pop);
            string fromChn = pop.FromChn;
            foreach (var toChn in pop.ToChnList)
            {
                for (int j = 0; j < CSysMess.Dm.EqList[fromChn].Count; j++)
                {
                    if (j <= CSysMess.Dm.EqList[toChn].Count - 1)
                        CSysMess.Dm.EqList[toChn][j] = CSysMess.Dm.EqList[fromChn][j].Copy();
                }
                byte[]? arr = null;
                byte ch = byte.Parse(toChn.Replace("Out", ""));
                AmFunBuild.ChEqMultiSet(CSysMess.Dm.DevInfo.ProId, 0, ch, CSysMess.Dm.EqList[toChn], true, ref arr);
            }
        }

        /// <summary>
        /// Stepper edits write the stored band and redraw it, then arm _tmSend instead of sending.
        /// Rapid stepping therefore collapses into throttled sends. The (UInt16) cast drops any
        /// fraction of the stepper value.
        /// </summary>
        private void upd_Fc_ValueChanged(object? sender, EventArgs e)
        {
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc = (UInt16)upd_Fc.Value;
            eq.setEq(eq.CurrEqIndex,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
            _tmSend.Enabled = true;
        }

        /// <summary>
        /// Scaled by 100 into stored form, so a stepper Q of 1.5 is stored as 150; the send goes
        /// through the throttle.
        /// </summary>
        private void upd_Q_ValueChanged(object? sender, EventArgs e)
        {
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q = (short)(upd_Q.Value * 100);
            eq.setEq(eq.CurrEqIndex,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
            _tmSend.Enabled = true;
        }

        /// <summary>
        /// Scaled by 100 into stored form, so a stepper gain of -2.5 is stored as -250; the send
        /// goes through the throttle.
        /// </summary>
        private void upd_Gain_ValueChanged(object? sender, EventArgs e)
        {
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain = (short)(upd_Gain.Value * 100);
            eq.setEq(eq.CurrEqIndex,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
            CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
            _tmSend.Enabled = true;
        }

        /// <summary>
        /// Opens a keypad for whole numbers from 20 to 20000; keyValueChanged applies the entry.
        /// The popup is not awaited, so this returns at once.
        /// </summary>
        private void upd_Fc_ValueClicked(object? sender, EventArgs e)
        {
            PopKeyBoard pop = new PopKeyBoard
            {
                Places = 0,
                OptType = "Fc",
                MaxValue = 20000f,
                MinValue = 20f,
                Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
            };
            pop.ValueChanged += keyValueChanged;
            Application.Current.MainPage.ShowPopupAsync(pop);
        }

        /// <summary>
        /// The gain keypad takes whole numbers from -15 to 15, shown in display units;
        /// keyValueChanged multiplies the entry by 100 for storage.
        /// </summary>
        private void upd_Gain_ValueClicked(object? sender, EventArgs e)
        {
            PopKeyBoard pop = new PopKeyBoard
            {
                Places = 0,
                OptType = "Gain",
                MaxValue = 15f,
                MinValue = -15f,
                Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
            };
            pop.ValueChanged += keyValueChanged;
            Application.Current.MainPage.ShowPopupAsync(pop);
        }

        /// <summary>
        /// Shared by all three keypads, with OptType picking the field. The stepper is set first
        /// and the stored value is read back from it, so for example Gain 5 is stored as 500. The
        /// band is then sent at once with ChEqSet rather than through the throttle. An OptType
        /// matching none of the three still sends the current band unchanged.
        /// </summary>
        private void keyValueChanged(object? sender, EventArgs e)
        {
            PopKeyBoard pop = sender as PopKeyBoard;
            if (pop.OptType == "Fc")
            {
                upd_Fc.Value = pop.Value;
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc = (UInt16)upd_Fc.Value;
                eq.setEq(eq.CurrEqIndex,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);

            }
            else if (pop.OptType == "Q")
            {
                upd_Q.Value = pop.Value;
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q = (short)(upd_Q.Value * 100);
                eq.setEq(eq.CurrEqIndex,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);

            }
            else if (pop.OptType == "Gain")
            {
                upd_Gain.Value = pop.Value;
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain = (short)(upd_Gain.Value * 100);
                eq.setEq(eq.CurrEqIndex,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Type,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100f,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Bypass);

            }
            byte[]? arr = null;
            byte ch = byte.Parse(_chn.Replace("Out", ""));
            AmFunBuild.ChEqSet(
                CSysMess.Dm.DevInfo.ProId, 
                0, 
                ch, 
                (byte)eq.CurrEqIndex, 
                CSysMess.Dm.EqList[_chn][eq.CurrEqIndex], 
                true, 
                ref arr);
        }

        /// <summary>
        /// The Q keypad allows two decimals from 0.3 to 15. keyValueChanged stores the entry times
        /// 100, so 1.25 becomes 125.
        /// </summary>
        private void upd_Q_ValueClicked(object? sender, EventArgs e)
        {
            PopKeyBoard pop = new PopKeyBoard
            {
                Places = 2,
                OptType = "Q",
                MaxValue = 15f,
                MinValue = 0.3f,
                Value = CSysMess.Dm.EqList[_chn][eq.CurrEqIndex].Q / 100f,
            };
            pop.ValueChanged += keyValueChanged;
            Application.Current.MainPage.ShowPopupAsync(pop);
        }
    }
}
