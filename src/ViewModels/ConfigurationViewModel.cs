using System.Collections.Generic;
using System.Windows;
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Helpers;
using CalleZo.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WindowsInput.Events;
using WPFLocalizeExtension.Extensions;

namespace CalleZo.ViewModels;

/// <summary>
/// The settings form: filled from the stored configuration when the window is shown, stored
/// again on Save.
/// </summary>
public class ConfigurationViewModel : ObservableObject
{
    private readonly IConfigurationManager _configurationManager;
    private readonly List<KeyCode>[] _keyChords = { new(), new(), new() };
    private Language _language;
    private ButtonMode _buttonMode;
    private string _decimalCharacter = string.Empty;
    private int _inputDelay;
    private LengthUnit _lengthUnit;

    public ConfigurationViewModel(IConfigurationManager configurationManager)
    {
        _configurationManager = configurationManager;
        SaveCommand = new RelayCommand<Window>(Save);
        CancelCommand = new RelayCommand<Window>(window => window?.Close());
    }

    /// <summary>
    /// The key chords are shown in the chosen language.
    /// </summary>
    public Language Language
    {
        get => _language;
        set
        {
            SetProperty(ref _language, value);
            OnPropertyChanged(nameof(Button1KeyChordText));
            OnPropertyChanged(nameof(Button2KeyChordText));
            OnPropertyChanged(nameof(Button3KeyChordText));
        }
    }

    public ButtonMode ButtonMode
    {
        get => _buttonMode;
        set => SetProperty(ref _buttonMode, value);
    }

    public string Button1KeyChordText => KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(_keyChords[0], Language);

    public string Button2KeyChordText => KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(_keyChords[1], Language);

    public string Button3KeyChordText => KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(_keyChords[2], Language);

    /// <summary>
    /// One character, or empty for the separator of the current culture.
    /// </summary>
    public string DecimalCharacter
    {
        get => _decimalCharacter;
        set => SetProperty(ref _decimalCharacter, value);
    }

    public int InputDelay
    {
        get => _inputDelay;
        set => SetProperty(ref _inputDelay, value);
    }

    public LengthUnit LengthUnit
    {
        get => _lengthUnit;
        set => SetProperty(ref _lengthUnit, value);
    }

    public IRelayCommand<Window> SaveCommand { get; }

    public IRelayCommand<Window> CancelCommand { get; }

    /// <summary>
    /// Loads the stored configuration each time the window is shown.
    /// </summary>
    public void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is not true)
        {
            return;
        }

        AppConfiguration configuration = _configurationManager.AppConfiguration;
        _keyChords[0] = configuration.Button1KeyChord;
        _keyChords[1] = configuration.Button2KeyChord;
        _keyChords[2] = configuration.Button3KeyChord;
        Language = configuration.Language;
        ButtonMode = configuration.ButtonMode;
        DecimalCharacter = configuration.DecimalCharacter?.ToString() ?? string.Empty;
        InputDelay = configuration.InputDelay;
        LengthUnit = configuration.LengthUnit;
    }

    /// <summary>
    /// Takes the chord pressed for button 1, 2 or 3; a chord with a key that has no name is
    /// refused with a message, and the previous chord stays.
    /// </summary>
    public void SetKeyChord(int button, List<KeyCode> keyChord)
    {
        try
        {
            KeyCodeToDisplayNameConverter.GetLocalizedDisplayName(keyChord, Language);
        }
        catch (KeyNotFoundException)
        {
            MessageBox.Show(LocExtension.GetLocalizedValue<string>("KeyNotSupportedMessageBoxMessage"), LocExtension.GetLocalizedValue<string>("SettingsWindowName"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        _keyChords[button - 1] = keyChord;
        OnPropertyChanged($"Button{button}KeyChordText");
    }

    /// <summary>
    /// Stores the form, keeping the stored auto-connect address, and closes the window.
    /// </summary>
    private void Save(Window? window)
    {
        _configurationManager.Save(new AppConfiguration
        {
            Button1KeyChord = _keyChords[0],
            Button2KeyChord = _keyChords[1],
            Button3KeyChord = _keyChords[2],
            LengthUnit = LengthUnit,
            InputDelay = InputDelay,
            DecimalCharacter = DecimalCharacter.Length > 0 ? DecimalCharacter[0] : null,
            AutoConnectBluetoothAddress = _configurationManager.AppConfiguration.AutoConnectBluetoothAddress,
            Language = Language,
            ButtonMode = ButtonMode,
        });
        window?.Close();
    }
}
