/*
 * Turns amplifier settings into command frames and turns replies back into the CSysMess.Dm model.
 * Each public builder encodes its values with a Data overload. The builder then wraps them with
 * SetOut or ReadOut into a payload, and Build adds the header and check byte. Out returns the
 * frame through the ref parameter and queues it on BleOpt.DataList only when send is true. Parse
 * validates a reply with Check, handles broadcast, voltage and limiter-state replies directly, and
 * walks the entries of a group read through Entry. Entry writes into Dm dictionaries keyed
 * "Out"+channel, or "In" for input EQ.
 */
using System.Text;

namespace SgDev
{
    /// <summary>
    /// Builds the amplifier's command frames and parses its replies into CSysMess.Dm.
    /// Frame: [0xA5][proId lo][proId hi][comId hi][comId lo][len lo][len hi][payload: len bytes][check],
    /// check = sum of all bytes before it, &amp; 0xFF. comId 0xGGcc: group GG, command cc; 01 reads,
    /// 02 writes (group 01 also 03 loads a preset); 0x0003 is the broadcast (proId 0).
    /// Settings payloads: [pindex] then entries [ch][idx][len][data...]. A read asks [pindex][ch or 0xFF]
    /// and the reply holds the entries the device has; a write is answered with payload [0].
    /// pindex 0 is the live settings, 1-15 the preset slots, 0xFF the items kept outside the presets.
    /// Entry data, little-endian: gain [gain s16][mute][phase]; delay [time u16]; HP/LP [fc u16][type][bypass];
    /// limiter [thrd s16][attack s16][release s16]; EQ [bypass][fc u16][gain s16][q s16][type] (a bypass-only
    /// entry holds byte 0 alone); mixer [gain] (ch output, idx input); master [gain][mute];
    /// passwords UTF-8 padded to 8 with zeros; preset info [16 valids][current][startup].
    /// </summary>
    public static class AmFunBuild
    {
        public const byte Head = 0xA5;
        /// <summary>
        /// Used as pindex for the items kept outside the presets, and as ch for a read that asks
        /// for every channel.
        /// </summary>
        public const byte All = 0xFF;
        public const byte GPst = 0x01, GDevPw = 0x02, GPstPw = 0x03, GDelay = 0x04, GOutEq = 0x05, GInEq = 0x06,
            GGain = 0x07, GHp = 0x08, GLp = 0x09, GMaster = 0x0A, GMix = 0x0B, GLimit = 0x0C, GLmtSta = 0x1F, GVol = 0x20;
        public const ushort Broadcast = 0x0003, Load = 0x0103;

        /// <summary>
        /// The group goes in the high byte, so Read(GGain) is 0x0701 and Write(GGain) is 0x0702.
        /// </summary>
        public static ushort Read(byte group) => (ushort)(group << 8 | 0x01);
        public static ushort Write(byte group) => (ushort)(group << 8 | 0x02);

        /// <summary>One frame around payload, with its check byte.</summary>
        public static byte[] Build(ushort proId, ushort comId, byte[] payload)
        {
            // The 8 bytes of overhead are the head, 2 bytes of proId, 2 of comId, 2 of length and
            // the check byte.
            var f = new byte[8 + payload.Length];
            f[0] = Head;
            // proId is stored low byte first, but comId is stored high byte first.
            f[1] = (byte)proId;
            f[2] = (byte)(proId >> 8);
            f[3] = (byte)(comId >> 8);
            f[4] = (byte)comId;
            f[5] = (byte)payload.Length;
            f[6] = (byte)(payload.Length >> 8);
            payload.CopyTo(f, 7);
            // Build(0x1234, 0x0701, [00, FF]) gives A5 34 12 07 01 02 00 00 FF; those bytes sum to
            // 500, so the check byte is 500 & 0xFF = 0xF4.
            f[^1] = Sum(f, f.Length - 1);
            return f;
        }

