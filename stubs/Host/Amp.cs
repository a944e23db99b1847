// Stand-in for Android and MAUI's platform layer: the amplifier in Bluetooth range, and its physical side
// (supply voltage, limiter lights, going out of range), which the host sets on command.
using System.Globalization;
using Android.Bluetooth;

namespace Host;

sealed partial class Session
{
    readonly Amp.Amplifier _amp = new();

    void InstallAmp() => BluetoothAdapter.DefaultAdapter.Peripherals.Add(_amp);

    void Amp(string[] a)
    {
        var inv = CultureInfo.InvariantCulture;
        switch (a.FirstOrDefault())
        {
            case "volt" when a.Length == 2 && ushort.TryParse(a[1], out var v):
                _amp.Voltage = v;
                return;
            case "limit" when a.Length == 3 && int.TryParse(a[1], out var ch) && byte.TryParse(a[2], out var st)
                              && ch >= 0 && ch < _amp.LimitStates.Length:
                _amp.LimitStates[ch] = st;
                return;
            case "leave" when a.Length == 1:
                _amp.GoOutOfRange();
                return;
            case "leave" when a.Length == 2 && int.TryParse(a[1], out var n) && n >= 0:
                _amp.LeaveAfter = n;
                return;
            case "show":
                Console.WriteLine($"amp: {(_amp.InRange ? "in range" : "out of range")}, voltage {(_amp.Voltage / 100.0).ToString("0.00", inv)} V, " +
                                  $"preset {_amp.Current}, start-up preset {_amp.StartUp}, limiters {string.Join(" ", _amp.LimitStates)}");
                for (int i = 0; i < _amp.Valids.Length; i++)
                    if (_amp.Valids[i] != 0) Console.WriteLine($"amp preset {i} \"{_amp.Names[i]}\"");
                foreach (var (slot, group, c, idx) in _amp.Stored())
                    Console.WriteLine($"amp slot {slot} group 0x{group:X2} ch {c} idx {idx}: {Convert.ToHexString(_amp.Get(slot, group, c, idx) ?? Array.Empty<byte>())}");
                return;
        }
        Console.WriteLine("error: amp volt N | amp limit CH STATE | amp leave [N] | amp show");
    }
}
