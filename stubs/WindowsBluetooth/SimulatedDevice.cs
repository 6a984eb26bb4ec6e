// A simulated measuring device for the Bluetooth stand-in, made by a test: it advertises one
// service, offers it with a notify and a write characteristic, records what the program writes,
// answers only what the test told it to, pushes the notifications the test gives it, and can drop
// its link. As on Windows, the link also closes once no device handle or service is open.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace BluetoothStandIn
{
    public sealed class SimulatedDevice : IDisposable
    {
        private static readonly ConcurrentDictionary<ulong, SimulatedDevice> _inRange = new();
        internal static readonly ConcurrentDictionary<BluetoothLEAdvertisementWatcher, bool> Watchers = new();

        private readonly object _lock = new();
        private readonly List<BluetoothLEDevice> _handles = new();
        private readonly List<string> _received = new();
        private int _openServices;
        private readonly Dictionary<string, string> _answers = new();

        /// <summary>
        /// The device is in range from its creation until it is disposed.
        /// </summary>
        public SimulatedDevice(ulong address, string localName, Guid serviceUuid, Guid notifyCharacteristicUuid, Guid writeCharacteristicUuid)
        {
            Address = address;
            LocalName = localName;
            ServiceUuid = serviceUuid;
            NotifyCharacteristicUuid = notifyCharacteristicUuid;
            WriteCharacteristicUuid = writeCharacteristicUuid;
            _inRange[address] = this;
        }

        public ulong Address { get; }

        public string LocalName { get; }

        public Guid ServiceUuid { get; }

        public Guid NotifyCharacteristicUuid { get; }

        public Guid WriteCharacteristicUuid { get; }

        public bool IsConnected { get; private set; }

        private readonly List<GattCharacteristic> _characteristics = new();

        /// <summary>
        /// What the program wrote to the device, one entry a write.
        /// </summary>
        public IReadOnlyList<string> Received
        {
            get
            {
                lock (_lock)
                {
                    return _received.ToList();
                }
            }
        }

        internal static SimulatedDevice? InRange(ulong address) => _inRange.TryGetValue(address, out SimulatedDevice? device) ? device : null;

        /// <summary>
        /// When the program writes exactly request, the device notifies reply.
        /// </summary>
        public void AnswerWith(string request, string reply)
        {
            lock (_lock)
            {
                _answers[request] = reply;
            }
        }

        /// <summary>
        /// Sends one advertisement to every started watcher.
        /// </summary>
        public void Advertise()
        {
            foreach (BluetoothLEAdvertisementWatcher watcher in Watchers.Keys)
            {
                watcher.Hear(this);
            }
        }

        /// <summary>
        /// Pushes text through the notify characteristic, if the program enabled notifications on
        /// an open link.
        /// </summary>
        public void Notify(string text)
        {
            GattCharacteristic[] notifying;
            lock (_lock)
            {
                notifying = IsConnected ? _characteristics.Where(c => c.Uuid == NotifyCharacteristicUuid && c.NotifiesValue).ToArray() : Array.Empty<GattCharacteristic>();
            }

            foreach (GattCharacteristic characteristic in notifying)
            {
                characteristic.RaiseValueChanged(Encoding.UTF8.GetBytes(text));
            }
        }

        /// <summary>
        /// The device ends the link on its own, as when it is switched off.
        /// </summary>
        public void DropConnection() => Disconnect();

        internal void Receive(string text)
        {
            string? reply;
            lock (_lock)
            {
                _received.Add(text);
                _answers.TryGetValue(text, out reply);
            }

            if (reply is not null)
            {
                // Replies come on another thread, as notifications do on Windows.
                Task.Run(() => Notify(reply));
            }
        }

        internal void Offer(IEnumerable<GattCharacteristic> characteristics)
        {
            lock (_lock)
            {
                _characteristics.AddRange(characteristics);
            }
        }

        internal void Open(BluetoothLEDevice handle)
        {
            lock (_lock)
            {
                _handles.Add(handle);
            }
        }

        internal void Close(BluetoothLEDevice handle)
        {
            lock (_lock)
            {
                _handles.Remove(handle);
            }

            DisconnectIfUnheld();
        }

        internal void OpenService()
        {
            lock (_lock)
            {
                _openServices++;
            }
        }

        internal void CloseService()
        {
            lock (_lock)
            {
                _openServices--;
            }

            DisconnectIfUnheld();
        }

        private void DisconnectIfUnheld()
        {
            bool unheld;
            lock (_lock)
            {
                unheld = _handles.Count == 0 && _openServices == 0;
            }

            if (unheld)
            {
                Disconnect();
            }
        }

        internal void Connect() => SetConnected(true);

        internal void Disconnect() => SetConnected(false);

        private void SetConnected(bool connected)
        {
            BluetoothLEDevice[] handles;
            lock (_lock)
            {
                if (IsConnected == connected)
                {
                    return;
                }

                IsConnected = connected;
                if (!connected)
                {
                    _characteristics.Clear();
                }

                handles = _handles.ToArray();
            }

            foreach (BluetoothLEDevice handle in handles)
            {
                handle.RaiseConnectionStatusChanged();
            }
        }

        /// <summary>
        /// Takes the device out of range.
        /// </summary>
        public void Dispose()
        {
            _inRange.TryRemove(Address, out _);
            Disconnect();
        }
    }
}
