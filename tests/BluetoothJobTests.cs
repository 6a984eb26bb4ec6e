using System;
using System.Linq;
using System.Threading.Tasks;
using BluetoothStandIn;
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Exceptions;
using CalleZo.Services;
using Microsoft.Extensions.Logging.Abstractions;
using WindowsInput;
using Xunit;
using static CalleZo.Tests.Rig;

namespace CalleZo.Tests;

/// <summary>
/// The jobs that run over Bluetooth, on the stand-in of Windows' Bluetooth stack.
/// </summary>
public class BluetoothJobTests
{
    [Fact]
    public async Task Discover_ListsAdvertisingDevicesOfTheServiceUntilTheyFallSilent()
    {
        using var rig = new Rig();
        SimulatedDevice device = rig.Device(0xA1);
        SimulatedDevice other = rig.Device(0xA2, service: Guid.NewGuid());
        rig.Watcher.Start();

        device.Advertise();
        other.Advertise();
        await Eventually(() => rig.Listed(0xA1) is not null);
        BleAdvertisement first = rig.Listed(0xA1)!;
        device.Advertise();
        await Eventually(() => rig.Listed(0xA1) != first);
        Assert.Equal("Device A1", rig.Listed(0xA1)!.Name);

        await Eventually(() => rig.Listed(0xA1) is null);
        Assert.Null(rig.Listed(0xA2));
    }

    [Fact]
    public async Task Connect_HandshakesAndKeepsTheAddressForAutoConnect()
    {
        using var rig = new Rig();
        SimulatedDevice device = rig.AnsweringDevice(0xB1);

        await rig.ConnectAsync(device);

        await Eventually(() => rig.Notifications.Messages.Contains("Connected to Device B1."));
        Assert.Equal("SPEC\r\n", device.Received.Single());
        Assert.Equal("Connected", rig.ViewModel.ConnectionStatus);
        Assert.Equal(0xB1ul, rig.Configuration.AppConfiguration.AutoConnectBluetoothAddress);
    }

    [Fact]
    public async Task Measure_TypesTheMeasurementAndButton1Chord()
    {
        using var rig = new Rig();
        SimulatedDevice device = rig.AnsweringDevice(0xC1);
        await rig.ConnectAsync(device);

        device.Notify("B 1 12.34 cm\r\n");

        await Eventually(() => StandInKeyboard.Typed.Count == 2);
        Assert.Equal(new[] { "12.3", "Enter" }, StandInKeyboard.Typed);
    }

    [Fact]
    public async Task UnitChange_SendsTheCommandsOfTheAnsweredSpecVersion()
    {
        using var rig = new Rig();
        SimulatedDevice v4 = rig.AnsweringDevice(0xD1);
        SimulatedDevice old = rig.AnsweringDevice(0xD2, "E\r\n");

        await rig.ConnectAsync(v4);
        v4.Notify("B 2 0.00 cm\r\n");
        v4.Notify("B 3 0.00 cm\r\n");
        await Eventually(() => v4.Received.Count == 3);
        Assert.Equal(new[] { "SPEC\r\n", "CHANGE unit mm F\r\n", "CHANGE unit cm F\r\n" }, v4.Received);

        await rig.ConnectAsync(old);
        old.Notify("B 2 0.00 cm\r\n");
        await Eventually(() => old.Received.Count == 2);
        Assert.Equal("SET mm F\r\n", old.Received[1]);
        Assert.Empty(StandInKeyboard.Typed);
    }

    [Fact]
    public async Task KeyCombination_ArrowButtonsTypeButton2And3Chords()
    {
        using var rig = new Rig();
        rig.Configure(c => c.ButtonMode = ButtonMode.KeyCombination);
        SimulatedDevice device = rig.AnsweringDevice(0xE1);
        await rig.ConnectAsync(device);

        device.Notify("B 2 0.00 cm\r\n");
        await Eventually(() => StandInKeyboard.Typed.Count == 1);
        device.Notify("B 3 0.00 cm\r\n");
        await Eventually(() => StandInKeyboard.Typed.Count == 2);

        Assert.Equal(new[] { "Shift+Tab", "Tab" }, StandInKeyboard.Typed);
        Assert.Single(device.Received);
    }

    [Fact]
    public async Task Disconnect_IsReportedOnceAndTheDeviceCanConnectAgain()
    {
        using var rig = new Rig();
        SimulatedDevice device = rig.AnsweringDevice(0xF1);
        int disconnects = 0;
        rig.Connections.Disconnected += (_, _) => disconnects++;
        await rig.ConnectAsync(device);

        device.DropConnection();

        await Eventually(() => rig.Notifications.Messages.Contains("Disconnected from Device F1."));
        Assert.Equal(1, disconnects);
        Assert.Equal("Not connected", rig.ViewModel.ConnectionStatus);
        Assert.True(await rig.Connections.TryConnectAsync(0xF1));
        Assert.True(device.IsConnected);
    }