        /// <summary>True when frame is whole: head, length and check byte agree.</summary>
        public static bool Check(byte[] frame) =>
            frame != null && frame.Length >= 8 && frame[0] == Head
            && frame.Length == 8 + (frame[5] | frame[6] << 8) && frame[^1] == Sum(frame, frame.Length - 1);

        /// <summary>
        /// Read high byte first, matching Build.
        /// </summary>
        public static ushort ComId(byte[] frame) => (ushort)(frame[3] << 8 | frame[4]);

        private static byte Sum(byte[] f, int n)
        {
            int s = 0;
            for (int i = 0; i < n; i++) s += f[i];
            // The byte cast keeps only the low 8 bits of the running sum.
            return (byte)s;
        }

        private static void Out(byte[] f, bool send, ref byte[] frame)
        {
            // The frame is handed back even when it is not queued, so callers can inspect or send
            // it themselves.
            frame = f;
            if (send) BleOpt.DataList.Enqueue(f);
        }

        /// <summary>
        /// A read payload is just [pindex][ch].
        /// </summary>
        private static void ReadOut(ushort proId, byte group, byte pindex, byte ch, bool send, ref byte[] frame) =>
            Out(Build(proId, Read(group), new[] { pindex, ch }), send, ref frame);

        private static void SetOut(ushort proId, byte group, byte pindex, IEnumerable<(byte ch, byte idx, byte[] data)> entries, bool send, ref byte[] frame)
        {
            // A gain entry for channel 2 with gain -300 (0xFED4) yields [pindex, 02, 00, 04, D4,
            // FE, mute, phase].
            var p = new List<byte> { pindex };
            foreach (var (ch, idx, data) in entries)
            {
                p.Add(ch);
                p.Add(idx);
                p.Add((byte)data.Length);
                p.AddRange(data);
            }
            Out(Build(proId, Write(group), p.ToArray()), send, ref frame);
        }

        /// <summary>
        /// Wraps one entry so single-setting writes share SetOut with the multi-setting ones.
        /// </summary>
        private static (byte, byte, byte[])[] One(byte ch, byte idx, byte[] data) => new[] { (ch, idx, data) };

        /// <summary>
        /// Strips the prefix, so "Out3" gives 3 and "In1" gives 1. A key that leaves no plain
        /// number makes byte.Parse throw.
        /// </summary>
        private static byte Ch(string key) => byte.Parse(key.Replace("Out", "").Replace("In", ""));

        // ---- entry data ----
        private static byte[] Data(P_Gain g) => new[] { (byte)g.Gain, (byte)(g.Gain >> 8), g.Mute, g.Phase };
        private static byte[] Data(P_Delay d) => new[] { (byte)d.Time, (byte)(d.Time >> 8) };
        private static byte[] Data(P_Hlp h) => new[] { (byte)h.Fc, (byte)(h.Fc >> 8), h.Type, h.Bypass };
        private static byte[] Data(P_Limit l) => new[] { (byte)l.Thrd, (byte)(l.Thrd >> 8), (byte)l.Attack, (byte)(l.Attack >> 8), (byte)l.Release, (byte)(l.Release >> 8) };
        /// <summary>
        /// Bypass comes first so that a 1-byte bypass-only entry keeps the same leading field.
        /// </summary>
        private static byte[] Data(P_Eq e) => new[] { e.Bypass, (byte)e.Fc, (byte)(e.Fc >> 8), (byte)e.Gain, (byte)(e.Gain >> 8), (byte)e.Q, (byte)(e.Q >> 8), e.Type };
        private static byte[] Data(M_Gain m) => new[] { m.Gain, m.Mute };

        private static byte[] Data(string pw)
        {
            // A null password is sent as eight zero bytes.
            var b = new List<byte>(Encoding.UTF8.GetBytes(pw ?? ""));
            while (b.Count < 8) b.Add(0);
            return b.ToArray();
        }

        // ---- presets ----
        public static void PstInfoGet(ushort proId, bool send, ref byte[] frame) => ReadOut(proId, GPst, All, All, send, ref frame);

