using Android.Bluetooth;
using Android.Bluetooth.LE;
using Java.Util;

namespace SgDev
{
    /// <summary>
    /// The Bluetooth LE link to the amplifier over Android's API: scan, connect, find the
    /// amplifier's service, enable its notifications, write frames. Events come on Android's
    /// callback thread.
    /// </summary>
    public class BleService
    {
        public static readonly UUID ServiceUuid = UUID.FromString("6e4f1000-3c2a-4b8e-a1d3-5f7c2b9e0a10");
        public static readonly UUID WriteUuid = UUID.FromString("6e4f1001-3c2a-4b8e-a1d3-5f7c2b9e0a10");
        public static readonly UUID NotifyUuid = UUID.FromString("6e4f1002-3c2a-4b8e-a1d3-5f7c2b9e0a10");
        private static readonly UUID CccdUuid = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        private readonly Scan _scan;
        private readonly Gatt _cb;
        private BluetoothGatt _gatt;
        private string _address;
        private BluetoothGattCharacteristic _write;
        private volatile bool _ready;

        /// <summary>True once the link is ready (service found, notifications on); false when connecting failed.</summary>
        public event EventHandler<bool> OnInitiCompleted;
        public event EventHandler<BluetoothDevice> DeviceFound;
        /// <summary>The bytes of each notification from the amplifier.</summary>
        public event Action<byte[]> Notified;
        /// <summary>The link dropped without the app asking.</summary>
        public event Action Leaved;

        public BleService()
        {
            _scan = new Scan(this);
            _cb = new Gatt(this);
        }

        public bool IsConnected => _ready;

        public void StartScan() => BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner?.StartScan(_scan);

        public void StopScan() => BluetoothAdapter.DefaultAdapter?.BluetoothLeScanner?.StopScan(_scan);

        public void Connect(BluetoothDevice device)
        {
            Drop();
            _address = device.Address;
            _gatt = device.ConnectGatt(Android.App.Application.Context, false, _cb);
        }

        /// <summary>Disconnects and closes the link; DevLeaved is not raised for it.</summary>
        public Task DisconnectDeviceAsync()
        {
            Drop();
            return Task.CompletedTask;
        }

        /// <summary>Writes one frame to the amplifier; false when not connected or the write is refused.</summary>
        public bool Write(byte[] frame)
        {
            var g = _gatt;
            return _ready && g != null && g.WriteCharacteristic(_write, frame, (int)GattWriteType.Default) == 0;
        }

        private void Drop()
        {
            var g = _gatt;
            _gatt = null;
            _address = null;
            _ready = false;
            g?.Disconnect();
            g?.Close();
        }

        private void Fail(BluetoothGatt gatt)
        {
            if (!Mine(gatt)) return;
            Drop();
            Completed(false);
        }

        // Callbacks may come before ConnectGatt has returned the gatt, so the link is known by its address.
        private bool Mine(BluetoothGatt gatt) => _address != null && gatt.Device?.Address == _address;

        // The app's handler shows a toast, so the outcome is reported on the UI thread when there is one.
        private void Completed(bool ok)
        {
            if (Application.Current?.Dispatcher is { } d) d.Dispatch(() => OnInitiCompleted?.Invoke(this, ok));
            else OnInitiCompleted?.Invoke(this, ok);
        }

        private class Scan : ScanCallback
        {
            private readonly BleService _s;

            public Scan(BleService s) => _s = s;

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result) => _s.DeviceFound?.Invoke(_s, result.Device);
        }

        private class Gatt : BluetoothGattCallback
        {
            private readonly BleService _s;

            public Gatt(BleService s) => _s = s;

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                if (!_s.Mine(gatt)) return;
                if (newState == ProfileState.Connected && status == GattStatus.Success)
                {
                    if (!gatt.DiscoverServices()) _s.Fail(gatt);
                }
                else if (newState == ProfileState.Disconnected)
                {
                    if (!_s._ready)
                    {
                        _s.Fail(gatt);
                        return;
                    }
                    _s.Drop();
                    _s.Leaved?.Invoke();
                }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
            {
                if (!_s.Mine(gatt)) return;
                var svc = status == GattStatus.Success ? gatt.GetService(ServiceUuid) : null;
                _s._write = svc?.GetCharacteristic(WriteUuid);
                var notify = svc?.GetCharacteristic(NotifyUuid);
                var cccd = notify?.GetDescriptor(CccdUuid);
                if (_s._write == null || cccd == null || !gatt.SetCharacteristicNotification(notify, true)
                    || gatt.WriteDescriptor(cccd, BluetoothGattDescriptor.EnableNotificationValue.ToArray()) != 0)
                    _s.Fail(gatt);
            }

            public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
            {
                if (!_s.Mine(gatt)) return;
                if (status != GattStatus.Success)
                {
                    _s.Fail(gatt);
                    return;
                }
                _s._gatt = gatt;
                _s._ready = true;
                _s.Completed(true);
            }

            public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, byte[] value)
            {
                if (_s.Mine(gatt) && characteristic.Uuid.Equals(NotifyUuid)) _s.Notified?.Invoke(value);
            }
        }
    }
}
