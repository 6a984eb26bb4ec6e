using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Helpers;
using CalleZo.Interfaces;
using CalleZo.Properties;
using CalleZo.Services;
using Microsoft.Extensions.Logging.Abstractions;
using WindowsInput;
using WindowsInput.Events;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;
using Xunit;

namespace CalleZo.Tests;

/// <summary>
/// The jobs that run without Bluetooth.
/// </summary>
public class JobTests
{
    [Fact]
    public void Settings_DefaultsAreWrittenSavedOnesReadBackAndBrokenOnesReplaced()
    {
        using var rig = new Rig();
        // Rig stored an empty string before building its ConfigurationManager, so this JSON can
        // only be the defaults that the manager wrote back.
        var stored = JsonSerializer.Deserialize<AppConfiguration>((string)Settings.Default["AppConfiguration"])!;
        Assert.Equal(new[] { KeyCode.Enter }, stored.Button1KeyChord);
        Assert.Equal(new[] { KeyCode.Shift, KeyCode.Tab }, stored.Button2KeyChord);
        Assert.Equal(new[] { KeyCode.Tab }, stored.Button3KeyChord);
        Assert.Equal(ButtonMode.UnitChange, stored.ButtonMode);
        Assert.Equal(LengthUnit.None, stored.LengthUnit);

        var saved = new AppConfiguration
        {
            Button1KeyChord = new() { KeyCode.Ctrl, KeyCode.C },
            Button2KeyChord = new() { KeyCode.F5 },
            Button3KeyChord = new() { KeyCode.Alt, KeyCode.Tab },
            LengthUnit = LengthUnit.Inch,
            InputDelay = 250,
            DecimalCharacter = ',',
            AutoConnectBluetoothAddress = 42,
            Language = Language.English,
            ButtonMode = ButtonMode.KeyCombination,
        };
        rig.Configuration.Save(saved);
        // A fresh manager reads back what Save wrote. Comparing serialized JSON checks every
        // property, including the key lists, which equality on the objects would compare only by
        // reference.
        Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(new ConfigurationManager().AppConfiguration));

        // Unparseable JSON is replaced by the same defaults that were first written.
        Settings.Default["AppConfiguration"] = "{ not json";
        Assert.Equal(JsonSerializer.Serialize(stored), JsonSerializer.Serialize(new ConfigurationManager().AppConfiguration));
    }

    [Fact]
    public async Task Typing_SendsTheConvertedFormattedMeasurementThenButton1Chord()
    {
        using var rig = new Rig();
        // The default unit is None, so 12.34 is typed unconverted. The expected "12.3" shows it is
        // written with one decimal and a point.
        await rig.Injector.SendButton1Input(12.34m, LengthUnit.Centimeter);
        rig.Configure(c =>
        {
            c.LengthUnit = LengthUnit.Inch;
            c.DecimalCharacter = ',';
            c.InputDelay = 10;
        });
        // 2.54 cm converts to 1 inch. The expected "1,00" shows the inch value written with two
        // decimals and the configured comma.
        await rig.Injector.SendButton1Input(2.54m, LengthUnit.Centimeter);

        // Each typed text and each chord is recorded as one entry. Enter follows each measurement
        // because it is the default button 1 chord.
        Assert.Equal(new[] { "12.3", "Enter", "1,00", "Enter" }, StandInKeyboard.Typed);
    }

    /// <summary>
    /// Interlocked keeps each pipe-triggered invocation from being lost if it runs on another
    /// thread than the test.
    /// </summary>
    private sealed class CountingAction : IPipeAction
    {
        public int Count;

        public void Invoke() => Interlocked.Increment(ref Count);
    }

    [Fact]
    public async Task SingleInstance_ASecondStartRunsTheFirstOnesActionOverThePipe()
    {
        // A fresh name per run keeps this server from meeting a pipe left over from another run.
        string pipeName = "test-" + Guid.NewGuid().ToString("N");
        var action = new CountingAction();
        // The server object is not kept. Two clients follow, so it must go on accepting after its
        // first connection.
        new PipeCommunicator(NullLogger<PipeCommunicator>.Instance).CreatePipeServerAndWaitForConnection(pipeName, action);

        var secondStart = new PipeCommunicator(NullLogger<PipeCommunicator>.Instance);
        await secondStart.CreatePipeClientAndInvokeAction(pipeName);
        await secondStart.CreatePipeClientAndInvokeAction(pipeName);

        // Both client calls reached the one server, each running the action once.
        Assert.Equal(2, action.Count);
        // With no server under the name, the client call ends in cancellation instead of waiting
        // forever.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => secondStart.CreatePipeClientAndInvokeAction(pipeName + "-none"));
    }

    [Fact]
    public void KeyChordNames_AreGivenInEnglishAndGermanForTheSameKeys()
    {
        Assert.Equal("Ctrl + C", KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(new[] { KeyCode.Ctrl, KeyCode.C }, Language.English));
        Assert.Equal("Strg + C", KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(new[] { KeyCode.Ctrl, KeyCode.C }, Language.German));

        // A chord holding every KeyCode value must split into the same number of " + " parts in
        // both languages.
        KeyCode[] keys = Enum.GetValues<KeyCode>();
        Assert.Equal(
            KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(keys, Language.English).Split(" + ").Length,
            KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(keys, Language.German).Split(" + ").Length);
    }

    [Fact]
    public void Language_SavingAnotherLanguageSwitchesTheTexts()
    {
        using var rig = new Rig();
        Assert.Equal("File", LocExtension.GetLocalizedValue<string>("FileMenu_Header"));
        bool statusRaised = false;
        // The flag records whether the view model announced a new connection status when the
        // language changed.
        rig.ViewModel.PropertyChanged += (_, e) => statusRaised |= e.PropertyName == nameof(rig.ViewModel.ConnectionStatus);

        rig.Configure(c => c.Language = Language.German);

        // Saving German changes the shared localize culture, which Rig set back to "en".
        Assert.Equal("de", LocalizeDictionary.Instance.Culture.Name);
        Assert.Equal("Datei", LocExtension.GetLocalizedValue<string>("FileMenu_Header"));
        Assert.Equal("Verbunden mit {0}.", LocExtension.GetLocalizedValue<string>("ConnectedToMessage"));
        Assert.True(statusRaised);
        // No device is connected, so the status shows the German not-connected text.
        Assert.Equal("Nicht verbunden", rig.ViewModel.ConnectionStatus);
    }
}
