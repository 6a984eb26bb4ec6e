// Stand-in for Windows.Devices.Bluetooth.Advertisement: a started watcher hears the advertisements
// of simulated devices that offer a service in its filter. Not the Windows API itself.
using System;
using System.Collections.Generic;
using BluetoothStandIn;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth.Advertisement
{
    public enum BluetoothLEScanningMode
    {
        Passive,
        Active,
    }

    public enum BluetoothLEAdvertisementWatcherStatus
    {
        Created,
        Started,
        Stopping,
        Stopped,
        Aborted,
    }

    public sealed class BluetoothLEAdvertisement
    {
        public string LocalName { get; set; } = string.Empty;

        public IList<Guid> ServiceUuids { get; } = new List<Guid>();
    }

    public sealed class BluetoothLEAdvertisementFilter
    {
        public BluetoothLEAdvertisement Advertisement { get; } = new();
    }

    public sealed class BluetoothLEAdvertisementReceivedEventArgs
    {
        internal BluetoothLEAdvertisementReceivedEventArgs(ulong bluetoothAddress, BluetoothLEAdvertisement advertisement)
        {
            BluetoothAddress = bluetoothAddress;
            Advertisement = advertisement;
        }

        public bool IsAnonymous => false;

        public ulong BluetoothAddress { get; }

        public BluetoothLEAdvertisement Advertisement { get; }

        public DateTimeOffset Timestamp { get; } = DateTimeOffset.Now;

        public short RawSignalStrengthInDBm => -60;
    }

    public sealed class BluetoothLEAdvertisementWatcherStoppedEventArgs
    {
    }

    public sealed class BluetoothLEAdvertisementWatcher
    {
        public BluetoothLEScanningMode ScanningMode { get; set; }

        public BluetoothLEAdvertisementFilter AdvertisementFilter { get; } = new();

        /// <summary>
        /// One second, so that tests see a silent device time out quickly.
        /// </summary>
        public TimeSpan MaxSamplingInterval => TimeSpan.FromSeconds(1);

        public BluetoothLEAdvertisementWatcherStatus Status { get; private set; } = BluetoothLEAdvertisementWatcherStatus.Created;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementReceivedEventArgs>? Received;

        public event TypedEventHandler<BluetoothLEAdvertisementWatcher, BluetoothLEAdvertisementWatcherStoppedEventArgs>? Stopped;

        public void Start()
        {
            Status = BluetoothLEAdvertisementWatcherStatus.Started;
            SimulatedDevice.Watchers[this] = true;
        }

        public void Stop()
        {
            SimulatedDevice.Watchers.TryRemove(this, out _);
            Status = BluetoothLEAdvertisementWatcherStatus.Stopped;
            Stopped?.Invoke(this, new BluetoothLEAdvertisementWatcherStoppedEventArgs());
        }

        internal void Hear(SimulatedDevice device)
        {
            IList<Guid> filter = AdvertisementFilter.Advertisement.ServiceUuids;
            if (filter.Count > 0 && !filter.Contains(device.ServiceUuid))
            {
                return;
            }

            var advertisement = new BluetoothLEAdvertisement { LocalName = device.LocalName };
            advertisement.ServiceUuids.Add(device.ServiceUuid);
            Received?.Invoke(this, new BluetoothLEAdvertisementReceivedEventArgs(device.Address, advertisement));
        }
    }
}