        /// <summary>
        /// The payload is [slot] plus the raw UTF-8 name, with no entry framing and no padding.
        /// </summary>
        public static void PstSave(ushort proId, byte slot, string name, bool send, ref byte[] frame) =>
            Out(Build(proId, Write(GPst), new[] { slot }.Concat(Encoding.UTF8.GetBytes(name ?? "")).ToArray()), send, ref frame);

        /// <summary>
        /// Uses the fixed Load command 0x0103 rather than Read or Write.
        /// </summary>
        public static void PstLoad(ushort proId, byte slot, bool send, ref byte[] frame) => Out(Build(proId, Load, new[] { slot }), send, ref frame);

        // ---- passwords ----
        public static void PwGet(ushort proId, bool send, ref byte[] frame) => ReadOut(proId, GDevPw, All, 0, send, ref frame);
        /// <summary>
        /// Reads the password of one preset slot, with pindex naming the slot.
        /// </summary>
        public static void PwGet(ushort proId, byte pindex, bool send, ref byte[] frame) => ReadOut(proId, GPstPw, pindex, 0, send, ref frame);

        /// <summary>
        /// Sends the stored raw bytes; a null array becomes eight zero bytes.
        /// </summary>
        public static void PwSet(ushort proId, M_Pw pw, bool send, ref byte[] frame) =>
            SetOut(proId, GDevPw, All, One(0, 0, pw.PwChars ?? new byte[8]), send, ref frame);

        public static void PwSet(ushort proId, string pw, bool send, ref byte[] frame) => SetOut(proId, GDevPw, All, One(0, 0, Data(pw)), send, ref frame);
        public static void PwSet(ushort proId, byte pindex, string pw, bool send, ref byte[] frame) => SetOut(proId, GPstPw, pindex, One(0, 0, Data(pw)), send, ref frame);

        // ---- delay ----
        public static void ChDelayMultiGet(ushort proId, byte pindex, byte count, bool send, ref byte[] frame) => ReadOut(proId, GDelay, pindex, All, send, ref frame);
        public static void ChDelaySet(ushort proId, byte pindex, byte ch, P_Delay d, bool send, ref byte[] frame) => SetOut(proId, GDelay, pindex, One(ch, 0, Data(d)), send, ref frame);

        /// <summary>
        /// All channels go in one frame, in the dictionary's enumeration order.
        /// </summary>
        public static void ChDelayMultiSet(ushort proId, byte pindex, Dictionary<string, P_Delay> list, bool send, ref byte[] frame) =>
            SetOut(proId, GDelay, pindex, list.Select(k => (Ch(k.Key), (byte)0, Data(k.Value))), send, ref frame);

        // ---- output EQ ----
        public static void ChEqMultiGet(ushort proId, byte pindex, byte ch, byte count, bool send, ref byte[] frame) => ReadOut(proId, GOutEq, pindex, ch, send, ref frame);
        public static void ChEqSet(ushort proId, byte pindex, byte ch, byte idx, P_Eq eq, bool send, ref byte[] frame) => SetOut(proId, GOutEq, pindex, One(ch, idx, Data(eq)), send, ref frame);

        /// <summary>
        /// Each dictionary key becomes the band index byte.
        /// </summary>
        public static void ChEqMultiSet(ushort proId, byte pindex, byte ch, Dictionary<int, P_Eq> bands, bool send, ref byte[] frame) =>
            SetOut(proId, GOutEq, pindex, bands.Select(b => (ch, (byte)b.Key, Data(b.Value))), send, ref frame);

        /// <summary>
        /// Sends 1-byte entries that hold only the bypass flag. Entry on the reply side updates
        /// only Bypass for such entries.
        /// </summary>
        public static void ChEqMultiBpSet(ushort proId, byte pindex, byte ch, Dictionary<int, P_Eq> bands, bool send, ref byte[] frame) =>
            SetOut(proId, GOutEq, pindex, bands.Select(b => (ch, (byte)b.Key, new[] { b.Value.Bypass })), send, ref frame);

