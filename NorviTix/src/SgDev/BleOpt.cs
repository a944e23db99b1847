using System.Collections.Concurrent;

namespace SgDev
{
    public delegate void DataReceivedHandler(byte[] write, byte[] recdata, ushort comId);

    /// <summary>
    /// Sends the queued frames to the amplifier one at a time: each frame waits for its one reply
    /// (up to ReplyTimeout), the reply is parsed into CSysMess.Dm and then DataReceived is raised.
    /// </summary>
    public static class BleOpt
    {
        public const int ReplyTimeout = 1000;
        private static BleService _ble;
        private static Thread _loop;
        private static readonly List<byte> _rx = new List<byte>();
        private static readonly ManualResetEventSlim _got = new ManualResetEventSlim();
        private static int _wait = -1;
        private static byte[] _reply;

        /// <summary>Raised on the send thread after a reply has been parsed into the model.</summary>
        public static event DataReceivedHandler DataReceived;
        /// <summary>Raised when the link drops without the app asking; the arguments are null, null, 0.</summary>
        public static event DataReceivedHandler DevLeaved;

        /// <summary>Frames to send; those queued while not connected (or while Stop) are dropped.</summary>
        public static ConcurrentQueue<byte[]> DataList { get; } = new ConcurrentQueue<byte[]>();
        public static bool Stop { get; set; }

        public static BleService Ble
        {
            get => _ble;
            set
            {
                if (_ble != null)
                {
                    _ble.Notified -= onNotified;
                    _ble.Leaved -= onLeaved;
                }
                _ble = value;
                if (_ble != null)
                {
                    _ble.Notified += onNotified;
                    _ble.Leaved += onLeaved;
                }
            }
        }

        public static void SendStart()
        {
            Stop = false;
            lock (_rx)
            {
                if (_loop != null) return;
                _loop = new Thread(SendLoop) { IsBackground = true, Name = "BleOpt" };
                _loop.Start();
            }
        }

        private static void SendLoop()
        {
            while (true)
            {
                if (!DataList.TryDequeue(out var frame))
                {
                    Thread.Sleep(5);
                    continue;
                }
                try
                {
                    if (Stop || frame == null || _ble == null || !_ble.IsConnected) continue;
                    lock (_rx)
                    {
                        _rx.Clear();
                        _reply = null;
                        _got.Reset();
                        _wait = AmFunBuild.ComId(frame);
                    }
                    if (!_ble.Write(frame) || !_got.Wait(ReplyTimeout)) continue;
                    var reply = _reply;
                    if (reply != null && AmFunBuild.Parse(reply, out ushort comId))
                        DataReceived?.Invoke(frame, reply, comId);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("BleOpt: " + ex);
                }
                finally
                {
                    _wait = -1;
                }
            }
        }

        /// <summary>Gathers notified bytes into a frame; a damaged frame, or one not awaited, is dropped.</summary>
        private static void onNotified(byte[] value)
        {
            lock (_rx)
            {
                _rx.AddRange(value);
                if (_rx.Count == 0) return;
                if (_rx[0] != AmFunBuild.Head)
                {
                    _rx.Clear();
                    return;
                }
                if (_rx.Count < 7) return;
                int n = 8 + (_rx[5] | _rx[6] << 8);
                if (_rx.Count < n) return;
                var f = _rx.GetRange(0, n).ToArray();
                _rx.Clear();
                if (!AmFunBuild.Check(f) || AmFunBuild.ComId(f) != _wait) return;
                _wait = -1;
                _reply = f;
                _got.Set();
            }
        }

        private static void onLeaved()
        {
            _got.Set();
            DevLeaved?.Invoke(null, null, 0);
        }
    }
}
