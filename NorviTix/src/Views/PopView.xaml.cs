/*
 * Summarises a saved preset file in a popup. Setting FilePath reads the file as JSON into a
 * DevFactory and fills the content label with the model, unit, master gain and one block per
 * output channel. Text and DateText only pass through to their labels. Any read, parse or summary
 * error is shown in the label instead of being thrown.
 */
using System.Text;
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using SgDev;

namespace NorviTix.Views;

/// <summary>Shows a preset file saved by Pg009: its name, date and a summary of its settings.</summary>
public partial class PopView : Popup
{
    private string _filePath;

    public PopView()
    {
        InitializeComponent();

        var info = DeviceDisplay.Current.MainDisplayInfo;
        // Sizes are in device-independent units: half the screen width and 90% of its height. For
        // example, 2400 px at density 2 gives 600 wide.
        Size = new Size(info.Width / info.Density / 2, info.Height / info.Density * 0.9);
    }

    public string Text
    {
        get { return lbl_Name.Text; }
        set { lbl_Name.Text = value; }
    }

    public string DateText
    {
        get { return lbl_Date.Text; }
        set { lbl_Date.Text = value; }
    }

    /// <summary>Setting the path reads the file and shows its summary.</summary>
    public string FilePath
    {
        get { return _filePath; }
        set
        {
            _filePath = value;
            try
            {
                var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                var mod = JsonSerializer.Deserialize<DevFactory>(File.ReadAllText(value), options);
                lbl_Content.Text = Summary(mod);
            }
            catch (Exception ex)
            {
                // This also catches errors from Summary, such as a file holding JSON null or
                // channel lists shorter than ChGainList.
                lbl_Content.Text = "Cannot read the file: " + ex.Message;
            }
        }
    }

    private static string Summary(DevFactory mod)
    {
        var sb = new StringBuilder();
        DevPreset p = mod.Presets[0];
        sb.AppendLine($"Model: {mod.ProId}  Unit: {mod.DevUint}");
        sb.AppendLine($"Master: {mod.McuPreset?.MainGain?.Gain}{(mod.McuPreset?.MainGain?.Mute == 1 ? " MUTE" : "")}");
        for (int i = 0; i < p.ChGainList.Length; i++)
        {
            P_Gain g = p.ChGainList[i];
            P_Hlp hp = p.HpList[i], lp = p.LpList[i];
            P_Limit lm = p.LimitList[i];
            sb.AppendLine();
            // Gain and delay are kept in hundredths: gain -350 prints as -3.5 dB, and delay Time
            // 125 prints as 1.25 ms.
            sb.AppendLine($"OUT {i + 1}: gain {g.Gain / 100f:0.0} dB{(g.Mute == 1 ? " MUTE" : "")}, phase {(g.Phase == 1 ? 180 : 0)}, delay {p.DelayList[i].Time / 100f:0.00} ms");
            sb.AppendLine($"  HP {hp.Fc} Hz{(hp.Bypass == 1 ? " OFF" : "")}, LP {lp.Fc} Hz{(lp.Bypass == 1 ? " OFF" : "")}");
            sb.AppendLine($"  Limiter: thd {lm.Thrd}, attack {lm.Attack / 10f:0.0}, release {lm.Release}");
        }
        return sb.ToString();
    }

    private void btn_Close_Clicked(object sender, EventArgs e)
    {
        Close(null);
    }
}
