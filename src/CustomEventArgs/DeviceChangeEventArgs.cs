/*
 * Carries one BleAdvertisement, set once, for the watcher's added, updated and timed-out events.
 */
using System;
using CalleZo.DataTransferObjects;

namespace CalleZo.CustomEventArgs;

public class DeviceChangeEventArgs : EventArgs
{
    public DeviceChangeEventArgs(BleAdvertisement device)
    {
        Device = device;
    }

    public BleAdvertisement Device { get; }
}
