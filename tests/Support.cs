using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BluetoothStandIn;
using CalleZo.DataTransferObjects;
using CalleZo.Interfaces;
using CalleZo.Properties;
using CalleZo.Services;
using CalleZo.ViewModels;
using Microsoft.Extensions.Logging.Abstractions;
using WindowsInput;
using WPFLocalizeExtension.Engine;
using Xunit;

// The settings, the isolated storage, the stand-in keyboard and the culture are shared by the
// whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalleZo.Tests;

/// <summary>
/// The program's classes joined as src/Program.cs joins them, from fresh settings, a fresh trial
/// counter and an empty stand-in keyboard; only the tray messages and the trial alert are the
/// test's own.
/// </summary>
public sealed class Rig : IDisposable
{
    public static readonly Guid ServiceUuid = (Guid)Settings.Default["NotificationServiceUuid"];
    public static readonly Guid NotifyUuid = (Guid)Settings.Default["NotificationCharacteristicUuid"];
    public static readonly Guid WriteUuid = (Guid)Settings.Default["WriteCharacteristicUuid"];

    private readonly List<SimulatedDevice> _devices = new();

    public Rig()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        LocalizeDictionary.Instance.Culture = new CultureInfo("en");
        Settings.Default["AppConfiguration"] = string.Empty;
        StandInKeyboard.Clear();
        IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
        foreach (string file in store.GetFileNames())
        {
            store.DeleteFile(file);
        }

        Configuration = new ConfigurationManager();
        Connections = new ConnectionManager(ServiceUuid, NotifyUuid, WriteUuid);
        Watcher = new DeviceWatcher(new List<Guid> { ServiceUuid }, NullLogger<DeviceWatcher>.Instance);
        Injector = new InputInjector(Configuration);
        Buttons = new ButtonEventHandlerTrial(new TrialCounter(new FileAccessor(store)), Alerts, Injector, Configuration, Connections);
        ViewModel = new DevicesViewModel(Watcher, Connections, Buttons, Configuration, Notifications, NullLogger<DevicesViewModel>.Instance);
    }

    public ConfigurationManager Configuration { get; }
    public ConnectionManager Connections { get; }
    public DeviceWatcher Watcher { get; }
    public InputInjector Injector { get; }
    public ButtonEventHandlerTrial Buttons { get; }
    public DevicesViewModel ViewModel { get; }
    public Recorder Notifications { get; } = new();
    public Recorder Alerts { get; } = new();

    public SimulatedDevice Device(ulong address, Guid? service = null, Guid? notify = null, Guid? write = null)
    {
        var device = new SimulatedDevice(address, $"Device {address:X}", service ?? ServiceUuid, notify ?? NotifyUuid, write ?? WriteUuid);
        _devices.Add(device);
        return device;
    }

    /// <summary>
    /// A device that answers SPEC with reply.
    /// </summary>
    public SimulatedDevice AnsweringDevice(ulong address, string reply = "SPEC 1 4.0.1\r\n")
    {
        SimulatedDevice device = Device(address);
        device.AnswerWith("SPEC\r\n", reply);
        return device;
    }

    /// <summary>
    /// Finds the device in the devices list and connects to it with the Connect command.
    /// </summary>
    public async Task ConnectAsync(SimulatedDevice device)
    {
        Watcher.Start();
        device.Advertise();
        await Eventually(() => Listed(device.Address) is not null);
        ViewModel.SelectedDevice = Listed(device.Address);
        await ViewModel.ConnectCommand.ExecuteAsync(null);
        await Eventually(() => ViewModel.IsConnected);
    }

    public BleAdvertisement? Listed(ulong address) => ViewModel.Devices.ToList().FirstOrDefault(d => d.BluetoothAddress == address);

    /// <summary>
    /// Saves a changed copy of the configuration, as the settings window does.
    /// </summary>
    public void Configure(Action<AppConfiguration> change)
    {
        var configuration = JsonSerializer.Deserialize<AppConfiguration>(JsonSerializer.Serialize(Configuration.AppConfiguration))!;
        change(configuration);
        Configuration.Save(configuration);
    }

    public static async Task Eventually(Func<bool> condition, int milliseconds = 5000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < milliseconds, "The condition was not met in time");
            await Task.Delay(20);
        }
    }

    public void Dispose()
    {
        Watcher.Stop();
        Connections.Dispose();
        _devices.ForEach(device => device.Dispose());
    }
}

/// <summary>
/// The tray messages or trial alerts that the program asked for.
/// </summary>
public sealed class Recorder : INotificationService, IAlertNotifier
{
    private readonly ConcurrentQueue<string> _messages = new();

    public IReadOnlyList<string> Messages => _messages.ToList();

    public void ShowMessage(string message) => _messages.Enqueue(message);

    public Task ShowTrialAlert(string message)
    {
        _messages.Enqueue(message);
        return Task.CompletedTask;
    }
}
