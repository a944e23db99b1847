namespace NorviTix.Tests;

/// <summary>
/// The app used from its start to the limiter page, each use run from the start through the host
/// against the amplifier stand-in.
/// </summary>
public class UseTestsStartLinkAndOutputs
{
    /// <summary>
    /// Puts the HostRun.Online commands ahead of the test's own commands, so every script built
    /// here starts from a connected app.
    /// </summary>
    static string[] Online(params string[] more) => [.. HostRun.Online, .. more];

    [Fact]
    public void StartListsTheModelsAndBuildsThePagesOfThePickedOneOffline()
    {
        var h = new HostRun();
        string o = h.Run("screen", "tap dev_61805", "tap btn_Gain");
        Assert.Contains("dev_61806 Button \"TR-48\"", o);
        Assert.Contains("dev_61805 Button \"TR-24\"", o);
        // Checks on the picked model's page read only the output of the last command, so a model
        // name in the start list cannot satisfy them.
        string level = HostRun.Last(o);
        Assert.Contains("lbl_Dev Label \"TR-24\"", level);
        Assert.Contains("Out3/lbl_Text Label \"OUT 4\"", level);
        // TR-24 shows channels up to OUT 4, and no OUT 5 may appear on its level page.
        Assert.DoesNotContain("OUT 5", level);
        Assert.Contains("offline.png", level);
        // Picking a model also writes a Config.ini in the run's data folder, and that file must
        // record automatic scanning as on.
        Assert.Contains("\"AutoScanDevice\":true", File.ReadAllText(Path.Combine(h.Data, "Config.ini")));
    }

    [Fact]
    public void TilesMenuAndTitleFindTheWay()
    {
        string o = new HostRun().Run("tap dev_61806", "tap btn_Crve", "tap btn_Set", "tap btn_Lmt", "tap btn_Set", "tap grd_Menu",
            "tap lbl_Titel");
        // Splitting on each echoed command gives one segment per command in order. Segment 1 is
        // the screen after the second tap (btn_Crve), and segment 6 is the screen after the final
        // tap on lbl_Titel.
        string[] screens = o.Split("\n> ");
        Assert.Contains("title: \"Crossover\"", screens[1]);
        Assert.Contains("btn_Monitor Button \"Monitor\"", screens[2]);
        Assert.Contains("title: \"Limiter\"", screens[3]);
        Assert.Contains("btn_Monitor Button", screens[4]);
        Assert.DoesNotContain("btn_Monitor Button", screens[5]);
        Assert.Contains("title: \"\"", screens[6]);
        Assert.Contains("btn_Mix/lbl_Text Label \"Routing\"", screens[6]);
    }

    [Fact]
    public void ConnectReadsEverySettingAsksThePasswordAndPolls()
    {
        var h = new HostRun();
        string o = h.Run(Online("tap btn_Gain", "slide Out2/sld -1200", "wait 400", "press btn_Cnnt", "press btn_Cnnt", "tap ble_0",
            "screen", "tap btn_Ok", "amp volt 1080", "amp limit 1 1", "wait 1300", "tap lbl_Titel", "tap btn_Monitor", "wait 1100"));
        Assert.Contains("popup: PopPwSet", o);
        string last = HostRun.Last(o);
        Assert.Contains("toast: Connection successful!", last);
        Assert.Contains("btn_Cnnt ImageButton online.png", last);
        // The voltage image is searched in the whole output, because it may change after the
        // screen where it first shows.
        Assert.Contains("ima_V Image vol_11", o);
        Assert.Contains("lbl_V Label \"10.8V\"", last);
        Assert.Contains("LmtSta#2/led BoxView #FF0000", last);
        // Only output after the password OK counts, so the slider's value from before connecting
        // cannot satisfy this check.
        Assert.Contains("Out2/lbl_Value Label \"-12dB\"", o.Split("> tap btn_Ok").Last());
    }

    [Fact]
    public void CancellingThePasswordLeavesTheAppOfflineWithDefaults()
    {
        string o = new HostRun().Run(Online("tap btn_Gain", "slide Out0/sld -600", "wait 400", "press btn_Cnnt", "press btn_Cnnt",
            "tap ble_0", "tap btn_Close"));
        string last = HostRun.Last(o);
        Assert.DoesNotContain("popup:", last);
        Assert.Contains("btn_Cnnt ImageButton offline.png", last);
        Assert.Contains("Out0/lbl_Value Label \"0dB\"", last);
    }

    [Fact]
    public void ChangingTheDevicePasswordStoresItOnTheAmplifier()
    {
        var h = new HostRun();
        string o = h.Run("tap dev_61806", "press btn_Cnnt", "tap ble_0", "tap btn_New", "type txt_New ab12", "type txt_Rew ab12",
            "tap btn_New", "press btn_Cnnt", "press btn_Cnnt", "tap ble_0", "tap btn_Ok", "type txt_Pw ab12", "tap btn_Ok", "amp show");
        Assert.Contains("amp slot 255 group 0x02 ch 0 idx 0: 6162313200000000", o);
        Assert.Contains("toast: Wrong password,please enter again!", o);
        Assert.Contains("btn_Cnnt ImageButton online.png", HostRun.Last(o));
    }

