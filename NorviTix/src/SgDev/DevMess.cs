using System.Text;
using System.Text.Json;

namespace SgDev
{
    /// <summary>
    /// The device model: every setting of one amplifier, keyed by "OutN", "InN" and band index.
    /// </summary>
    public class DevMess : ICloneable
    {
        public Dictionary<string, P_Gain> ChGainList { get; set; }
        public Dictionary<string, P_Delay> DelayList { get; set; }
        public M_Info DevInfo { get; set; }
        public M_Pw DevPw { get; set; }
        public Dictionary<string, P_Hlp> HpList { get; set; }
        public Dictionary<string, P_Hlp> LpList { get; set; }
        public M_Gain MainGain { get; set; }
        public Dictionary<string, Dictionary<string, P_Mix>> MixList { get; set; }
        public Dictionary<string, P_OutMode> OutModeList { get; set; }
        public P_Info PstInfo { get; set; }
        public Dictionary<string, Dictionary<int, P_Eq>> EqList { get; set; }
        public string[] PstNames { get; set; }
        public string[] PstPws { get; set; }
        public Dictionary<string, M_State> LmtStaList { get; set; }
        public Dictionary<string, P_Limit> LimitList { get; set; }
        public M_Vol Vol { get; set; }
        public string DevName { get; set; }
        public string DevUnit { get; set; }
        public bool Online { get; set; }

        /// <summary>A deep copy: nothing is shared with the original.</summary>
        public object Clone() => JsonSerializer.Deserialize<DevMess>(JsonSerializer.SerializeToUtf8Bytes(this));
    }

    public class M_Info
    {
        public ushort ProId { get; set; }
        public byte FirMain { get; set; }
        public byte FirSub { get; set; }

        public string FirVer() => "V" + FirMain + "." + FirSub.ToString("00");
    }

    public class M_Pw
    {
        public byte[] PwChars { get; set; } = new byte[8];

        /// <summary>The password text, without the zero bytes that pad it to eight.</summary>
        public string GetPw() => Encoding.UTF8.GetString(PwChars).TrimEnd('\0');
    }

    public class P_Gain
    {
        public short Gain { get; set; }
        public byte Mute { get; set; }
        public byte Phase { get; set; }
        public P_Gain Copy() => (P_Gain)MemberwiseClone();
    }

    public class P_Delay
    {
        public ushort Time { get; set; }
        public P_Delay Copy() => (P_Delay)MemberwiseClone();
    }

    public class P_Hlp
    {
        public ushort Fc { get; set; }
        public byte Type { get; set; }
        public byte Bypass { get; set; }
        public P_Hlp Copy() => (P_Hlp)MemberwiseClone();
    }

    public class P_OutMode
    {
        public byte Site { get; set; }
        public byte Side { get; set; }
        public byte Spk { get; set; }
        public string UsrName { get; set; }
    }

    public class P_Limit
    {
        public short Thrd { get; set; }
        public short Attack { get; set; }
        public short Release { get; set; }
        public P_Limit Copy() => (P_Limit)MemberwiseClone();
    }

    public class M_State
    {
        public byte State { get; set; }
    }

    public class P_Eq
    {
        public ushort Fc { get; set; }
        public short Gain { get; set; }
        public short Q { get; set; }
        public byte Type { get; set; }
        public byte Bypass { get; set; }
        public P_Eq Copy() => (P_Eq)MemberwiseClone();
    }

    public class P_Mix
    {
        public byte Gain { get; set; }
        public P_Mix Copy() => (P_Mix)MemberwiseClone();
    }

    public class M_Gain
    {
        public byte Gain { get; set; }
        public byte Mute { get; set; }
        public M_Gain Copy() => (M_Gain)MemberwiseClone();
    }

    public class M_Vol
    {
        /// <summary>Supply voltage in hundredths of a volt.</summary>
        public ushort Vol { get; set; }
    }

    /// <summary>The device's preset slots: which hold data, the current one and the one loaded at power-up.</summary>
    public class P_Info
    {
        public byte[] Valids { get; set; } = new byte[16];
        public byte Current { get; set; }
        public byte StartUp { get; set; }
    }

    /// <summary>The per-preset settings, as arrays in channel order (EqList slot 0 is the input EQ).</summary>
    public class DevPreset
    {
        public P_Gain[] ChGainList { get; set; }
        public P_Delay[] DelayList { get; set; }
        public string DevNmae { get; set; }
        public P_Hlp[] HpList { get; set; }
        public P_Hlp[] LpList { get; set; }
        public P_Eq[][] EqList { get; set; }
        public string Proid { get; set; }
        public string Unit { get; set; }
        public P_Limit[] LimitList { get; set; }
    }

    /// <summary>The settings kept outside the presets: master gain and mixer [output][input].</summary>
    public class McuPreset
    {
        public M_Gain MainGain { get; set; }
        public P_Mix[][] MixerList { get; set; }
    }

    /// <summary>A preset file on the tablet, written and read as JSON by Pg009.</summary>
    public class DevFactory
    {
        public string DevUint { get; set; }
        public string[] PresetNames { get; set; }
        public string[] PresetPws { get; set; }
        public DevPreset[] Presets { get; set; }
        public string ProId { get; set; }
        public McuPreset McuPreset { get; set; }
        public byte BootPreset { get; set; }
    }
}
