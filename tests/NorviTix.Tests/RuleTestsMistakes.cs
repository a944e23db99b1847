namespace NorviTix.Tests;

/// <summary>The harmless mistakes the app checks for, made through the screen.</summary>
public class RuleTestsMistakes
{
    static readonly string[] LocalSave = ["tap dev_61806", "tap btn_Save", "tap btn_Local"];

    /// <summary>The screen printed after each command, in order.</summary>
    static string[] Screens(string output) => ("\n" + output).Split("\n> ")[1..];

    [Fact]
    public void EmptyFileNameIsNotSaved()
    {
        var h = new HostRun();
        // the box is empty at first (null) and again after a save clears it ("")
        var s = Screens(h.Run([.. LocalSave, "tap btn_LocSave", "type ent_Text a", "tap btn_LocSave", "tap btn_LocSave"]));
        Assert.Contains("toast: The name is empty, failed to save!", s[3]);
        Assert.Equal(["a.61806"], Directory.GetFiles(Path.Combine(h.Data, "DspFiles")).Select(Path.GetFileName));
    }

    [Fact]
    public void TakenFileNameIsNotOverwritten()
    {
        var h = new HostRun();
        string file = Path.Combine(Directory.CreateDirectory(Path.Combine(h.Data, "DspFiles")).FullName, "a.61806");
        File.WriteAllText(file, "{}");
        string last = HostRun.Last(h.Run([.. LocalSave, "type ent_Text a", "tap btn_LocSave"]));
        Assert.Contains("toast: The same file name already exists, failed to save!", last);
        Assert.Equal("{}", File.ReadAllText(file));
    }

    [Fact]
    public void WrongPasswordKeepsTheAppOfflineAndAsksAgain()
    {
        var h = new HostRun();
        string last = HostRun.Last(h.Run([.. HostRun.Online[..^1], "type txt_Pw xyz", "tap btn_Ok"]));
        Assert.Contains("toast: Wrong password,please enter again!", last);
        Assert.Contains("btn_Cnnt ImageButton offline.png", last);
        Assert.Contains("popup: PopPwSet", last);
    }

    [Fact]
    public void KeypadClampsAnOutOfRangeValue()
    {
        // The limiter's value label does not clamp, so only the keypad keeps -60..6 dB.
        string last = HostRun.Last(new HostRun().Run("tap dev_61806", "tap btn_Lmt", "tap Out0/LmtItem#1/btn_Val", "tap btn_9", "tap btn_9", "tap btn_Ok"));
        Assert.Contains("Out0/LmtItem#1/btn_Val Button \"6\"", last);
    }

    [Fact]
    public void CrossoverCornersNeverCross()
    {
        var s = Screens(new HostRun().Run("tap dev_61806", "tap btn_Crve",
            "tap upt_L/btn_Val", "tap btn_1", "tap btn_0", "tap btn_0", "tap btn_0", "tap btn_Ok", // LPF 1000
            "tap upt_H/btn_Val", "tap btn_1", "tap btn_5", "tap btn_0", "tap btn_0", "tap btn_Ok", // HPF keypad 1500
            "tap upt_L/btn_Dec",                                                                // LPF step down
            "tap upt_H/btn_Add",                                                                // HPF step up
            "tap upt_L/btn_Val", "tap btn_5", "tap btn_0", "tap btn_0", "tap btn_Ok"));          // LPF keypad 500
        Assert.Contains("upt_L/btn_Val Button \"1000\"", s[7]);
        Assert.Contains("upt_H/btn_Val Button \"1000\"", s[13]); // capped at the LPF
        Assert.Contains("upt_L/btn_Val Button \"1000\"", s[14]); // stopped at the HPF
        Assert.Contains("upt_H/btn_Val Button \"1000\"", s[15]); // stopped at the LPF
        Assert.Contains("upt_L/btn_Val Button \"1000\"", s[20]); // floored at the HPF
    }
}
