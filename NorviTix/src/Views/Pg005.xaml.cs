/*
 * Shows and edits the parametric EQ of the "In" channel, keeping the bands in Dm.EqList in step
 * with the eq curve control and the device. Curve drags copy values into Dm.EqList and start
 * _tmSend, whose first tick sends the current band. The add and decrease buttons change gain at
 * once, then _tm repeats the step while the button is held. Reset and bypass rewrite every band
 * and send them all in one message. Gain and Q are stored as hundredths and divided by 100 for the
 * curve, so a stored gain of 1500 draws as 15.
 */
using System;
using System.Data;
using System.Linq;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using NorviTix.UsrDisplayAlert;
using SgDev;
using NorviTix.UserCtl;
using static SgDev.CSysMess;

namespace NorviTix.Views;

public partial class Pg005 :  IVew
    {
        /// <summary>
        /// Delays the send of the current band after a change; its first tick turns it off.
        /// </summary>
        private TimerEx _tmSend;
        /// <summary>
        /// Auto-repeat timer for a held add or decrease button, active while _cbtn is nonzero.
        /// </summary>
        private TimerEx _tm;
        internal DateTime mouseDownTime;
        /// <summary>
        /// Direction of the held button: 1 add, -1 decrease, 0 none.
        /// </summary>
        internal int _cbtn;
        /// <summary>
        /// Key into Dm.EqList that selects which channel's bands this page edits.
        /// </summary>
        private string _chn = "In";
        /// <summary>
        /// True when every band is bypassed; it drives lbl_Bypass.
        /// </summary>
        private bool _eqBypass = true;
        /// <summary>
        /// Gain step in stored hundredths, so one press moves the displayed gain by 1.
        /// </summary>
        private float _increment = 100f;

        /// <summary>
        /// Both timers start at 150 ms; the release handlers set _tm back to 200 ms, so later holds
        /// start at that rate.
        /// </summary>
        public Pg005()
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
            eq.Slv = slv;

        }

        public void InitilCtr()
        {

        }

        /// <summary>
        /// Places each frequency label under its spot on the curve. Text such as "2k" has the k
        /// removed and is scaled by 1000, giving 2000; the left margin is the curve offset minus
        /// half the 50-unit width, which centres the label on that frequency. Label text must parse
        /// as a number in the invariant culture, or Parse throws.
        /// </summary>
        private async void SetFcView()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                foreach (var vw in hsl.Children)
                {
                    if (vw is Label)
                    {
                        var lbl = (Label)vw;
                        lbl.WidthRequest = 50;
                        lbl.HeightRequest = 40;
                        var str = lbl.Text;
                        float fc = 0f;
                        if (str.Contains("k"))
                        {
                            fc = Single.Parse(str.Replace("k", ""), System.Globalization.CultureInfo.InvariantCulture) * 1000;
                        }
                        else
                        {
                            fc = Single.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                        }

                        float x = eq.GetOffsetX(fc) - (float)(lbl.WidthRequest / 2);
                        lbl.Margin = new Thickness(x, 0, 0, 0);
                        await Task.Delay(1);
                    }

                }
            });
        }

        /// <summary>
        /// Pushes every stored band into the curve control. _eqBypass starts true and is cleared by
        /// the first band whose Bypass is 0, so the label shows only when all bands are bypassed,
        /// and also when the channel has no bands.
        /// </summary>
        public void RefreshPage()
        {
            //peq count
            eq.PeqCount = Dm.EqList[_chn].Keys.Count;

            _eqBypass = true;
            //peq

            for (int i = 0; i < Dm.EqList[_chn].Keys.Count; i++)
            {
                if (Dm.EqList[_chn][i].Bypass == 0 && _eqBypass)
                {
                    _eqBypass = false;
                }
                eq.setEq(i, Dm.EqList[_chn][i].Type, (float)Dm.EqList[_chn][i].Fc, (float)Dm.EqList[_chn][i].Gain / 100,
                            (float)Dm.EqList[_chn][i].Q / 100, Dm.EqList[_chn][i].Bypass);
            }

            lbl_Bypass.IsVisible = _eqBypass;

        }

        /// <summary>
        /// Pressing a point on the curve shows the gain buttons; a click hides them again.
        /// </summary>
        private void eq_PressedCallback(object? sender, BradeNor.CurveEventArgs e)
        {
            btn_Add.IsVisible = true;
            btn_Dec.IsVisible = true;
        }

        private void eq_ClickedCallback(object? sender, BradeNor.CurveEventArgs e)
        {
            btn_Add.IsVisible = false;
            btn_Dec.IsVisible = false;
        }

        /// <summary>
        /// Label positions and curve contents are set here, after the control reports it is
        /// initialised, since GetOffsetX needs the control ready.
        /// </summary>
        private void eq_InitiCallback(object? sender, BradeNor.CurveEventArgs e)
        {
            SetFcView();
            RefreshPage();
        }

        /// <summary>
        /// Scales the curve's values back to stored units, so a gain of 3.5 becomes 350 and Fc is
        /// rounded to a whole number. Only the band in e.Index is updated.
        /// </summary>
        private void eq_ValueChanged(object? sender, BradeNor.CurveEventArgs e)
        {
            Dm.EqList[_chn][e.Index].Gain = (Int16)(eq.MainPeqList[e.Index].Gain * 100);
            Dm.EqList[_chn][e.Index].Fc = Convert.ToUInt16(eq.MainPeqList[e.Index].Fc);
            Dm.EqList[_chn][e.Index].Q = (Int16)(eq.MainPeqList[e.Index].Q * 100);
            _tmSend.Enabled = true;
        }

        public async void ResetEq()
        {

            var customAlert = new DisplayAlertEx
            {
                Title = "Question",
                Message = "Reset all equalization for this channel?",
                OkText = "Yes",
                CancelText = "Cancel",
                DialogType = DisplayAlertEx.TipsType.YesNo
            };
            await Application.Current.MainPage.ShowPopupAsync(customAlert);
            var userInput = await customAlert.ResultTask;
            if (userInput != DisplayAlertEx.DialogReslut.OK)
            {
                return;
            }
            // The default frequencies and Q come from the device table row whose proid matches the
            // connected device; with no match the confirmed reset does nothing.
            var findrow = AppCommon.DeviceDt.Select($"proid='{Dm.DevInfo.ProId.ToString()}'");
            if (findrow.Length == 0)
            {
                return;
            }

            // eqfc is a comma list read by band index, so it needs at least as many entries as the
            // channel has bands, or indexing throws.
            string[] fcList = findrow[0]["eqfc"].ToString().Split(',');
            string q = findrow[0]["eqq"].ToString();

            for (int i = 0; i < Dm.EqList[_chn].Keys.Count; i++)
            {

                // Each band returns to unbypassed, zero gain, type 0 and the table's Q, and the
                // curve is redrawn to match.
                Dm.EqList[_chn][i].Bypass = 0;
                Dm.EqList[_chn][i].Fc = Convert.ToUInt16(fcList[i]);
                Dm.EqList[_chn][i].Gain = 0;
                Dm.EqList[_chn][i].Q = Convert.ToInt16(q);
                Dm.EqList[_chn][i].Type = 0;
                eq.setEq(i, Dm.EqList[_chn][i].Type, (float)Dm.EqList[_chn][i].Fc, (float)Dm.EqList[_chn][i].Gain / 100,
                            (float)Dm.EqList[_chn][i].Q / 100, Dm.EqList[_chn][i].Bypass);
            }

            byte[] bdata = null;
            // All bands go to the device in one multi-band message.
            AmFunBuild.InEqMultiSet(Dm.DevInfo.ProId, 0, 0, Dm.EqList[_chn], true, ref bdata);

            // Every band was just unbypassed, so the bypass label is hidden.
            _eqBypass = false;
            lbl_Bypass.IsVisible = _eqBypass;
        }
        /// <summary>
        /// Flips the all-bands bypass state and writes it to every band, so bands that were
        /// bypassed one by one all take the new state.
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
            for (int i = 0; i < Dm.EqList[_chn].Keys.Count; i++)
            {
                Dm.EqList[_chn][i].Bypass = (byte)(_eqBypass ? 1 : 0);
                eq.setEq(i, Dm.EqList[_chn][i].Type, (float)Dm.EqList[_chn][i].Fc, (float)Dm.EqList[_chn][i].Gain / 100,
                            (float)Dm.EqList[_chn][i].Q / 100, Dm.EqList[_chn][i].Bypass);
            }
            byte[] bdata = null;
            // Sends the bypass flags of all bands in one message.
            AmFunBuild.InEqMultiBpSet(Dm.DevInfo.ProId, 0, 0, Dm.EqList[_chn], true, ref bdata);
            lbl_Bypass.IsVisible = _eqBypass;
        }

        private void _tmSend_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This is a one-shot send, so the timer is turned off again. Only the band under
            // eq.CurrEqIndex is sent, so it must still point at the band that was edited. Band and
            // gain are read on the UI thread, where they change.
            _tmSend.Enabled = false;
            this.Dispatcher.Dispatch(() =>
            {
                byte[] bdata = null;
                AmFunBuild.InEqSet(Dm.DevInfo.ProId, 0, 0, (byte)eq.CurrEqIndex, Dm.EqList["In"][eq.CurrEqIndex], true, ref bdata);
            });
        }

        private void _tm_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer ticks off the UI thread, so the work is dispatched to it.
            this.Dispatcher.Dispatch(() =>
            {
                // A tick still queued when the button is released does nothing.
                if (_cbtn == 0) return;
                // After the button has been held over a second, the repeat rate rises from the
                // initial interval to every 20 ms.
                if (new TimeSpan(DateTime.Now.Ticks - mouseDownTime.Ticks).TotalMilliseconds > 1000)
                {
                    _tm.Interval = 20;
                }

                // The step is clamped to the range -1500 to 1500; for example 1450 plus 100 gives
                // 1500, not 1550.
                float gain = Dm.EqList[_chn][eq.CurrEqIndex].Gain;
                if (_cbtn == 1)
                {
                    if (gain + _increment <= 1500)
                    {
                        gain += _increment;
                    }
                    else
                    {
                        gain = 1500;
                    }

                }
                else if (_cbtn == -1)
                {
                    if (gain - _increment >= -1500)
                    {
                        gain -= _increment;
                    }
                    else
                    {
                        gain = -1500;
                    }
                }

                // At a limit the gain no longer changes, so nothing is redrawn or sent while the
                // button stays held.
                if (gain != Dm.EqList[_chn][eq.CurrEqIndex].Gain)
                {
                    Dm.EqList[_chn][eq.CurrEqIndex].Gain = (short)gain;
                    eq.setEq(eq.CurrEqIndex, Dm.EqList[_chn][eq.CurrEqIndex].Type, (float)Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                                (float)Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100, (float)Dm.EqList[_chn][eq.CurrEqIndex].Q / 100,
                                 Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
                    _tmSend.Enabled = true;

                }
            });
        }

        /// <summary>
        /// Stops the repeat and clears the direction; ticks already queued then return early.
        /// </summary>
        private void btn_Add_Released(object sender, EventArgs e)
        {

            _tm.Enabled = false;
            _tm.Interval = 200;
            _cbtn = 0;
        }
        /// <summary>
        /// The first step and its send happen on press, before the repeat timer starts, so a short
        /// tap still changes gain once.
        /// </summary>
        private void btn_Add_Pressed(object sender, EventArgs e)
        {
            if (Dm.EqList[_chn][eq.CurrEqIndex].Gain + _increment >= 1500)
            {
                Dm.EqList[_chn][eq.CurrEqIndex].Gain = 1500;
            }
            else
            {
                Dm.EqList[_chn][eq.CurrEqIndex].Gain += (Int16)_increment;
            }
            eq.setEq(eq.CurrEqIndex, Dm.EqList[_chn][eq.CurrEqIndex].Type, (float)Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                                  (float)Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100, (float)Dm.EqList[_chn][eq.CurrEqIndex].Q / 100,
                               Dm.EqList[_chn][eq.CurrEqIndex].Bypass);
            byte[] bdata = null;
            AmFunBuild.InEqSet(Dm.DevInfo.ProId, 0, 0, (byte)eq.CurrEqIndex, Dm.EqList[_chn][eq.CurrEqIndex], true, ref bdata);

            // Direction and press time must be set before the timer starts, as the tick handler
            // reads both.
            _cbtn = 1;
            mouseDownTime = DateTime.Now;
            _tm.Enabled = true;
        }

        /// <summary>
        /// Mirror of btn_Add_Pressed that lowers gain, clamped at -1500.
        /// </summary>
        private void btn_Dec_Pressed(object sender, EventArgs e)
        {
            if (Dm.EqList[_chn][eq.CurrEqIndex].Gain - _increment <= -1500)
            {

                Dm.EqList[_chn][eq.CurrEqIndex].Gain = -1500;
            }
            else
            {
                Dm.EqList[_chn][eq.CurrEqIndex].Gain -= (Int16)_increment;
            }
            eq.setEq(eq.CurrEqIndex, Dm.EqList[_chn][eq.CurrEqIndex].Type, (float)Dm.EqList[_chn][eq.CurrEqIndex].Fc,
                                  (float)Dm.EqList[_chn][eq.CurrEqIndex].Gain / 100, (float)Dm.EqList[_chn][eq.CurrEqIndex].Q / 100,
                               Dm.EqList[_chn][eq.CurrEqIndex].Bypass);

            byte[] bdata = null;
            AmFunBuild.InEqSet(Dm.DevInfo.ProId, 0, 0, (byte)eq.CurrEqIndex, Dm.EqList[_chn][eq.CurrEqIndex], true, ref bdata);
            _cbtn = -1;
            mouseDownTime = DateTime.Now;
            _tm.Enabled = true;
        }
        private void btn_Dec_Released(object sender, EventArgs e)
        {
            _tm.Enabled = false;
            _tm.Interval = 200;
            _cbtn = 0;
        }
    }
