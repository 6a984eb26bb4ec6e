/*
 * Scans for Bluetooth LE advertisements that carry the given service UUIDs and keeps the latest
 * advertisement for each address in a concurrent dictionary. The first advertisement from an
 * address raises DeviceAdded and later ones raise DeviceUpdated. A one-shot timer periodically
 * removes entries that have not been heard within the timeout and raises DeviceTimedOut for each.
 * Stop clears the dictionary, so after a restart every device is reported as added again.
 */
using Microsoft.Extensions.Logging;
using CalleZo.CustomEventArgs;
using CalleZo.DataTransferObjects;
using CalleZo.Interfaces;
using CalleZo.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Windows.Devices.Bluetooth.Advertisement;
using Timer = System.Timers.Timer;

namespace CalleZo.Services;

public sealed class DeviceWatcher : IDeviceWatcher
{
    public event EventHandler<DeviceChangeEventArgs>? DeviceAdded;

    public event EventHandler<DeviceChangeEventArgs>? DeviceUpdated;

    public event EventHandler<DeviceChangeEventArgs>? DeviceTimedOut;

    public bool IsListening { get; private set; }

    private readonly ILogger<DeviceWatcher> _logger;
    private readonly BluetoothLEAdvertisementWatcher _watcher;
    private readonly ConcurrentDictionary<ulong, BleAdvertisement> _devices;
    private readonly Timer _timer;
    private readonly TimeSpan _timeout;

    private void OnDeviceAdded(BleAdvertisement device)
    {
        DeviceAdded?.Invoke(this, new DeviceChangeEventArgs(device));
    }

    private void OnDeviceTimedOut(BleAdvertisement device)
    {
        DeviceTimedOut?.Invoke(this, new DeviceChangeEventArgs(device));
    }

    private void OnDeviceUpdated(BleAdvertisement device)
    {
        DeviceUpdated?.Invoke(this, new DeviceChangeEventArgs(device));
    }

    public DeviceWatcher(IEnumerable<Guid> serviceIds, ILogger<DeviceWatcher> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _watcher = new BluetoothLEAdvertisementWatcher
        {
            ScanningMode = BluetoothLEScanningMode.Active
        };
        _watcher.Received += Watcher_Received;
        _watcher.Stopped += Watcher_Stopped;
        foreach (Guid serviceId in serviceIds)
        {
            _watcher.AdvertisementFilter.Advertisement.ServiceUuids.Add(serviceId);
        }

        _devices = new ConcurrentDictionary<ulong, BleAdvertisement>();

        // The eviction age and the timer period both equal the watcher's maximum sampling
        // interval.
        _timeout = _watcher.MaxSamplingInterval;
        _timer = new Timer(_timeout);
        _timer.Elapsed += EvictExpiredAdvertisements;
        // The timer fires once and each eviction pass restarts it at the end, so passes cannot
        // overlap.
        _timer.AutoReset = false;
    }

    private void Watcher_Stopped(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementWatcherStoppedEventArgs args)
    {
        if (sender.Status == BluetoothLEAdvertisementWatcherStatus.Aborted)
        {
            _logger.LogWarningWithVersion("Advertisement watcher aborted unexpectedly. Is Bluetooth disabled?");
        }
    }

    private void EvictExpiredAdvertisements(object? sender, ElapsedEventArgs e)
    {
        // With a 10 s timeout and a pass at 12:00:30, the threshold is 12:00:20 and only entries
        // broadcast before it are removed.
        DateTimeOffset evictionThreshold = DateTimeOffset.Now - _timeout;
        // ToList snapshots the expired entries before any are removed from the live dictionary.
        foreach (KeyValuePair<ulong, BleAdvertisement> advertisement in _devices.Where(x => x.Value.BroadcastTime < evictionThreshold).ToList())
        {
            // Removes only if the address still maps to the snapshotted value, so an entry
            // replaced by a newer advertisement in the meantime stays and no timeout is raised.
            if (_devices.TryRemove(advertisement))
                OnDeviceTimedOut(advertisement.Value);
        }
        _timer.Start();
    }

    private void Watcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
    {
        // Anonymous advertisements are ignored.
        if (args.IsAnonymous)
        {
            return;
        }
        
        // Checked before the entry is written, so the first advertisement from an address raises
        // DeviceAdded.
        bool isAdded = !_devices.ContainsKey(args.BluetoothAddress);

        BleAdvertisement device = new()
        {
            Name = args.Advertisement.LocalName,
            BroadcastTime = args.Timestamp,
            RSSI = args.RawSignalStrengthInDBm,
            BluetoothAddress = args.BluetoothAddress
        };

        _devices[args.BluetoothAddress] = device;

        if (isAdded)
        {
            OnDeviceAdded(device);
        }
        else
        {
            OnDeviceUpdated(device);
        }
    }

    public void Start()
    {
        if (IsListening) return;

        _watcher.Start();
        _timer.Start();

        IsListening = true;
    }

    public void Stop()
    {
        if (!IsListening) return;

        _watcher.Stop();
        _timer.Stop();
        _devices.Clear();

        IsListening = false;
    }
}
