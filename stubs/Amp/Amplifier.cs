// Stand-in for the amplifier: the device the app reaches over Bluetooth LE, behind the Bluetooth
// stand-in (stubs/Android/Bluetooth.cs). It does a device's real work for the app's protocol: it checks
// each frame (a damaged one gets no reply), answers every good one with exactly one reply, keeps the
// settings written to it per preset slot and gives them back on reads. Its physical side (supply
// voltage, limiter lights, going out of range) is set by the host.
//
// Frame: [0xA5][proId lo][proId hi][comId hi][comId lo][len lo][len hi][payload][check = sum & 0xFF].
// comId 0xGGcc: group GG; cc 01 read, 02 write (group 01: 02 save preset, 03 load preset); 0x0003 broadcast.
// Settings: [pindex][ch][idx][len][data]... (reads ask [pindex][ch or 0xFF]); writes are answered [0].
using System.Text;
using Android.Bluetooth;
using Java.Util;

namespace Amp
{
    public class Amplifier : IBlePeripheral
    {
        private const byte Head = 0xA5, All = 0xFF, GPst = 0x01, GLmtSta = 0x1F, GVol = 0x20;
        private readonly Dictionary<(byte slot, byte group, byte ch, byte idx), byte[]> _store = new();
        private readonly object _lock = new();

        public string Name { get; set; } = "TR-48";
        public string Address { get; set; } = "00:1A:7D:DA:71:13";
        public UUID Service { get; } = UUID.FromString("6e4f1000-3c2a-4b8e-a1d3-5f7c2b9e0a10");
        public UUID WriteChar { get; } = UUID.FromString("6e4f1001-3c2a-4b8e-a1d3-5f7c2b9e0a10");
        public UUID NotifyChar { get; } = UUID.FromString("6e4f1002-3c2a-4b8e-a1d3-5f7c2b9e0a10");
        public bool InRange { get; set; } = true;
        public event Action Left;

        public ushort ProId { get; set; } = 61806;
        public byte FirMain { get; set; } = 1;
        public byte FirSub { get; set; } = 0;
        /// <summary>Supply voltage in hundredths of a volt.</summary>
        public ushort Voltage { get; set; } = 1250;
        /// <summary>Limiter light per output channel (0 off).</summary>
        public byte[] LimitStates { get; set; } = new byte[8];
        public byte[] Valids { get; } = new byte[16];
        public byte Current { get; set; }
        public byte StartUp { get; set; }
        public string[] Names { get; } = new string[16];
        /// <summary>The comId of every good frame received, in order.</summary>
        public List<ushort> Received { get; } = new();

        /// <summary>The stored entry bytes of one setting, or null when nothing was written to it.</summary>
        public byte[] Get(byte slot, byte group, byte ch, byte idx)
        {
            lock (_lock)
                return _store.TryGetValue((slot, group, ch, idx), out var d) ? (byte[])d.Clone() : null;
        }

        /// <summary>The keys of every setting stored, in order.</summary>
        public List<(byte slot, byte group, byte ch, byte idx)> Stored()
        {
            lock (_lock)
                return _store.Keys.Order().ToList();
        }

        /// <summary>Drops the link, as when the amplifier is carried out of range or switched off.</summary>
        public void GoOutOfRange()
        {
            InRange = false;
            Left?.Invoke();
        }

        /// <summary>Frames still answered before the amplifier goes out of range on its own; -1 stays in range.</summary>
        public int LeaveAfter { get; set; } = -1;

        public void Write(byte[] data, Action<byte[]> notify)
        {
            if (LeaveAfter >= 0 && LeaveAfter-- == 0)
            {
                GoOutOfRange();
                return;
            }
            byte[] reply;
            lock (_lock) reply = Answer(data);
            if (reply != null) notify(reply);
        }

        private static byte Sum(byte[] f, int n)
        {
            int s = 0;
            for (int i = 0; i < n; i++) s += f[i];
            return (byte)s;
        }

