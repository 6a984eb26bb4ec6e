/*
 * Watcher and connection events arrive on other threads; list and connection-state changes are
 * posted through OnContext before they touch bound properties, while button data goes to the
 * button handler on the raising thread. ConnectCommand only starts a connection; ConnectionManager
 * reports the result later through Connected and Disconnected, which set IsConnected, store the
 * address and show a tray message. ConnectionStatus is derived text, raised again on a connection
 * change and on a language change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalleZo.CustomEventArgs;
using CalleZo.DataTransferObjects;
using CalleZo.Exceptions;
using CalleZo.Interfaces;
using CalleZo.Logging;
using CalleZo.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;

namespace CalleZo.ViewModels;

/// <summary>
/// Lists the nearby devices and connects to the chosen one; it also joins the connection manager
/// to the button handler, the stored configuration and the tray messages.
/// </summary>
public class DevicesViewModel : ObservableObject
{
    private readonly ConnectionManager _connectionManager;
    private readonly IButtonEventHandler _buttonEventHandler;
    private readonly IConfigurationManager _configurationManager;
    private readonly INotificationService _notificationService;
    private readonly ILogger<DevicesViewModel> _logger;

    /// <summary>
    /// Device events arrive on other threads and are handed to the context the view model was
    /// created on; without one they run where they arrive.
    /// </summary>
    private readonly SynchronizationContext? _synchronizationContext = SynchronizationContext.Current;

    private BleAdvertisement? _selectedDevice;
    private bool _isConnected;

    public DevicesViewModel(IDeviceWatcher deviceWatcher, ConnectionManager connectionManager, IButtonEventHandler buttonEventHandler, IConfigurationManager configurationManager, INotificationService notificationService, ILogger<DevicesViewModel> logger)
    {
        _connectionManager = connectionManager;
        _buttonEventHandler = buttonEventHandler;
        _configurationManager = configurationManager;
        _notificationService = notificationService;
        _logger = logger;
        // The command is enabled only while a device is selected; the SelectedDevice setter calls
        // NotifyCanExecuteChanged so the bound button follows.
        ConnectCommand = new AsyncRelayCommand(ConnectAsync, () => SelectedDevice is not null);

        deviceWatcher.DeviceAdded += (_, e) => OnContext(() => Devices.Add(e.Device));
        deviceWatcher.DeviceUpdated += (_, e) => OnContext(() => UpdateDevice(e.Device));
        deviceWatcher.DeviceTimedOut += (_, e) => OnContext(() => RemoveDevice(e.Device));
        connectionManager.ButtonDataReceived += HandleButtonData;
        connectionManager.Connected += OnConnected;
        connectionManager.Disconnected += OnDisconnected;
        // ConnectionStatus is localized text, so a language switch must raise it again even when
        // IsConnected has not changed.
        LocalizeDictionary.Instance.PropertyChanged += (_, _) => OnPropertyChanged(nameof(ConnectionStatus));
    }

    public ObservableCollection<BleAdvertisement> Devices { get; } = new();

    public BleAdvertisement? SelectedDevice
    {
        get => _selectedDevice;
        set
        {
            // SetProperty returns false for an equal value, so selecting the same device again
            // does not requery the command.
            if (SetProperty(ref _selectedDevice, value))
            {
                ConnectCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public bool IsConnected
    {
        get => _isConnected;
        private set
        {
            if (SetProperty(ref _isConnected, value))
            {
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }
    }

    public string ConnectionStatus => LocExtension.GetLocalizedValue<string>(IsConnected ? "ConnectionStatusIndicatorConnected" : "ConnectionStatusIndicatorDisconnected");

    public IAsyncRelayCommand ConnectCommand { get; }

    private async Task ConnectAsync()
    {
        // Guards a direct call with no selection and copies the selection, so a change during the
        // await does not affect this attempt.
        if (SelectedDevice is not { } device)
        {
            return;
        }

        try
        {
            // Only ConnectException and TimeoutException become a tray message; any other
            // exception leaves ConnectAsync.
            await _connectionManager.ForceConnectAsync(device.BluetoothAddress);
        }
        catch (Exception ex) when (ex is ConnectException or TimeoutException)
        {
            _notificationService.ShowMessage(LocExtension.GetLocalizedValue<string>("ConnectionErrorMessage"));
        }
    }

    /// <summary>
    /// Replaces the device's entry, keeping it selected if it was.
    /// </summary>
    private void UpdateDevice(BleAdvertisement device)
    {
        // Entries are matched by address, not by reference, because each update brings a new
        // BleAdvertisement object.
        BleAdvertisement? old = Devices.FirstOrDefault(d => d.BluetoothAddress == device.BluetoothAddress);
        if (old is null)
        {
            // An update for an address not in the list re-adds it, for example after a timeout
            // removed the entry.
            Devices.Add(device);
            return;
        }

        // Selection is checked before the replacement, since old is no longer in the list
        // afterwards.
        bool wasSelected = SelectedDevice == old;
        Devices[Devices.IndexOf(old)] = device;
        if (wasSelected)
        {
            SelectedDevice = device;
        }
    }

    private void RemoveDevice(BleAdvertisement device)
    {
        if (Devices.FirstOrDefault(d => d.BluetoothAddress == device.BluetoothAddress) is { } old)
        {
            Devices.Remove(old);
        }
    }

    /// <summary>
    /// async void because it is an event handler; every exception is caught and logged here, since
    /// one escaping would not reach the raiser.
    /// </summary>
    private async void HandleButtonData(object? sender, ButtonDataReceivedEventArgs e)
    {
        try
        {
            await _buttonEventHandler.HandleMessage(e.ButtonEventData);
        }
        catch (Exception ex)
        {
            _logger.LogErrorWithVersion(ex, "Could not handle the button message");
        }
    }

    /// <summary>
    /// The device's address is kept for auto-connect.
    /// </summary>
    private void OnConnected(object? sender, ConnectionStatusChangedEventArgs e)
    {
        // Address and name are copied out on the raising thread; the posted action captures only
        // these values.
        ulong address = e.Device.BluetoothAddress;
        string name = e.Device.Name;
        OnContext(() =>
        {
            IsConnected = true;
            // The manager's configuration object is changed in place and saved, so every other
            // stored setting keeps its value.
            AppConfiguration configuration = _configurationManager.AppConfiguration;
            configuration.AutoConnectBluetoothAddress = address;
            _configurationManager.Save(configuration);
            _notificationService.ShowMessage(string.Format(LocExtension.GetLocalizedValue<string>("ConnectedToMessage"), name));
        });
    }

    private void OnDisconnected(object? sender, ConnectionStatusChangedEventArgs e)
    {
        string name = e.Device.Name;
        OnContext(() =>
        {
            IsConnected = false;
            _notificationService.ShowMessage(string.Format(LocExtension.GetLocalizedValue<string>("DisconnectedFromMessage"), name));
        });
    }

    private void OnContext(Action action)
    {
        if (_synchronizationContext is null)
        {
            // With no context the action runs at once on the caller's thread; otherwise Post
            // queues it and returns before it runs.
            action();
        }
        else
        {
            _synchronizationContext.Post(_ => action(), null);
        }
    }
}
