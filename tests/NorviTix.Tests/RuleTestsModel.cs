using System.Data;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using SgDev;

namespace NorviTix.Tests;

/// <summary>The model's rules: delay units, default routing, presets in and out, Config.ini.</summary>
public class RuleTestsModel
{
    const ushort Pro = 61806;

    static DevMess Model()
    {
        AppCommon.DeviceDt ??= (DataTable)typeof(NorviTix.App).GetMethod("LoadDeviceDt", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
        var dm = AppCommon.InlitDevMess(Pro)!;
        dm.DevInfo.ProId = Pro;
        return CSysMess.Dm = dm;
    }

    [Theory]
    [InlineData("cm", 2.5f, 85f)]      // 340 m/s: 0.34 cm per 0.01 ms
    [InlineData("ft", 8.96f, 9.99f)]   // 0.3048 m / 340 m/s = 0.8965 ms per foot
    [InlineData("in", 1f, 13.39f)]     // 34 cm = 13.39 in
    [InlineData("ms", 1.25f, 1.25f)]
    public void DelayConvertsBetweenMsAndEachUnit(string unit, float ms, float other)
    {
        Assert.Equal(other, AppCommon.MsToOther(ms, unit), 2);
        Assert.Equal(ms, AppCommon.OtherToMs(other, unit), 2);
    }

    [Fact]
    public void DelayInMmRoundTripsEveryHundredthOfAMs()
    {
        Assert.Equal(340f, AppCommon.MsToMm(1f));
        Assert.Equal(1f, AppCommon.MmtoMs(340f));
        for (int t = 0; t <= 2000; t++) // P_Delay.Time is in hundredths of a ms, 0..20 ms on the slider
            Assert.Equal(t / 100f, AppCommon.MmtoMs(AppCommon.MsToMm(t / 100f)));
    }

    [Fact]
    public void SetMixDefaultRoutesEachOutputBySiteAndSide()
    {
        var dm = Model();
        // TR-48 inputs "0:In0,In1|1:In2,In3|2:In4,In5"; output site/side below
        var expect = new Dictionary<string, byte[]>
        {
            ["Out0"] = [100, 0, 100, 0, 100, 0],     // site 0 side 1: first names
            ["Out1"] = [0, 100, 0, 100, 0, 100],     // site 0 side 2: second names
            ["Out4"] = [100, 0, 100, 0, 100, 0],     // site 1 side 1, two names: first names
            ["Out5"] = [0, 100, 0, 100, 0, 100],     // site 1 side 2, two names: second names
            ["Out6"] = [50, 50, 50, 50, 50, 50],     // site 2: both at half
            ["Out7"] = [100, 100, 100, 100, 100, 100], // site 3 side 3: both
        };
        foreach (var (o, gains) in expect)
        {
            foreach (var m in dm.MixList[o].Values) m.Gain = 7;
            byte ch = byte.Parse(o[3..]);
            byte[] frame = AppCommon.SetMixDefault(o);
            Assert.Equal(gains, dm.MixList[o].Values.Select(m => m.Gain));
            var payload = new List<byte> { AmFunBuild.All };
            for (byte i = 0; i < gains.Length; i++) payload.AddRange([ch, i, 1, gains[i]]);
            Assert.Equal(AmFunBuild.Build(Pro, AmFunBuild.Write(AmFunBuild.GMix), payload.ToArray()), frame);
        }
    }

    static void Touch(DevMess d)
    {
        d.ChGainList["Out3"].Gain -= 500;
        d.DelayList["Out5"].Time += 1234;
        d.HpList["Out1"].Fc += 60;
        d.LpList["Out7"].Type += 2;
        d.LimitList["Out2"].Thrd -= 10;
        d.EqList["In"][4].Gain += 300;
        d.EqList["Out6"][30].Fc -= 1000;
        d.MainGain.Gain += 77;
        d.MixList["Out4"]["In5"].Gain += 100;
    }

    [Fact]
    public void PresetBuildAndRestoreRoundTripWithCopies()
    {
        Touch(Model());
        string saved = JsonSerializer.Serialize(CSysMess.Dm);
        var p = AppCommon.BuildPreset();
        var m = AppCommon.BuildMcuPreset();
        string pj = JsonSerializer.Serialize(p), mj = JsonSerializer.Serialize(m);
        Touch(CSysMess.Dm); // the built presets hold copies
        Assert.Equal((pj, mj), (JsonSerializer.Serialize(p), JsonSerializer.Serialize(m)));

        Model();
        AppCommon.TbCurrPreset(p);
        AppCommon.TbCurrMcuPreset(m);
        Assert.Equal(saved, JsonSerializer.Serialize(CSysMess.Dm));
        Touch(CSysMess.Dm); // the restored model holds copies
        Assert.Equal((pj, mj), (JsonSerializer.Serialize(p), JsonSerializer.Serialize(m)));
    }

    [Fact]
    public void ConfigIniIsWrittenWithDefaultsOnFirstStartAndReadLater()
    {
        var h = new HostRun();
        string path = Path.Combine(h.Data, "Config.ini");
        h.Run("screen");
        var json = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal(115200, (int)json["BaudRate"]!);
        Assert.Equal("L001", (string)json["SysLang"]!);
        Assert.True((bool)json["AutoScanDevice"]!);

        json["BaudRate"] = 9600;
        File.WriteAllText(path, json.ToJsonString());
        h.Run("screen");
        Assert.Equal(9600, (int)JsonNode.Parse(File.ReadAllText(path))!["BaudRate"]!);
    }
}