        private byte[] Frame(ushort com, IEnumerable<byte> payload)
        {
            var p = payload.ToArray();
            var f = new List<byte> { Head, (byte)ProId, (byte)(ProId >> 8), (byte)(com >> 8), (byte)com, (byte)p.Length, (byte)(p.Length >> 8) };
            f.AddRange(p);
            f.Add(Sum(f.ToArray(), f.Count));
            return f.ToArray();
        }

        private byte[] Ack(ushort com, bool ok) => Frame(com, new[] { ok ? (byte)0 : (byte)1 });

        private byte[] Answer(byte[] f)
        {
            if (f.Length < 8 || f[0] != Head || f.Length != 8 + (f[5] | f[6] << 8) || f[^1] != Sum(f, f.Length - 1))
                return null;
            ushort com = (ushort)(f[3] << 8 | f[4]);
            Received.Add(com);
            var p = f[7..^1];
            byte group = (byte)(com >> 8), cmd = (byte)com;
            if (com == 0x0003)
                return Frame(com, new[] { (byte)ProId, (byte)(ProId >> 8), FirMain, FirSub });
            switch (group, cmd)
            {
                case (GVol, 1):
                    return Frame(com, new[] { (byte)Voltage, (byte)(Voltage >> 8) });
                case (GLmtSta, 1):
                    int n = p.Length > 0 ? p[0] : 0;
                    return Frame(com, new[] { (byte)n }.Concat(Enumerable.Range(0, n).Select(i => i < LimitStates.Length ? LimitStates[i] : (byte)0)));
                case (GPst, 1):
                    return Frame(com, new byte[] { All, 0, 0, 18 }.Concat(Valids).Append(Current).Append(StartUp));
                case (GPst, 2) when p.Length >= 1 && p[0] < 16:
                    Copy(0, p[0]);
                    Valids[p[0]] = 1;
                    Current = p[0];
                    Names[p[0]] = Encoding.UTF8.GetString(p, 1, p.Length - 1);
                    return Ack(com, true);
                case (GPst, 3) when p.Length >= 1 && p[0] < 16:
                    Copy(p[0], 0);
                    Current = p[0];
                    return Ack(com, true);
                case ( >= 0x02 and <= 0x0C, 1) when p.Length >= 2:
                    var r = new List<byte> { p[0] };
                    foreach (var e in _store.Where(e => e.Key.slot == p[0] && e.Key.group == group && (p[1] == All || e.Key.ch == p[1]))
                                 .OrderBy(e => e.Key.ch).ThenBy(e => e.Key.idx))
                    {
                        r.AddRange(new[] { e.Key.ch, e.Key.idx, (byte)e.Value.Length });
                        r.AddRange(e.Value);
                    }
                    return Frame(com, r);
                case ( >= 0x02 and <= 0x0C, 2) when p.Length >= 1:
                    for (int i = 1; i + 3 <= p.Length && i + 3 + p[i + 2] <= p.Length; i += 3 + p[i + 2])
                        Store((p[0], group, p[i], p[i + 1]), p[(i + 3)..(i + 3 + p[i + 2])]);
                    return Ack(com, true);
                default:
                    return Ack(com, false);
            }
        }

        /// <summary>Keeps an entry; one shorter than the entry held (a bypass-only EQ set) patches its first bytes.</summary>
        private void Store((byte, byte, byte, byte) key, byte[] data)
        {
            if (_store.TryGetValue(key, out var old) && old.Length > data.Length)
                data.CopyTo(old, 0);
            else
                _store[key] = data;
        }

        private void Copy(byte from, byte to)
        {
            foreach (var e in _store.Where(e => e.Key.slot == from).ToList())
                _store[(to, e.Key.group, e.Key.ch, e.Key.idx)] = (byte[])e.Value.Clone();
        }
    }
}
