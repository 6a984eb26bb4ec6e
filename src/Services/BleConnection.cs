/*
 * Wraps one Bluetooth LE link to a device that exchanges text over two GATT characteristics.
 * ConnectAsync resolves the device, its service and the notify and write characteristics, enables
 * notifications and builds the connection. Outgoing strings are written as UTF-8 to the write
 * characteristic. Incoming notifications become space-separated packets, and each packet is either
 * a button event or the reply to the one pending request. A status change to Disconnected, or an
 * explicit Dispose, tears everything down once, reports the disconnect through the callback and
 * fails any request still waiting.
 */
using CalleZo.DataTransferObjects;
using CalleZo.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace CalleZo.Services
{
    public class BleConnection : IDisposable
    {
        private readonly BluetoothLEDevice _device;
        private readonly GattDeviceService _notificationService;
        private readonly GattCharacteristic _notificationCharacteristic;
        private readonly GattCharacteristic _writeCharacteristic;
        private readonly Action<ButtonEventData> _buttonPressedCallback;
        private readonly Action<BluetoothLEDevice> _disconnectedCallback;
        private readonly MessageParser _messageParser;

        /// <summary>
        /// The single pending request, set by SendMessageAndGetResponseAsync and cleared when it is
        /// answered or on dispose; it is guarded by _responseDataLockObject because notifications
        /// and callers can touch it from different threads.
        /// </summary>
        private ResponseData? _responseData;
        private bool _disposed;
        /// <summary>
        /// Set the first time InvokeDisconnectedIfNecessary runs, so the disconnected callback
        /// fires at most once.
        /// </summary>
        private bool _disconnectedInvoked;
        private readonly object _disposedLockObject = new();
        private readonly object _responseDataLockObject = new();
        private readonly object _disconnectedInvokedLockObject = new();

        private BleConnection(BluetoothLEDevice device, GattDeviceService notificationService, GattCharacteristic notificationCharacteristic, GattCharacteristic writeCharacteristic, Action<ButtonEventData> buttonPressedCallback, Action<BluetoothLEDevice> disconnectecCallback)
        {
            // Handlers are attached before the status check, so a disconnect that happens right
            // after the check still reaches ConnectionStatusChanged.
            device.ConnectionStatusChanged += ConnectionStatusChanged;
            notificationCharacteristic.ValueChanged  += HandleMessage;

            // Throwing here detaches the handlers first; ConnectAsync then releases the device.
            if (device.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                device.ConnectionStatusChanged -= ConnectionStatusChanged;
                notificationCharacteristic.ValueChanged -= HandleMessage;
                throw new ConnectException("Device is not connected");
            }

            _device = device;
            _notificationService = notificationService;
            _notificationCharacteristic = notificationCharacteristic;
            _writeCharacteristic = writeCharacteristic;
            _buttonPressedCallback = buttonPressedCallback;
            _disconnectedCallback = disconnectecCallback;
            _messageParser = new MessageParser();
        }

        /// <summary>
        /// Only a change to Disconnected matters; it disposes the connection, which also runs the
        /// disconnected callback.
        /// </summary>
        private void ConnectionStatusChanged(BluetoothLEDevice sender,object args)
        {
            if(sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                Dispose();
            }
        }

        public async Task SendMessageAsync(string message)
        {
            CheckDisposed();

            if (_device.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                throw new ConnectException("Failed to send message, device is disconnected");
            }

            // WriteWithoutResponse asks the device for no acknowledgement, so a Success status
            // here does not mean the device acted on the message.
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            var result = await _writeCharacteristic?.WriteValueWithResultAsync(bytes.AsBuffer(), GattWriteOption.WriteWithoutResponse);
            if(result.Status != GattCommunicationStatus.Success)
            {
                throw new ConnectException($"Send Message failed with code {result.Status}!");
            }
        }

        /// <summary>
        /// Only one pending request is tracked; a second call replaces the first, whose task then
        /// never completes. The task also has no timeout and waits until a matching packet arrives or
        /// the connection is disposed.
        /// </summary>
        public async Task<string[]> SendMessageAndGetResponseAsync(string message, params string[] responseOpCodes)
        {
            // The request is registered before the message is written, so a reply that arrives
            // while the write is still completing is not missed.
            var completionSource = new TaskCompletionSource<string[]>();

            lock (_responseDataLockObject)
            {
                _responseData = new ResponseData(responseOpCodes, completionSource);
            }

            await SendMessageAsync(message);

            return await completionSource.Task;
        }
    


        private void CheckDisposed()
        {
            lock (_disposedLockObject)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("Disposed");
                }
            }
        }

        private void HandleMessage(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Each string that _messageParser returns for this notification is handled as one
            // packet, in order.
            var packets = _messageParser.ParseMessage(args.CharacteristicValue);
            foreach(var packet in packets)
            {
                HandlePacket(packet);
            }
        }

        private void HandlePacket(string packet)
        {
            // Example: "B 1 12.5 mm" splits into ["B","1","12.5","mm"]; the op code is "B" and the
            // button part parses, so the button callback is raised.
            var data = packet.Split(" ");
            var responseOpCode = data[0];

            // A "B" packet that ButtonMessageParser rejects, such as "B 12 0 mm", falls through to
            // the else branch and can answer a request waiting for op code "B".
            if (responseOpCode == "B" && ButtonMessageParser.TryParseMessage(data, out var buttonEventData))
            {
                _buttonPressedCallback?.Invoke(buttonEventData);
            }
            else
            {
                lock (_responseDataLockObject)
                {
                    // A packet is discarded when no request is pending or when its op code is not
                    // one the request listed.
                    if (_responseData is null || !_responseData.OpCodes.Contains(responseOpCode))
                    {
                        return;
                    }
                    // A request is answered once; later packets with its op codes are dropped.
                    _responseData.TaskCompletionSource.SetResult(data);
                    _responseData = null;
                }
            }
        }

        public void Dispose()
        {
            // Only the first call gets past this check, so the teardown below runs once even when
            // the status event and a caller race.
            lock (_disposedLockObject)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
            }

            // The callback runs before the device is disposed, so it receives a device object that
            // is still usable.
            InvokeDisconnectedIfNecessary();

            _notificationCharacteristic.ValueChanged -= HandleMessage;
            _device.ConnectionStatusChanged -= ConnectionStatusChanged;

            // Only the chosen service is released here; ConnectAsync already disposed the other
            // services.
            _notificationService.Session.Dispose();
            _notificationService.Dispose();
            _device.Dispose();

            lock (_responseDataLockObject)
            {
                // No reply can come any more, so a request still waiting for one fails.
                _responseData?.TaskCompletionSource.TrySetException(new ConnectException("Device disconnected"));
                _responseData = null;
            }
        }

        private void InvokeDisconnectedIfNecessary()
        {
            bool wasAlreadyDisposed;
            lock (_disconnectedInvokedLockObject)
            {
                wasAlreadyDisposed = _disconnectedInvoked;
                _disconnectedInvoked = true;
            }

            if (!wasAlreadyDisposed)
            {
                _disconnectedCallback.Invoke(_device);
            }
        }
        public static async Task<BleConnection> ConnectAsync(ulong btAddress, Guid notificationServiceUuid, Guid notifyCharacteristicUuid, Guid writeCharacteristicUuid, TimeSpan timeout, Action<ButtonEventData> buttonPressedCallback, Action<BluetoothLEDevice> connectedCallback, Action<BluetoothLEDevice> disconnectecCallback)
        {
            // One delay is created up front and passed to each WithTimeout call. The steps
            // therefore share a single deadline counted from the start of ConnectAsync. For
            // example, with a 5 s timeout and a 3 s device lookup, about 2 s remain for the steps
            // that follow.
            var timeoutTask = Task.Delay(timeout);

            var device = await BluetoothLEDevice.FromBluetoothAddressAsync(btAddress).WithTimeout(timeoutTask);

            // A null result means no device was returned for the address.
            BluetoothLEDevice retrievedDevice = device ?? throw new ConnectException("Device could not be retrieved");
            IReadOnlyList<GattDeviceService>? services = null;

            try
            {
                var servicesResult = await retrievedDevice.GetGattServicesAsync().WithTimeout(timeoutTask);
                // The list is captured before the status check, so the catch block can dispose
                // whatever was returned even when the status is a failure.
                services = servicesResult.Services;

                if (servicesResult.Status != GattCommunicationStatus.Success)
                {
                    throw new ConnectException("Could not retrieve GATT services");
                }

                // SingleOrDefault also throws if two services share the UUID. All other services
                // are disposed right away, so only the chosen one stays open.
                var service = services.SingleOrDefault(service => service.Uuid == notificationServiceUuid) ?? throw new ConnectException("Device does not advertise the requested service");
                foreach (var otherService in services.Where(otherService => otherService != service))
                {
                    otherService.Dispose();
                }

                var characteristicsResult = await service.GetCharacteristicsAsync().WithTimeout(timeoutTask);
                var characteristics = characteristicsResult.Characteristics;

                if (characteristicsResult.Status != GattCommunicationStatus.Success)
                {
                    throw new ConnectException("Could not retrieve GATT characteristics");
                }

                var notifyCharacteristic = characteristics.SingleOrDefault(characteristic => characteristic.Uuid == notifyCharacteristicUuid) ?? throw new ConnectException("Device does not advertise the requested notify characteristic");

                // Writing Notify to the client configuration descriptor makes the device push
                // values, which reach HandleMessage once the constructor attaches it.
                var writeResult = await notifyCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                var status = writeResult;

                if (status != GattCommunicationStatus.Success)
                {
                    throw new ConnectException("Notify descriptor could not be written");
                }

                var writeCharacteristic = characteristics.SingleOrDefault(characteristic => characteristic.Uuid.Equals(writeCharacteristicUuid)) ?? throw new ConnectException("Device does not advertise the requested write characteristic");

                // connectedCallback runs before the constructor checks the link status, so it can
                // fire for a connection that the constructor then rejects.
                connectedCallback(retrievedDevice);

                return new BleConnection(retrievedDevice, service, notifyCharacteristic, writeCharacteristic, buttonPressedCallback, disconnectecCallback);
            }
            catch
            {
                // A failed connect releases the services and the device, so no handle keeps the
                // link open.
                foreach (var openService in services ?? Array.Empty<GattDeviceService>())
                {
                    openService.Dispose();
                }
                retrievedDevice.Dispose();
                throw;
            }
        }
    }
}
