/*
 * Carries the BluetoothLEDevice whose connection changed; DevicesViewModel reads its name and
 * address.
 */
using System;
using Windows.Devices.Bluetooth;

namespace CalleZo.CustomEventArgs;

public class ConnectionStatusChangedEventArgs : EventArgs
{
    public ConnectionStatusChangedEventArgs(BluetoothLEDevice device)
    {
        Device = device;
    }

    public BluetoothLEDevice Device { get; }
}
