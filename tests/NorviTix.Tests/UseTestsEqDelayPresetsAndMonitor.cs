using System.Text.RegularExpressions;

namespace NorviTix.Tests;

/// <summary>
/// The app used from the input EQ page to quitting, each use started as a user starts it: the app run by
/// the host, input through the screen, the amplifier stand-in on the other end; checked by what the
/// amplifier stores or the screen shows.
/// </summary>
public class UseTestsEqDelayPresetsAndMonitor
{
    // On the EQ curves (1500 wide, TableLeft 32, TableRight 17, TableTop 6, TableBottom 16, axis 20 Hz..22 kHz,
    // +-20 dB): 1 kHz (band 18) lies at x = 32 + 1451 * log(1000/20) / log(22000/20) = 842.6.
    // Pg005's curve is 655.652 high: 0 dB at y 322.8, +6 dB at y 227.8. Pg006's is 429.415: 0 dB at 209.7, +6 dB at 148.6.
    const string X1k = "842.6";

    static string[] Online(params string[] lines) => HostRun.Online.Concat(lines).ToArray();

    /// <summary>What the n-th run of command printed (default: the last), its echo line left out.</summary>
    static string After(string output, string command, int n = 0)
    {
        var runs = output.Split("\n> ").Where(b => b.StartsWith(command + "\n", StringComparison.Ordinal)).ToList();
        return (n == 0 ? runs[^1] : runs[n - 1])[(command.Length + 1)..];
    }

    /// <summary>The bytes the amplifier holds under key ("slot S group 0xGG ch C idx I") in the n-th "amp show".</summary>
    static string Stored(string output, int n, string key)
    {
        string show = output.Split("\n> ").Where(b => b.StartsWith("amp show\n", StringComparison.Ordinal)).ElementAt(n - 1);
        var m = Regex.Match(show, "amp " + Regex.Escape(key) + ": ([0-9A-F]*)");
        return m.Success ? m.Groups[1].Value : null;
    }

    static short EqGain(string entry) => BitConverter.ToInt16(Convert.FromHexString(entry), 3);

    [Fact]
    public void InputEqDragStepHoldBypassReset()
    {
        string o = new HostRun().Run(Online("tap btn_InEq",
            $"touch eq down {X1k} 322.8", $"touch eq move {X1k} 227.8", $"touch eq up {X1k} 227.8", "wait 400", "amp show",
            "press btn_Add", "wait 600", "release btn_Add", "wait 400", "amp show",
            "touch eq down 640 20", "touch eq up 640 20",                    // a tap away from every band
            "tap btn_Bp", "amp show",
            "tap btn_Rst", "tap btn_Yes", "amp show"));
        const string band = "slot 0 group 0x06 ch 0 idx 17";
        Assert.Equal("00E80358028D0000", Stored(o, 1, band));        // dragged to 1000 Hz, +6.00 dB, Q 1.41
        Assert.InRange(EqGain(Stored(o, 2, band)), 900, 1500);       // + held 0.6 s: repeats (a tap gives 1-2 steps)
        Assert.Contains("\nbtn_Add ImageButton", After(o, "amp show", 2));
        Assert.DoesNotContain("\nbtn_Add ImageButton", After(o, "touch eq up 640 20"));
        Assert.StartsWith("01", Stored(o, 3, "slot 0 group 0x06 ch 0 idx 0"));
        Assert.StartsWith("01", Stored(o, 3, band));
        Assert.Contains("lbl_Bypass Label \"BYPASS\"", After(o, "tap btn_Bp"));
        Assert.Equal("00E80300008D0000", Stored(o, 4, band));        // reset: bypass off, default 1 kHz, 0 dB, Q 1.41
        Assert.DoesNotContain("lbl_Bypass", After(o, "amp show"));
    }

