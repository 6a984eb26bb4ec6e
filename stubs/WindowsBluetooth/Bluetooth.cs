// Stand-in for Windows.Devices.Bluetooth and its GATT types: each device handle opens onto a
// SimulatedDevice that a test created. Not the Windows API itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BluetoothStandIn;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected,
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        internal SimulatedDevice Simulated { get; }

        private BluetoothLEDevice(SimulatedDevice simulated) => Simulated = simulated;

        public event TypedEventHandler<BluetoothLEDevice, object>? ConnectionStatusChanged;

        public ulong BluetoothAddress => Simulated.Address;

        public string Name => Simulated.LocalName;

        public BluetoothConnectionStatus ConnectionStatus => Simulated.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

        /// <summary>
        /// Gives null when no simulated device with that address is in range.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice?> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            BluetoothLEDevice? device = SimulatedDevice.InRange(bluetoothAddress) is { } simulated ? new BluetoothLEDevice(simulated) : null;
            device?.Simulated.Open(device);
            return AsyncOperation<BluetoothLEDevice?>.FromResult(device);
        }

        /// <summary>
        /// Asking for the services opens the link, as on Windows.
        /// </summary>
        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesAsync()
        {
            Simulated.Connect();
            var service = new GattDeviceService(this);
            return AsyncOperation<GattDeviceServicesResult>.FromResult(new GattDeviceServicesResult(GattCommunicationStatus.Success, new[] { service }));
        }

        internal void RaiseConnectionStatusChanged() => ConnectionStatusChanged?.Invoke(this, new object());

        public void Dispose() => Simulated.Close(this);
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success,
        Unreachable,
        ProtocolError,
        AccessDenied,
    }

    public enum GattWriteOption
    {
        WriteWithResponse,
        WriteWithoutResponse,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None,
        Notify,
        Indicate,
    }

    public sealed class GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
    {
        public GattCommunicationStatus Status { get; } = status;

        public IReadOnlyList<GattDeviceService> Services { get; } = services;
    }

    public sealed class GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
    {
        public GattCommunicationStatus Status { get; } = status;

        public IReadOnlyList<GattCharacteristic> Characteristics { get; } = characteristics;
    }

    public sealed class GattWriteResult(GattCommunicationStatus status)
    {
        public GattCommunicationStatus Status { get; } = status;
    }

    public sealed class GattValueChangedEventArgs(IBuffer characteristicValue)
    {
        public IBuffer CharacteristicValue { get; } = characteristicValue;
    }

    /// <summary>
    /// Disposing the session closes the link to the device.
    /// </summary>
    public sealed class GattSession : IDisposable
    {
        private readonly SimulatedDevice _device;

        internal GattSession(SimulatedDevice device) => _device = device;

        public void Dispose() => _device.Disconnect();
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly BluetoothLEDevice _device;
        private bool _disposed;

        internal GattDeviceService(BluetoothLEDevice device)
        {
            _device = device;
            Session = new GattSession(device.Simulated);
            device.Simulated.OpenService();
        }

        public Guid Uuid => _device.Simulated.ServiceUuid;

        public GattSession Session { get; }

        public IAsyncOperation<GattCharacteristicsResult> GetCharacteristicsAsync()
        {
            SimulatedDevice simulated = _device.Simulated;
            var characteristics = new[] { new GattCharacteristic(simulated, simulated.NotifyCharacteristicUuid), new GattCharacteristic(simulated, simulated.WriteCharacteristicUuid) };
            simulated.Offer(characteristics);
            return AsyncOperation<GattCharacteristicsResult>.FromResult(new GattCharacteristicsResult(GattCommunicationStatus.Success, characteristics));
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _device.Simulated.CloseService();
            }
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly SimulatedDevice _device;

        internal GattCharacteristic(SimulatedDevice device, Guid uuid)
        {
            _device = device;
            Uuid = uuid;
        }

        public Guid Uuid { get; }

        internal bool NotifiesValue { get; private set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs>? ValueChanged;

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            NotifiesValue = clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify;
            return AsyncOperation<GattCommunicationStatus>.FromResult(_device.IsConnected ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable);
        }

        public IAsyncOperation<GattWriteResult> WriteValueWithResultAsync(IBuffer value, GattWriteOption writeOption)
        {
            if (!_device.IsConnected || Uuid != _device.WriteCharacteristicUuid)
            {
                return AsyncOperation<GattWriteResult>.FromResult(new GattWriteResult(GattCommunicationStatus.Unreachable));
            }

            _device.Receive(Encoding.UTF8.GetString(value.Bytes));
            return AsyncOperation<GattWriteResult>.FromResult(new GattWriteResult(GattCommunicationStatus.Success));
        }

        internal void RaiseValueChanged(byte[] value) => ValueChanged?.Invoke(this, new GattValueChangedEventArgs(new ByteBuffer(value)));
    }
}
