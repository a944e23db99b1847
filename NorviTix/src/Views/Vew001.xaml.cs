/*
 * Builds a grid of mix tiles on the main thread, with one row per output channel and one tile per
 * input, and shows each tile's gain from CSysMess.Dm.MixList. InitilCtr builds the rows.
 * RefreshPage then copies the current gains into the existing tiles, but only once building has
 * finished. Clicking a tile flips its gain and passes the whole output row to AmFunBuild.MixSet.
 * Scrolling one row moves every other row to the same offset.
 */
using NorviTix.UserCtl;
using SgDev;
using System.Collections.Concurrent;
namespace NorviTix.Views;

public partial class Vew001 : ContentView, IVew
{
    /// <summary>
    /// Blocks RefreshPage while rows are being rebuilt. It is cleared when a rebuild starts and set
    /// again after the main-thread work ends, even if that work returned early.
    /// </summary>
    private bool _isIniti = false;
    private Dictionary<ushort, string> _tList = [];
    public Vew001()
	{
		InitializeComponent();
        AppCommon.SetAndroidDisplay();
    }

    public async void InitilCtr()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            List<ChCnt> chlist = [];
            int chcount = CSysMess.Dm.ChGainList.Count;
            // Skips the rebuild when the row count already equals the channel count, for example 4
            // rows for 4 gain entries.
            if (vsl.Children.Count == chcount)
            {
                return;
            }
            _isIniti = false;
            _tList.Clear();
            vsl.Children.Clear();
            var ds = AppCommon.DeviceDt.Select("proid='" + CSysMess.Dm.DevInfo.ProId.ToString() + "'");
            if (ds.Length == 0)
            {
                return;
            }
            // The tile count per row is the device table's innum minus 2, so innum 6 gives 4
            // tiles.
            int incount = int.Parse(ds[0]["innum"].ToString()) - 2;
            for (int i = 0; i < chcount; i++)
            {
                var cnt = new ChCnt();
                // MixList keys are zero-based ("Out0", "In0"), while the labels shown to the user
                // start at 1.
                string output = "Out" + i.ToString();
                string outnum = "OUT " + (i + 1).ToString();
                for (int j = 0; j < incount; j++)
                {
                    string input = "In" + j.ToString();
                    string innum = "In " + (j + 1).ToString();
                    var item = new MixItem
                    {
                        Square = true,
                        WidthRequest = 80,
                        HeightRequest = 80,
                        MaximumHeightRequest = 80,
                        MaximumWidthRequest = 80,
                        NumText = (j + 1).ToString()
                    };
                    // Rows with few inputs get wider side margins so the tiles spread across the
                    // row.
                    if (incount <= 4)
                    {
                        item.Margin = new Thickness(40, 10);
                    }
                    else
                    {
                        item.Margin = new Thickness(20, 10);
                    }
                    item.Value = CSysMess.Dm.MixList[output][input].Gain;
                    item.Output = output;
                    item.Input = input;
                    item.Text = innum;
                    item.OnClicked += item_OnClicked;
                    cnt.AddItem(item);
                }
                cnt.OnScrolled += ch_OnScrolled;
                cnt.Text = outnum;
                chlist.Add(cnt);
            }
            int i1 = 0;
            foreach (var itm in chlist)
            {
                vsl.Children.Add(itm);
                // Yields after rows 0, 2, 4 and so on, letting the UI render between batches of
                // two rows.
                if (i1 % 2 == 0)
                {
                    await Task.Yield();
                }
                i1++;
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
            if (!_isIniti)
            {
                return;
            }
            foreach (var itc in vsl.Children)
            {
                if (itc is ChCnt cnt)
                {
                    foreach (var itm in cnt.Hsl.Children)
                    {
                        if (itm is MixItem item)
                        {
                            item.Value = CSysMess.Dm.MixList[item.Output][item.Input].Gain;
                        }
                    }
                }
            }
            await Task.Delay(1);
        });
    }

    private void ch_OnScrolled(object? sender, ScrolledEventArgs e)
    {
        var s = sender as ChCnt;
        // Every child is cast to ChCnt, which holds because InitilCtr adds only ChCnt rows.
        foreach (ChCnt item in vsl.Children)
        {
            if (item != s)
            {
                item.SetSrollTo(e.ScrollX);
            }
        }
    }

    private async void item_OnClicked(object? sender, EventArgs e)
    {
        var send = (MixItem)sender!;
        byte gain = CSysMess.Dm.MixList[send.Output][send.Input].Gain;
        // Any nonzero gain becomes 0, and 0 becomes 100.
        CSysMess.Dm.MixList[send.Output][send.Input].Gain = gain == 0 ? (byte)100 : (byte)0;
        // Gets the channel number from the output key, so "Out3" gives 3.
        byte chnum = byte.Parse(send!.Output.Replace("Out", ""));
        byte[] bt = null!;
        // Passes the full input-gain set for this output, not just the tile that was clicked.
        AmFunBuild.MixSet(CSysMess.Dm.DevInfo.ProId,
            chnum,
            CSysMess.Dm.MixList[send.Output]!, true, ref bt);
        send.Value = CSysMess.Dm.MixList[send.Output][send.Input].Gain;
    }
}
