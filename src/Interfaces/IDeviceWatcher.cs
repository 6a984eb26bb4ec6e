/*
 * Reports devices through three events carrying a BleAdvertisement, which DevicesViewModel turns
 * into additions, replacements and removals.
 */
using System;
using CalleZo.CustomEventArgs;

namespace CalleZo.Interfaces;

public interface IDeviceWatcher
{
    event EventHandler<DeviceChangeEventArgs>? DeviceAdded;

    event EventHandler<DeviceChangeEventArgs>? DeviceUpdated;

    event EventHandler<DeviceChangeEventArgs>? DeviceTimedOut;

    bool IsListening { get; }

    void Start();

    void Stop();
}