        // ---- input EQ ----
        public static void InEqMultiGet(ushort proId, byte pindex, byte ch, byte count, bool send, ref byte[] frame) => ReadOut(proId, GInEq, pindex, ch, send, ref frame);
        public static void InEqSet(ushort proId, byte pindex, byte ch, byte idx, P_Eq eq, bool send, ref byte[] frame) => SetOut(proId, GInEq, pindex, One(ch, idx, Data(eq)), send, ref frame);

        /// <summary>
        /// The ch byte is sent, but replies for input EQ are all stored under the single "In" key.
        /// </summary>
        public static void InEqMultiSet(ushort proId, byte pindex, byte ch, Dictionary<int, P_Eq> bands, bool send, ref byte[] frame) =>
            SetOut(proId, GInEq, pindex, bands.Select(b => (ch, (byte)b.Key, Data(b.Value))), send, ref frame);

        public static void InEqMultiBpSet(ushort proId, byte pindex, byte ch, Dictionary<int, P_Eq> bands, bool send, ref byte[] frame) =>
            SetOut(proId, GInEq, pindex, bands.Select(b => (ch, (byte)b.Key, new[] { b.Value.Bypass })), send, ref frame);

        // ---- channel gain, mute, phase ----
        public static void ChGainMultiGet(ushort proId, byte pindex, byte count, bool send, ref byte[] frame) => ReadOut(proId, GGain, pindex, All, send, ref frame);
        public static void ChGainSet(ushort proId, byte pindex, byte ch, P_Gain g, bool send, ref byte[] frame) => SetOut(proId, GGain, pindex, One(ch, 0, Data(g)), send, ref frame);

        public static void ChGainMultiSet(ushort proId, byte pindex, Dictionary<string, P_Gain> list, bool send, ref byte[] frame) =>
            SetOut(proId, GGain, pindex, list.Select(k => (Ch(k.Key), (byte)0, Data(k.Value))), send, ref frame);

        // ---- high-pass, low-pass ----
        public static void ChHpMultiGet(ushort proId, byte pindex, byte count, bool send, ref byte[] frame) => ReadOut(proId, GHp, pindex, All, send, ref frame);
        public static void ChHpSet(ushort proId, byte pindex, byte ch, P_Hlp h, bool send, ref byte[] frame) => SetOut(proId, GHp, pindex, One(ch, 0, Data(h)), send, ref frame);

        public static void ChHpMultiSet(ushort proId, byte pindex, Dictionary<string, P_Hlp> list, bool send, ref byte[] frame) =>
            SetOut(proId, GHp, pindex, list.Select(k => (Ch(k.Key), (byte)0, Data(k.Value))), send, ref frame);

        public static void ChLpMultiGet(ushort proId, byte pindex, byte count, bool send, ref byte[] frame) => ReadOut(proId, GLp, pindex, All, send, ref frame);
        public static void ChLpSet(ushort proId, byte pindex, byte ch, P_Hlp h, bool send, ref byte[] frame) => SetOut(proId, GLp, pindex, One(ch, 0, Data(h)), send, ref frame);

        public static void ChLpMultiSet(ushort proId, byte pindex, Dictionary<string, P_Hlp> list, bool send, ref byte[] frame) =>
            SetOut(proId, GLp, pindex, list.Select(k => (Ch(k.Key), (byte)0, Data(k.Value))), send, ref frame);

        // ---- master volume, mixer (kept outside the presets) ----
        public static void MasterVolGet(ushort proId, bool send, ref byte[] frame) => ReadOut(proId, GMaster, All, All, send, ref frame);
        /// <summary>
        /// Master volume uses pindex All because it lives outside the presets.
        /// </summary>
        public static void MasterVolSet(ushort proId, M_Gain g, bool send, ref byte[] frame) => SetOut(proId, GMaster, All, One(0, 0, Data(g)), send, ref frame);

        public static void MixMultiGet(ushort proId, byte count, bool send, ref byte[] frame) => ReadOut(proId, GMix, All, All, send, ref frame);