    [Fact]
    public void OutputEqChannelStepperKeypadDragPlusBypassReset()
    {
        string o = new HostRun().Run(Online("tap btn_ChEq", "tap ChBtn#2/btn",
            $"touch eq down {X1k} 209.7", $"touch eq move {X1k} 148.6", $"touch eq up {X1k} 148.6",   // drag band 18 to +6 dB
            "tap upd_Fc/btn_Add",                                                                       // 1001 Hz by stepper
            "tap upd_Q/btn_Val", "tap btn_2", "tap btn_Ok",                                             // Q 2 by keypad
            "press Pg006/btn_Add", "release Pg006/btn_Add", "wait 400", "amp show",                     // +1 dB
            "tap btn_Bp", "amp show", "tap btn_Rst", "tap btn_Yes", "amp show"));
        const string band = "slot 0 group 0x05 ch 1 idx 17";                                            // OUT 2
        Assert.Contains("ChBtn#2/btn Button \"OUT 2\" bg #525252", After(o, "tap ChBtn#2/btn"));
        string e = Stored(o, 1, band);
        Assert.Equal("00E903", e[..6]);                              // 1001 Hz
        Assert.Equal("C80000", e[10..]);                             // Q 2.00, peaking
        Assert.InRange(EqGain(e), 700, 1500);                        // +6 dB dragged, then + (the host may let it repeat once)
        Assert.Contains($"upd_Gain/btn_Val Button \"{EqGain(e) / 100}\"", After(o, "amp show", 1));
        Assert.StartsWith("01", Stored(o, 2, band));
        Assert.Contains("lbl_Bypass Label \"BYPASS\"", After(o, "tap btn_Bp"));
        Assert.Equal("00E80300008D0000", Stored(o, 3, band));
        Assert.Null(Stored(o, 3, "slot 0 group 0x05 ch 0 idx 17"));  // OUT 1 untouched
    }

    [Fact]
    public void PhasePerOutput()
    {
        string o = new HostRun().Run(Online("tap btn_Phase", "press PhaseItem#3/btn_Phase180", "amp show",
            "press PhaseItem#3/btn_Phase0", "amp show"));
        Assert.Equal("00000001", Stored(o, 1, "slot 0 group 0x07 ch 2 idx 0"));
        Assert.Contains("PhaseItem#3/btn_Phase180 ImageButton phase180\n", After(o, "press PhaseItem#3/btn_Phase180"));
        Assert.Equal("00000000", Stored(o, 2, "slot 0 group 0x07 ch 2 idx 0"));
        Assert.Null(Stored(o, 2, "slot 0 group 0x07 ch 0 idx 0"));
    }

    [Fact]
    public void DelayBySliderAndHeldPlusAndUnitList()
    {
        string o = new HostRun().Run(Online("tap btn_Delay", "slide DelayItem#2/sld 3400", "slide DelayItem#4/sld 6800", "wait 400", "amp show",
            "press DelayItem#2/btn_Add", "wait 600", "release DelayItem#2/btn_Add", "wait 400", "amp show",
            "slide DelayItem#3/sld 99999", "tap btn_Unit", "tap item_1", "tap btn_Unit", "tap item_2",
            "tap lbl_Titel", "tap btn_Delay", "wait 400", "amp show"));
        Assert.Equal("6400", Stored(o, 1, "slot 0 group 0x04 ch 1 idx 0"));   // 340.0 mm = 1.00 ms, sent although OUT 4 moved within 150 ms
        Assert.Equal("C800", Stored(o, 1, "slot 0 group 0x04 ch 3 idx 0"));
        Assert.Contains("DelayItem#2/lbl_Value Label \"340.0mm\"", After(o, "wait 400", 1));
        ushort t = BitConverter.ToUInt16(Convert.FromHexString(Stored(o, 2, "slot 0 group 0x04 ch 1 idx 0")));
        Assert.InRange(t, 106, 2000);                                         // + held 0.6 s: repeats (a tap gives 1-2 steps of 0.02 ms)
        Assert.Contains("DelayItem#3/lbl_Value Label \"20.000ms\"", After(o, "tap item_1"));
        Assert.Contains("DelayItem#3/lbl_Value Label \"267.72inch\"", After(o, "tap btn_Delay"));  // kept on coming back
        Assert.Equal("D007", Stored(o, 3, "slot 0 group 0x04 ch 2 idx 0"));   // still 20.00 ms: the unit is only shown
    }

    [Fact]
    public void DevicePresetSaveAsksBeforeOverwriteLoadReadsBack()
    {
        string o = new HostRun().Run(Online("tap btn_Phase", "press PhaseItem#1/btn_Phase180",
            "tap lbl_Titel", "tap btn_Save", "tap btn_3", "tap btn_Save", "amp show",
            "tap btn_Save", "tap btn_No",
            "tap lbl_Titel", "tap btn_Phase", "press PhaseItem#1/btn_Phase0",
            "tap lbl_Titel", "tap btn_Save", "tap btn_3", "tap btn_Load", "tap btn_Yes", "wait 500",
            "tap lbl_Titel", "tap btn_Phase",
            "tap lbl_Titel", "tap btn_Save", "amp leave 2", "tap btn_Load", "tap btn_Yes", "tap btn_Local"));   // leaves mid-load
        Assert.Contains("amp preset 3 ", After(o, "amp show"));
        Assert.Equal("00000001", Stored(o, 1, "slot 3 group 0x07 ch 0 idx 0"));
        Assert.Contains("cover the preset", After(o, "tap btn_Save", 3));    // the second save on slot 3 asks
        Assert.Contains("popup: DisplayAlertEx", After(o, "tap btn_Load"));
        Assert.Contains("PhaseItem#1/btn_Phase180 ImageButton phase180\n", After(o, "tap btn_Phase", 3));   // read back from slot 3
        Assert.Contains("ent_Text Entry", HostRun.Last(o));                 // the page takes presses again
    }

