/*
 * Builds and maintains a mixing grid: one ChCnt row per output channel in Dm.ChGainList, each
 * holding one MixItem toggle per input, with gains read from Dm.MixList keyed by output and then
 * by input. InitilCtr must run first, because it sets _isIniti, which RefreshPage checks before
 * copying current gains from Dm.MixList back into every item. Clicking an item flips that input's
 * gain in the model and sends the whole output's mix through AmFunBuild.MixSet. Scrolling any row
 * scrolls the others to the same offset.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Platform;
using NorviTix.UserCtl;
using SgDev;
using static SgDev.CSysMess;


namespace NorviTix.Views
{
    public partial class Pg001 : ContentView, IVew
    {
        /// <summary>
        /// Set only after the grid is fully built, so RefreshPage does not walk a half-filled
        /// layout.
        /// </summary>
        private bool _isIniti = false;
        private Dictionary<ushort, string> _tList = new Dictionary<ushort, string>();

        public Pg001()
        {
            InitializeComponent();
            AppCommon.SetAndroidDisplay();

        }


        public async void InitilCtr()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                int count = Dm.ChGainList.Count;
                // The grid has one row per output, so a matching row count is taken as already
                // built and the rebuild is skipped; a changed channel count clears and rebuilds
                // everything.
                if (vsl.Children.Count == count) return;
                _isIniti = false;
                _tList.Clear();
                vsl.Children.Clear();
                DataRow[] drs = AppCommon.DeviceDt.Select($"proid='{Dm.DevInfo.ProId}'");
                if (drs.Length == 0)
                {
                    return;
                }
                // The number of input columns per row is the device's innum minus two; for innum
                // 10 the loop below creates 8 items.
                int inum = int.Parse(drs[0]["innum"].ToString())-2;
                for (int i = 0; i < count; i++)
                {
                    ChCnt ch = new ChCnt();
                    string _out = "Out" + i.ToString();
                    string _orout = "OUT " + (i + 1).ToString();

                    for (int j = 0; j < inum; j++)
                    {
                        string _in = "In" + j.ToString();
                        string _orin = "In " + (j + 1).ToString();
                        MixItem item = new MixItem();
                        item.Square = true;
                        item.WidthRequest = 80;
                        item.HeightRequest = 80;
                        item.MaximumHeightRequest = 80;
                        item.MaximumWidthRequest = 80;
                        // Rows with four or fewer inputs get wider side margins to spread the
                        // items out.
                        if (inum <= 4)
                        {
                            item.Margin = new Thickness(40, 10, 40, 10);
                        }
                        else
                        {
                            item.Margin = new Thickness(20, 10, 20, 10);

                        }
                        // Model keys are zero-based (Out0, In0), while the labels shown are
                        // one-based (OUT 1, In 1).
                        item.Value = Dm.MixList[_out][_in].Gain;
                        item.Output = _out;
                        item.Input = _in;
                        item.Text = _orin;
                        item.NumText = (j + 1).ToString();
                        item.OnClicked += item_OnClicked;
                        ch.AddItem(item);
                    }
                    ch.OnScrolled += ch_OnScrolled;
                    ch.Text = _orout;
                    vsl.Children.Add(ch);

                    // Pausing between rows lets the main thread render and handle input while a
                    // large grid is built.
                    await Task.Delay(10);
                }
            });
            pbar.IsRunning = false;
            pbar.IsVisible = false;
            slv.IsVisible = true;
            _isIniti = true;
        }

        public async void RefreshPage()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (!_isIniti) return;
                foreach (var vitem in vsl.Children)
                {
                    if (vitem is ChCnt ch)
                    {
                        foreach (var vh in ch.Hsl.Children)
                        {
                            if (vh is MixItem item)
                            {
                                item.Value = Dm.MixList[item.Output][item.Input].Gain;
                            }
                        }

                    }
                }
                await Task.Delay(1);
            });
        }

        /// <summary>
        /// Keeps all rows at the same horizontal offset so the input columns line up; the row that
        /// raised the event is skipped because it is already there.
        /// </summary>
        private void ch_OnScrolled(object sender, ScrolledEventArgs e)
        {
            ChCnt ach = sender as ChCnt;
            foreach (ChCnt ch in vsl.Children)
            {
                if (ch != ach)
                {
                    ch.SetSrollTo(e.ScrollX);
                }
            }
        }

        private async void item_OnClicked(object? sender, EventArgs e)
        {
            MixItem item = (MixItem)sender;

            // Any nonzero gain counts as on: 0 becomes 100, and 37 becomes 0.
            byte v = Dm.MixList[item.Output][item.Input].Gain;
            Dm.MixList[item.Output][item.Input].Gain = (v == 0) ? (byte)100 : (byte)0;

            // The channel number comes from the output key, so Out3 gives 3; MixSet then receives
            // that output's full input map, not just the changed entry.
            byte ch = byte.Parse(item.Output.Replace("Out", ""));
            byte[] hex = null;
            AmFunBuild.MixSet(Dm.DevInfo.ProId, ch, Dm.MixList[item.Output], true, ref hex);
            item.Value = Dm.MixList[item.Output][item.Input].Gain;

        }
    }
}