        /// <summary>
        /// ch is the output row, and each input key such as "In2" gives idx 2.
        /// </summary>
        public static void MixSet(ushort proId, byte ch, Dictionary<string, P_Mix> inputs, bool send, ref byte[] frame) =>
            SetOut(proId, GMix, All, inputs.Select(i => (ch, Ch(i.Key), new[] { i.Value.Gain })), send, ref frame);

        /// <summary>
        /// Outer keys are outputs and inner keys are inputs, all flattened into one frame.
        /// </summary>
        public static void MixMultiSet(ushort proId, Dictionary<string, Dictionary<string, P_Mix>> list, bool send, ref byte[] frame) =>
            SetOut(proId, GMix, All, list.SelectMany(o => o.Value.Select(i => (Ch(o.Key), Ch(i.Key), new[] { i.Value.Gain }))), send, ref frame);

        // ---- limiter ----
        public static void LimitMultiGet(ushort proId, byte pindex, byte count, bool send, ref byte[] frame) => ReadOut(proId, GLimit, pindex, All, send, ref frame);
        public static void LimitSet(ushort proId, byte pindex, byte ch, P_Limit l, bool send, ref byte[] frame) => SetOut(proId, GLimit, pindex, One(ch, 0, Data(l)), send, ref frame);

        public static void LimitMultiSet(ushort proId, byte pindex, Dictionary<string, P_Limit> list, bool send, ref byte[] frame) =>
            SetOut(proId, GLimit, pindex, list.Select(k => (Ch(k.Key), (byte)0, Data(k.Value))), send, ref frame);

        /// <summary>Limiter lights of count outputs; the reply is [count][state per output].</summary>
        public static void LimitStaGet(ushort proId, byte count, bool send, ref byte[] frame) => Out(Build(proId, Read(GLmtSta), new[] { count }), send, ref frame);

        /// <summary>Supply voltage; the reply is [u16 hundredths of a volt].</summary>
        public static void VoltageGet(ushort proId, bool send, ref byte[] frame) => Out(Build(proId, Read(GVol), Array.Empty<byte>()), send, ref frame);

        /// <summary>Asks whichever device is linked who it is; the reply is [proId u16][fir main][fir sub].</summary>
        public static void SendBroadcast() => BleOpt.DataList.Enqueue(Build(0, Broadcast, Array.Empty<byte>()));

        // ---- replies ----
        /// <summary>
        /// Checks a reply and writes what it carries into CSysMess.Dm; entries the model has no place for,
        /// and settings the reply doesn't hold, leave the model as it is. False when the frame is damaged.
        /// </summary>
        public static bool Parse(byte[] reply, out ushort comId)
        {
            // A damaged frame reports comId 0 and returns false.
            comId = 0;
            if (!Check(reply)) return false;
            comId = ComId(reply);
            // The payload skips the 7-byte header and the trailing check byte.
            var p = reply.AsSpan(7, reply.Length - 8);
            var dm = CSysMess.Dm;
            // Without a model the frame still counts as good, so callers can act on comId.
            if (dm == null) return true;
            byte group = (byte)(comId >> 8);
            // Write replies carry Write(group) and match none of these branches, so their [0]
            // payload changes nothing.
            if (comId == Broadcast && p.Length >= 4)
            {
                dm.DevInfo ??= new M_Info();
                dm.DevInfo.ProId = (ushort)(p[0] | p[1] << 8);
                dm.DevInfo.FirMain = p[2];
                dm.DevInfo.FirSub = p[3];
            }
            else if (comId == Read(GVol) && p.Length >= 2)
                dm.Vol.Vol = (ushort)(p[0] | p[1] << 8);
            else if (comId == Read(GLmtSta) && p.Length >= 1)
            {
                // Bounded by both the count and the payload length. [3, 1, 0, 1] sets Out0=1,
                // Out1=0 and Out2=1, while [3, 1] sets only Out0.
                for (int i = 0; i < p[0] && i + 1 < p.Length; i++)
                    if (dm.LmtStaList.TryGetValue("Out" + i, out var st)) st.State = p[i + 1];
            }
            else if (comId == Read(group) && p.Length >= 1)
            {
                byte pindex = p[0];
                // Each step skips 3 + len bytes, and a truncated last entry stops the walk. [00,
                // 01, 02, 02, 10, 27] gives pindex 0 and one entry: ch 1, idx 2, data 10 27.
                for (int i = 1; i + 3 <= p.Length && i + 3 + p[i + 2] <= p.Length; i += 3 + p[i + 2])
                    Entry(dm, group, pindex, p[i], p[i + 1], p.Slice(i + 3, p[i + 2]).ToArray());
            }
            return true;
        }