    [Fact]
    public void LocalPresetFileSaveListViewLoadDelete()
    {
        var h = new HostRun();
        Directory.CreateDirectory(Path.Combine(h.Data, "DspFiles"));
        File.WriteAllText(Path.Combine(h.Data, "DspFiles", "Other.12345"), "{}");   // another model's file
        string o = h.Run(Online("tap btn_Phase", "press PhaseItem#1/btn_Phase180",
            "tap lbl_Titel", "tap btn_Save", "tap btn_Local", "type ent_Text Stage", "tap btn_LocSave",
            "tap btn_View", "tap btn_Close",
            "tap lbl_Titel", "tap btn_Phase", "press PhaseItem#1/btn_Phase0",
            "tap lbl_Titel", "tap btn_Save", "tap btn_Load", "tap btn_Yes", "wait 500", "amp show",
            "tap btn_Del", "tap btn_Yes", "type ent_Text Live.2", "tap btn_LocSave"));
        string list = After(o, "tap btn_LocSave", 1);
        Assert.Contains("lbl_Text Label \"Stage\"", list);
        Assert.DoesNotContain("Other", list);
        Assert.Contains("OUT 1: gain 0.0 dB, phase 180", After(o, "tap btn_View"));
        Assert.Contains("popup: DisplayAlertEx", After(o, "tap btn_Load"));
        Assert.Equal("00000001", Stored(o, 1, "slot 0 group 0x07 ch 0 idx 0"));     // the file's phase sent
        Assert.Contains("archive file", After(o, "tap btn_Del"));
        Assert.False(File.Exists(Path.Combine(h.Data, "DspFiles", "Stage.61806")));
        Assert.DoesNotContain("\"Stage\"", After(o, "tap btn_Yes"));
        Assert.Contains("lbl_Text Label \"Live.2\"", HostRun.Last(o));       // a name with a dot is listed too
    }

    [Fact]
    public void HeaderPresetButtonListsConfirmsLoads()
    {
        string o = new HostRun().Run(Online("tap btn_Phase", "press PhaseItem#1/btn_Phase180",
            "tap lbl_Titel", "tap btn_Save", "tap btn_4", "tap btn_Save",      // slot 4 holds phase 180
            "tap lbl_Titel", "tap btn_Phase", "press PhaseItem#1/btn_Phase0", "tap lbl_Titel",
            "tap btn_Memory", "tap item_2", "tap btn_Yes", "wait 500", "amp show", "tap btn_Phase"));
        string list = After(o, "tap btn_Memory");
        Assert.Contains("item_0 Button \"Preset 1\"", list);
        Assert.Contains("item_5 Button \"Preset 6\"", list);
        Assert.DoesNotContain("item_6", list);
        Assert.Contains("popup: DisplayAlertEx", After(o, "tap item_2"));
        Assert.Equal("00000001", Stored(o, 1, "slot 0 group 0x07 ch 0 idx 0"));
        Assert.Contains("PhaseItem#1/btn_Phase180 ImageButton phase180\n", HostRun.Last(o));
    }

    [Fact]
    public void MonitorMasterMuteVoltageLimiterLights()
    {
        string o = new HostRun().Run(Online("tap btn_Monitor", "amp volt 1180", "amp limit 2 1", "wait 1500",
            "slide sld 3000", "wait 400", "press btn_Mute", "amp show"));
        Assert.Equal("1E01", Stored(o, 1, "slot 255 group 0x0A ch 0 idx 0"));   // 30 %, muted
        string s = HostRun.Last(o);
        Assert.Contains("lbl_Value Label \"30%\"", s);
        Assert.Contains("btn_Mute ImageButton ismute", s);
        Assert.Contains("lbl_V Label \"11.8V\"", s);
        Assert.Contains("LmtSta#3/led BoxView #FF0000", s);
        Assert.Contains("LmtSta#1/led BoxView #7E7E7E", s);
    }

    [Fact]
    public void BackQuits()
    {
        string o = new HostRun().Run("tap dev_61806", "tap btn_Delay", "back", "screen");
        Assert.Contains("\napp quit", o);
        Assert.DoesNotContain("> screen", o);
    }
}
