// Stand-in for the Bluetooth LE part of the Android host API (Android.Bluetooth,
// Android.Bluetooth.LE, Java.Util.UUID) that the app's BleService calls, with Android's names and
// signatures. There is no radio here: the devices "in range" are the IBlePeripheral objects the host
// puts in BluetoothAdapter.DefaultAdapter.Peripherals. As on Android, scan and GATT callbacks come on
// a background thread, in order for each connection, and none come after Close().
using Android.Bluetooth.LE;

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _id;

        private UUID(Guid id) => _id = id;

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override bool Equals(object obj) => obj is UUID u && u._id == _id;
        public override int GetHashCode() => _id.GetHashCode();
        public override string ToString() => _id.ToString();
    }
}

namespace Android.Bluetooth
{
    using Java.Util;

    /// <summary>The host's hook: a device the stand-in radio can reach (not an Android type).</summary>
    public interface IBlePeripheral
    {
        string Name { get; }
        string Address { get; }
        UUID Service { get; }
        UUID WriteChar { get; }
        UUID NotifyChar { get; }
        bool InRange { get; }
        /// <summary>Takes one write to WriteChar; the device calls notify with each notification it sends.</summary>
        void Write(byte[] data, Action<byte[]> notify);
        /// <summary>Raised when the device drops the link (goes out of range).</summary>
        event Action Left;
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257,
    }

    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
    }

    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2,
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public BluetoothLeScanner BluetoothLeScanner { get; } = new BluetoothLeScanner();

        /// <summary>The host's hook: the devices the radio can reach.</summary>
        public List<IBlePeripheral> Peripherals { get; } = new List<IBlePeripheral>();

        private static int _busy;
        private static long _runs;

        /// <summary>The host's hook: radio work started so far; the radio is quiet when none is under way.</summary>
        public static long Runs => Interlocked.Read(ref _runs);
        public static bool Busy => Volatile.Read(ref _busy) > 0;

        /// <summary>Counts a piece of radio work (a callback, a scan) while it runs.</summary>
        internal static Action Counted(Action a)
        {
            Interlocked.Increment(ref _busy);
            Interlocked.Increment(ref _runs);
            return () =>
            {
                try { a(); }
                finally { Interlocked.Decrement(ref _busy); }
            };
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(IBlePeripheral peripheral) => Peripheral = peripheral;

        internal IBlePeripheral Peripheral { get; }
        public string Name => Peripheral.Name;
        public string Address => Peripheral.Address;

        /// <summary>
        /// The context and autoConnect are ignored, and a device out of range fails at once with
        /// Disconnected. On Android, autoConnect true instead waits for the device to come into
        /// range.
        /// </summary>
        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Open();
            return gatt;
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value) { }
    }

    public class BluetoothGatt : Java.Lang.Object
    {
        private static readonly UUID Cccd = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
        private readonly BluetoothDevice _device;
        private readonly BluetoothGattCallback _cb;
        private readonly IBlePeripheral _p;
        private readonly BluetoothGattService _service;
        private readonly BluetoothGattCharacteristic _notify;
        private Task _chain = Task.CompletedTask;
        private bool _connected, _closed, _discovered, _notifyOn, _cccdOn;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            _device = device;
            _cb = callback;
            _p = device.Peripheral;
            _notify = new BluetoothGattCharacteristic(_p.NotifyChar);
            _notify.Descriptors.Add(new BluetoothGattDescriptor(Cccd, _notify));
            _service = new BluetoothGattService(_p.Service);
            _service.Characteristics.Add(new BluetoothGattCharacteristic(_p.WriteChar));
            _service.Characteristics.Add(_notify);
        }

        public BluetoothDevice Device => _device;

        /// <summary>Runs a callback on the connection's background thread, in order; dropped once closed.</summary>
        private void Post(Action a)
        {
            var run = BluetoothAdapter.Counted(() => { if (!_closed) a(); });
            lock (this)
                _chain = _chain.ContinueWith(_ => run(), TaskScheduler.Default);
        }

        internal void Open()
        {
            Post(() =>
            {
                if (!_p.InRange)
                {
                    _cb.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected);
                    return;
                }
                _connected = true;
                _p.Left += onLeft;
                _cb.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
            });
        }

        private void onLeft()
        {
            if (!_connected) return;
            _connected = false;
            _p.Left -= onLeft;
            Post(() => _cb.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected));
        }

        public bool DiscoverServices()
        {
            if (!_connected) return false;
            _discovered = true;
            Post(() => _cb.OnServicesDiscovered(this, GattStatus.Success));
            return true;
        }

        public BluetoothGattService GetService(UUID uuid) => _discovered && _service.Uuid.Equals(uuid) ? _service : null;

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            if (characteristic != _notify) return false;
            _notifyOn = enable;
            return true;
        }

        /// <summary>Returns 0 (BluetoothStatusCodes.Success) when the write is queued.</summary>
        public int WriteDescriptor(BluetoothGattDescriptor descriptor, byte[] value)
        {
            if (!_connected || descriptor.Characteristic != _notify) return 1;
            _cccdOn = value.Length > 0 && (value[0] & 1) != 0;
            Post(() => _cb.OnDescriptorWrite(this, descriptor, GattStatus.Success));
            return 0;
        }

        /// <summary>Returns 0 (BluetoothStatusCodes.Success) when the write is queued.</summary>
        public int WriteCharacteristic(BluetoothGattCharacteristic characteristic, byte[] value, int writeType)
        {
            // writeType is ignored, and no OnCharacteristicWrite callback follows, unlike Android,
            // which reports each write there. Writes are also queued without limit, whereas
            // Android refuses a write while another one is still pending.
            if (!_connected || !characteristic.Uuid.Equals(_p.WriteChar)) return 1;
            var data = (byte[])value.Clone();
            Post(() => _p.Write(data, n =>
            {
                if (_notifyOn && _cccdOn)
                    Post(() => _cb.OnCharacteristicChanged(this, _notify, (byte[])n.Clone()));
            }));
            return 0;
        }

        public void Disconnect()
        {
            if (!_connected) return;
            _connected = false;
            _p.Left -= onLeft;
            Post(() => _cb.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected));
        }

        public void Close()
        {
            _closed = true;
            _connected = false;
            _p.Left -= onLeft;
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(UUID uuid) => Uuid = uuid;

        public UUID Uuid { get; }
        internal List<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal BluetoothGattCharacteristic(UUID uuid) => Uuid = uuid;

        public UUID Uuid { get; }
        internal List<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        internal BluetoothGattDescriptor(UUID uuid, BluetoothGattCharacteristic characteristic)
        {
            Uuid = uuid;
            Characteristic = characteristic;
        }

        public static IList<byte> EnableNotificationValue { get; } = new byte[] { 1, 0 };
        public UUID Uuid { get; }
        public BluetoothGattCharacteristic Characteristic { get; }
    }
}

namespace Android.Bluetooth.LE
{
    public enum ScanCallbackType
    {
        AllMatches = 1,
    }

    public abstract class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result) { }
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(BluetoothDevice device) => Device = device;

        public BluetoothDevice Device { get; }
    }

    public class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly HashSet<ScanCallback> _scans = new HashSet<ScanCallback>();

        /// <summary>Reports each device in range once, on a background thread, until StopScan.</summary>
        public void StartScan(ScanCallback callback)
        {
            lock (_scans) _scans.Add(callback);
            // The device list is taken once, here. Unlike on Android, a device that comes into
            // range after the scan starts is never reported, and Android with AllMatches repeats
            // results for each advertisement rather than reporting each device once.
            var found = BluetoothAdapter.DefaultAdapter.Peripherals.Where(p => p.InRange).ToList();
            Task.Run(BluetoothAdapter.Counted(() =>
            {
                foreach (var p in found)
                {
                    lock (_scans)
                        if (!_scans.Contains(callback)) return;
                    callback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice(p)));
                }
            }));
        }

        public void StopScan(ScanCallback callback)
        {
            lock (_scans) _scans.Remove(callback);
        }
    }
}