    [Fact]
    public async Task AutoConnect_ConnectsToTheSavedDeviceAfterItsInterval()
    {
        using var rig = new Rig();
        SimulatedDevice device = rig.AnsweringDevice(0x11);
        rig.Configure(c => c.AutoConnectBluetoothAddress = 0x11);
        var autoConnector = new AutoConnector(rig.Connections, rig.Configuration, NullLogger<AutoConnector>.Instance);

        autoConnector.Start();
        try
        {
            await Eventually(() => device.Received.Contains("SPEC\r\n"), 15000);
            await Eventually(() => rig.ViewModel.IsConnected);
        }
        finally
        {
            autoConnector.Stop();
        }
    }

    [Fact]
    public async Task FailedConnect_LeavesNoConnectionAndALaterAttemptRuns()
    {
        using var rig = new Rig();
        SimulatedDevice[] lacking = { rig.Device(0x21, service: Guid.NewGuid()), rig.Device(0x22, notify: Guid.NewGuid()), rig.Device(0x23, write: Guid.NewGuid()) };
        foreach (SimulatedDevice device in lacking)
        {
            await Assert.ThrowsAsync<ConnectException>(() => rig.Connections.TryConnectAsync(device.Address));
            Assert.False(device.IsConnected);
        }
        await Assert.ThrowsAsync<ConnectException>(() => rig.Connections.TryConnectAsync(0x24));

        SimulatedDevice dropping = rig.Device(0x26);
        Task<bool> connecting = rig.Connections.TryConnectAsync(0x26);
        await Eventually(() => dropping.Received.Count == 1);
        dropping.DropConnection();
        await Assert.ThrowsAsync<ConnectException>(() => connecting);

        SimulatedDevice silent = rig.Device(0x25);
        await Assert.ThrowsAsync<TimeoutException>(() => rig.Connections.TryConnectAsync(0x25));
        Assert.False(silent.IsConnected);
        await Assert.ThrowsAsync<InvalidOperationException>(() => rig.Connections.ChangeUnitAsync(DeviceLengthUnit.Millimeter));

        silent.AnswerWith("SPEC\r\n", "SPEC 1 4.0.1\r\n");
        Assert.True(await rig.Connections.TryConnectAsync(0x25));
        await rig.Connections.ChangeUnitAsync(DeviceLengthUnit.Millimeter);
        Assert.Equal("CHANGE unit mm F\r\n", silent.Received.Last());
    }

    [Fact]
    public async Task Notifications_DeliverEachPacketAndDropWhatNobodyWaitsFor()
    {
        using var rig = new Rig();
        SimulatedDevice device = rig.AnsweringDevice(0x31);
        await rig.ConnectAsync(device);

        device.Notify("DISCONNECT\r\n");
        device.Notify("X 1\r\n");
        device.Notify("SPEC 1 4.0.1\r\n");
        device.Notify("B 1 1.00 cm\r\nB 1 2.00 cm\r\n");

        await Eventually(() => StandInKeyboard.Typed.Count == 4);
        Assert.Equal(new[] { "1.0", "Enter", "2.0", "Enter" }, StandInKeyboard.Typed);
        Assert.True(rig.ViewModel.IsConnected);
    }

    [Fact]
    public async Task Trial_TypesTenMeasurementsThenAsksForTheAlert()
    {
        using var rig = new Rig();
        rig.Configure(c => c.ButtonMode = ButtonMode.KeyCombination);
        var measurement = new ButtonEventData { Button = DeviceButton.SendButton, Measurement = 1m, LengthUnit = LengthUnit.Centimeter };

        await rig.Buttons.HandleMessage(new ButtonEventData { Button = DeviceButton.LeftArrowButton, LengthUnit = LengthUnit.Centimeter });
        await Assert.ThrowsAsync<NotImplementedException>(() => rig.Buttons.HandleMessage(new ButtonEventData { Button = DeviceButton.SendButton, LengthUnit = LengthUnit.None }));
        for (int i = 0; i < 10; i++)
        {
            await rig.Buttons.HandleMessage(measurement);
        }

        Assert.Empty(rig.Alerts.Messages);
        await rig.Buttons.HandleMessage(measurement);

        Assert.Equal(10, StandInKeyboard.Typed.Count(entry => entry == "1.0"));
        Assert.Equal("Shift+Tab", StandInKeyboard.Typed[0]);
        Assert.Equal(new[] { "The trial is over: all ten measurements have been used." }, rig.Alerts.Messages);
    }
}
