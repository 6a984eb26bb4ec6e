/*
 * Manages one Bluetooth LE link to a device, held in _currentConnection. A connect attempt is let
 * through only while no other attempt is running. OverwriteConnectionAsync opens the link, sends a
 * SPEC request and parses the reply into a spec version, and only then publishes the connection
 * and version together. Callbacks from BleConnection raise the public events: the connected
 * callback records the device address, and the disconnected callback clears both the connection
 * and the address. ChangeUnitAsync builds its command from the stored spec version.
 */
using CalleZo.CustomEventArgs;
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Helpers;
using System;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;

namespace CalleZo.Services;

public class ConnectionManager : IDisposable
{
    /// <summary>
    /// In milliseconds, used both for opening the link and for waiting on the SPEC reply.
    /// </summary>
    private const int _timeout = 5000;

    private readonly Guid _notificationServiceUuid;
    private readonly Guid _notifyCharacteristicUuid;
    private readonly Guid _writeCharacteristicUuid;

    private readonly object _connectionLockObject = new();
    private BleConnection? _currentConnection;

    /// <summary>
    /// Written together with _currentConnection under _connectionLockObject and read when building
    /// unit-change commands.
    /// </summary>
    private SpecVersion _specVersion;

    private readonly object _connectionInProgressLockObject = new();
    private bool _isConnectionInProgress = false;

    private readonly object _disposedLockObject = new();
    private bool _disposed = false;

    public event EventHandler<ButtonDataReceivedEventArgs>? ButtonDataReceived;
    public event EventHandler<ConnectionStatusChangedEventArgs>? Disconnected;
    public event EventHandler<ConnectionStatusChangedEventArgs>? Connected;

    /// <summary>Saved for auto-connect feature - contains the Bluetooth address of the currently connected device.</summary>
    public ulong? CurrentDeviceBleAddress { get; private set; }

    public ConnectionManager(Guid notificationServiceUuid, Guid notifyCharacteristicUuid, Guid writeCharacteristicUuid)
    {
        _notificationServiceUuid = notificationServiceUuid;
        _notifyCharacteristicUuid = notifyCharacteristicUuid;
        _writeCharacteristicUuid = writeCharacteristicUuid;
    }

    public async Task<bool> TryConnectAsync(ulong btAddress)
    {
        // Returns false while a connection exists, so TryConnectAsync never replaces an active
        // link.
        lock (_connectionLockObject)
        {
            // first check wether already connected, then wether another connection is in progress
            if (_currentConnection is not null)
            {
                return false;
            }
        }

        lock (_connectionInProgressLockObject)
        {
            // The flag is checked and set under one lock so only one caller proceeds;
            // OverwriteConnectionAsync clears it in its finally block.
            if (_isConnectionInProgress)
            {
                return false;
            }

            _isConnectionInProgress = true;
        }

        // Connection or handshake errors propagate to the caller instead of turning into false.
        await OverwriteConnectionAsync(btAddress);
        return true;
    }

    public async Task ForceConnectAsync(ulong btAddress)
    {
        lock (_connectionInProgressLockObject)
        {
            if (_isConnectionInProgress)
            {
                // Another connection is currently establishing, don't try to overwrite.
                return;
            }

            _isConnectionInProgress = true;
        }

        // Disconnect only disposes the link; the field itself is cleared by DisconnectedCallback.
        Disconnect();

        await OverwriteConnectionAsync(btAddress);
    }

    public void Disconnect()
    {
        lock (_connectionLockObject)
        {
            _currentConnection?.Dispose();
        }
    }

    public async Task ChangeUnitAsync(DeviceLengthUnit unit)
    {
        BleConnection? connection;
        lock (_connectionLockObject)
        {
            connection = _currentConnection;
            if (connection is null)
            {
                throw new InvalidOperationException("Device is not connected");
            }
        }

        // The command text depends on the spec version learned during the handshake.
        string command = CommandHelper.GetChangeUnitCommand(_specVersion, unit);

        // The connection read under the lock is used, so a disconnect after the check above ends
        // in that connection's own error instead of a null reference.
        await connection.SendMessageAsync(command);
    }

    public void Dispose()
    {
        lock (_disposedLockObject)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        lock (_connectionLockObject)
        {
            _currentConnection?.Dispose();
        }
    }

    private async Task OverwriteConnectionAsync(ulong btAddress)
    {
        try
        {
            BleConnection newConnection = await BleConnection.ConnectAsync(
                btAddress, _notificationServiceUuid, _notifyCharacteristicUuid, _writeCharacteristicUuid,
                TimeSpan.FromMilliseconds(_timeout),
                ButtonPressedCallback,
                ConnectedCallback,
                DisconnectedCallback);

            string[] responseData;
            try
            {
                // WaitAsync bounds the wait for a reply matching "SPEC" or "E" to the same timeout
                // and throws TimeoutException when it expires.
                responseData = await newConnection.SendMessageAndGetResponseAsync("SPEC\r\n", new[] { "SPEC", "E" }).WaitAsync(TimeSpan.FromMilliseconds(_timeout));
            }
            catch
            {
                // A failed handshake closes the new link, so it neither stays open nor delivers
                // button presses beside a later connection.
                newConnection.Dispose();
                throw;
            }
            SpecVersion specVersion = SpecMessageParser.GetSpecVersion(responseData);

            // Published only after a successful handshake, so ChangeUnitAsync never sees a
            // connection without a parsed spec version.
            lock (_connectionLockObject)
            {
                _currentConnection = newConnection;
                _specVersion = specVersion;
            }
        }
        finally
        {
            lock (_connectionInProgressLockObject)
            {
                // Runs on success and on failure, so a failed attempt does not block later
                // attempts.
                _isConnectionInProgress = false;
            }
        }
    }

    private void ButtonPressedCallback(ButtonEventData buttonEventData)
    {
        ButtonDataReceived?.Invoke(this, new ButtonDataReceivedEventArgs(buttonEventData));
    }

    private void ConnectedCallback(BluetoothLEDevice device)
    {
        lock (_connectionLockObject)
        {
            // Kept for auto-connect.
            CurrentDeviceBleAddress = device.BluetoothAddress;
        }
        Connected?.Invoke(this, new ConnectionStatusChangedEventArgs(device));
    }

    private void DisconnectedCallback(BluetoothLEDevice device)
    {
        lock (_connectionLockObject)
        {
            // Clearing the connection lets TryConnectAsync connect again.
            _currentConnection = null;
            CurrentDeviceBleAddress = null;
        }
        Disconnected?.Invoke(this, new ConnectionStatusChangedEventArgs(device));
    }
}