        /// <summary>
        /// Both are little-endian. S16 of D4 FE is -300, and U16 of 10 27 is 10000.
        /// </summary>
        private static short S16(byte[] d, int i) => (short)(d[i] | d[i + 1] << 8);
        private static ushort U16(byte[] d, int i) => (ushort)(d[i] | d[i + 1] << 8);

        private static void Entry(DevMess dm, byte group, byte pindex, byte ch, byte idx, byte[] d)
        {
            // The key for output-keyed lists; input EQ uses "In" instead.
            string o = "Out" + ch;
            switch (group)
            {
                // Needs all 18 bytes. Up to 16 valid flags are copied, then the current and
                // startup slots.
                case GPst when d.Length >= 18:
                    Array.Copy(d, dm.PstInfo.Valids, Math.Min(16, dm.PstInfo.Valids.Length));
                    dm.PstInfo.Current = d[16];
                    dm.PstInfo.StartUp = d[17];
                    break;
                case GDevPw:
                    // Stores the raw bytes as they arrive, zero padding included.
                    dm.DevPw.PwChars = d;
                    break;
                case GPstPw when pindex < dm.PstPws.Length:
                    // pindex selects the slot, and the zero padding is trimmed off.
                    dm.PstPws[pindex] = Encoding.UTF8.GetString(d).TrimEnd('\0');
                    break;
                case GDelay when d.Length >= 2 && dm.DelayList.TryGetValue(o, out var dl):
                    dl.Time = U16(d, 0);
                    break;
                case GOutEq or GInEq when dm.EqList.TryGetValue(group == GInEq ? "In" : o, out var bands)
                                          && bands.TryGetValue(idx, out var eq) && d.Length >= 1:
                    eq.Bypass = d[0];
                    // A bypass-only entry ends here, leaving fc, gain, Q and type as they were.
                    if (d.Length < 8) break;
                    eq.Fc = U16(d, 1);
                    eq.Gain = S16(d, 3);
                    eq.Q = S16(d, 5);
                    eq.Type = d[7];
                    break;
                case GGain when d.Length >= 4 && dm.ChGainList.TryGetValue(o, out var g):
                    g.Gain = S16(d, 0);
                    g.Mute = d[2];
                    g.Phase = d[3];
                    break;
                // High-pass and low-pass share one layout; only the target dictionary differs.
                case GHp or GLp when d.Length >= 4 && (group == GHp ? dm.HpList : dm.LpList).TryGetValue(o, out var h):
                    h.Fc = U16(d, 0);
                    h.Type = d[2];
                    h.Bypass = d[3];
                    break;
                case GMaster when d.Length >= 2:
                    // Master gain is a single unsigned byte, unlike the 16-bit channel gain.
                    dm.MainGain.Gain = d[0];
                    dm.MainGain.Mute = d[1];
                    break;
                // Row "Out"+ch, column "In"+idx, mirroring MixSet.
                case GMix when d.Length >= 1 && dm.MixList.TryGetValue(o, out var row) && row.TryGetValue("In" + idx, out var mix):
                    mix.Gain = d[0];
                    break;
                case GLimit when d.Length >= 6 && dm.LimitList.TryGetValue(o, out var l):
                    l.Thrd = S16(d, 0);
                    l.Attack = S16(d, 2);
                    l.Release = S16(d, 4);
                    break;
            }
        }
    }
}
