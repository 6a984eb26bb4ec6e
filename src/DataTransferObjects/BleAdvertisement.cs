using System;

namespace CalleZo.DataTransferObjects;

/// <summary>
/// The latest advertisement heard from a device.
/// </summary>
public class BleAdvertisement
{
    public string Name { get; set; } = string.Empty;

    public DateTimeOffset BroadcastTime { get; set; }

    public short RSSI { get; set; }

    public ulong BluetoothAddress { get; set; }
}