    [Fact]
    public void TheLinkButtonAndLeavingRangeTakeTheAppOffline()
    {
        string o = new HostRun().Run(Online("press btn_Cnnt", "screen", "press btn_Cnnt", "tap ble_0", "tap btn_Ok", "amp leave", "wait 300"));
        string[] screens = o.Split("\n> ");
        // These indexes count the HostRun.Online commands as well as the test's own.
        Assert.Contains("btn_Cnnt ImageButton offline.png", screens[5]);
        Assert.Contains("btn_Cnnt ImageButton online.png", screens[8]);
        Assert.Contains("btn_Cnnt ImageButton offline.png", screens[10]);

        // Leaving in the middle of the first read stops the spinner, and the link button works again.
        string mid = HostRun.Last(new HostRun().Run("tap dev_61806", "amp leave 5", "press btn_Cnnt", "tap ble_0", "press btn_Cnnt"));
        Assert.Contains("page: MainPage > PgBle", mid);
        Assert.DoesNotContain("pbar", mid);
    }

    [Fact]
    public void RoutingTogglesAnInputIntoAnOutput()
    {
        string o = new HostRun().Run(Online("tap btn_Mix", "tap ChCnt#1/MixItem#2/btn", "amp show"));
        Assert.Contains("amp slot 255 group 0x0B ch 0 idx 1: 64", o);
        Assert.Contains("ChCnt#1/MixItem#2/btn Button \"\" bg #FFFFFF", HostRun.Last(o));
    }

    [Fact]
    public void LevelSetsChannelGainMuteAndMasterVolume()
    {
        string o = new HostRun().Run(Online("tap btn_Gain", "slide Out1/sld -1200", "press Out1/btn_Mute", "slide Out3/sld -600",
            "slide main/sld 5000", "press main/btn_Mute", "wait 400", "amp show"));
        Assert.Contains("amp slot 0 group 0x07 ch 1 idx 0: 50FB0100", o);
        // The slot for channel 3 must match exactly, as the trailing comment on that line notes.
        Assert.Contains("amp slot 0 group 0x07 ch 3 idx 0: A8FD0000", o);   // sent although the master moved within 150 ms
        Assert.Contains("amp slot 255 group 0x0A ch 0 idx 0: 3201", o);
        Assert.Contains("main/lbl_Value Label \"50%\"", HostRun.Last(o));
    }

    [Fact]
    public void CrossoverTypeCornerKeypadDragAndCopy()
    {
        string o = new HostRun().Run(Online("tap btn_Crve", "tap dwn_H", "tap item_4", "tap upt_H/btn_Add", "wait 300",
            "touch eq down 9 227", "touch eq move 290 227", "touch eq up 290 227", "wait 300",
            "tap upt_L/btn_Val", "tap btn_5", "tap btn_0", "tap btn_0", "tap btn_Ok",
            "tap btn_Copy", "tap vls_to/CheckBoxEx#4/chk", "tap btn_Ok", "tap btn_Close", "amp show",   // refused, then Cancel
            "tap btn_Copy", "tap vls_from/CheckBoxEx#1/chk", "tap vls_to/CheckBoxEx#3/chk", "tap btn_Ok", "amp show",
            "tap upt_H/btn_Add", "tap upt_L/btn_Dec", "tap ChBtn#2/btn", "wait 300", "amp show"));   // HP, LP, channel within 150 ms
        // Cuts the output before the final HP, LP and channel taps. The last screen then shows the
        // state right after the copy.
        string copied = HostRun.Last(o[..o.LastIndexOf("\n> tap upt_H/btn_Add", StringComparison.Ordinal)]);
        Assert.Contains("dwn_H Button \"ButterWorth 24dB\"", copied);
        Assert.Contains("upt_H/btn_Val Button \"100\"", copied);
        // Channel 0's crossover slot must also appear on channel 2, copied from source #1 to
        // target #3.
        Assert.Contains("amp slot 0 group 0x08 ch 0 idx 0: 64000300", o);
        Assert.Contains("amp slot 0 group 0x09 ch 0 idx 0: F4010301", o);
        Assert.Contains("amp slot 0 group 0x08 ch 2 idx 0: 64000300", o);
        Assert.Contains("toast: Channel copy successful!", o);
        Assert.Contains("toast: Please select the copy source channel and target channel.", o);
        Assert.DoesNotContain("ch 3 idx", o);                        // the Cancel after the refused OK copied nothing
        // Taken from the last `amp show`, so the HP and LP steps must be stored even though the
        // channel changed within 150 ms.
        Assert.Contains("amp slot 0 group 0x08 ch 0 idx 0: 65000300", HostRun.Last(o));
        Assert.Contains("amp slot 0 group 0x09 ch 0 idx 0: F3010301", HostRun.Last(o));
    }

    [Fact]
    public void LimiterThresholdSetsAttackAndReleaseFromTheHighPassAndLightsFollow()
    {
        string o = new HostRun().Run(Online("tap btn_Lmt", "slide Out0/LmtItem#1/sld -10", "amp limit 2 1", "wait 1300", "amp show"));
        Assert.Contains("amp slot 0 group 0x0C ch 0 idx 0: F6FFFA009001", o);
        string last = HostRun.Last(o);
        // Only the threshold slider is moved, yet the attack field must now read 25.
        Assert.Contains("Out0/LmtItem#2/btn_Val Button \"25\"", last);
        Assert.Contains("LmtSta#3/led BoxView #FF0000", last);
    }
}
