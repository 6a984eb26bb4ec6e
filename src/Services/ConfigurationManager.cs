/*
 * Keeps the app configuration as a JSON string in the user settings and hands out a deserialized
 * copy that is cached under a lock until the next save. The constructor seeds the setting with
 * defaults when it is blank, and loading falls back to those defaults when the stored JSON cannot
 * be parsed. Saving serializes the new object, persists the settings and drops the cache, so the
 * next read deserializes the stored JSON again. A language change is applied through
 * LanguageSelector before the new configuration is written.
 */
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using CalleZo.Helpers;
using CalleZo.Interfaces;
using CalleZo.Properties;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Text.Json;
using WindowsInput.Events;

namespace CalleZo.Services;

public class ConfigurationManager : IConfigurationManager
{
    private AppConfiguration? _appConfiguration;
    public AppConfiguration AppConfiguration
    {
        get
        {
            lock (_lock)
            {
                // The cache is null on first use and after every save, so each read after a save
                // returns a freshly deserialized instance.
                _appConfiguration ??= LoadConfiguration();
                return _appConfiguration;
            }
        }
        set
        {
            // Don't allow other object to set config file, as settings affect e.g. language
        }
    }

    private readonly object _lock = new();

    public ConfigurationManager()
    {
        SetDefaultConfigurationIfEmpty();
    }

    private void SetDefaultConfigurationIfEmpty()
    {
        if (Settings.Default["AppConfiguration"] is not string s || string.IsNullOrWhiteSpace(s))
        {
            SetDefaultConfiguration();
        }
    }

    private AppConfiguration LoadConfiguration()
    {
        // Missing or unparsable JSON is replaced by the defaults, and loading is retried once.
        AppConfiguration? result = TryLoadConfiguration();
        if (result is null)
        {
            SetDefaultConfiguration();
            result = TryLoadConfiguration();
        }

        if (result is null)
        {
            // Reached only when even the freshly written defaults cannot be read back.
            throw new InvalidOperationException("Configuration could not be loaded");
        }

        return result;
    }

    private static AppConfiguration? TryLoadConfiguration()
    {
        if (Settings.Default["AppConfiguration"] is not string appConfigurationJson || string.IsNullOrWhiteSpace(appConfigurationJson)) return null;

        try
        {
            // A JSON literal null also yields null here, so it is treated like a parse failure.
            return JsonSerializer.Deserialize<AppConfiguration>(appConfigurationJson);
        }
        catch
        {
            return null;
        }
    }

    private void SetDefaultConfiguration()
    {
        AppConfiguration appConfiguration = GenerateDefaultConfiguration();
        SaveConfiguration(appConfiguration);
    }

    /// <summary>
    /// Button 1 presses Enter, button 2 Shift+Tab and button 3 Tab, and LengthUnit.None keeps the
    /// unit the device reports.
    /// </summary>
    private static AppConfiguration GenerateDefaultConfiguration() => new()
    {
        Button1KeyChord = new List<KeyCode> { KeyCode.Enter },
        Button2KeyChord = new List<KeyCode> { KeyCode.Shift, KeyCode.Tab },
        Button3KeyChord = new List<KeyCode> { KeyCode.Tab },
        LengthUnit = LengthUnit.None,
        InputDelay = 0,
        DecimalCharacter = null,
        AutoConnectBluetoothAddress = null,
        Language = GetLanguage(),
        ButtonMode = ButtonMode.UnitChange,
    };

    private static Language GetLanguage()
    {
        string? currentTwoLetterIsoCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // A UI culture whose two-letter code LanguageSelector does not recognize falls back to
        // English.
        return currentTwoLetterIsoCode is not null && LanguageSelector.TryGetLanguageFromIsoCode(currentTwoLetterIsoCode, out Language language) ? language : Language.English;
    }

    public void Save(AppConfiguration configuration) => SaveConfigurationAndSetLanguage(configuration);

    private void SaveConfigurationAndSetLanguage(AppConfiguration configuration)
    {
        // Reading AppConfiguration here may load the stored configuration first, so the comparison
        // is always against what is persisted.
        if (AppConfiguration.Language != configuration.Language)
        {
            LanguageSelector.SetLanguage(configuration.Language);
        }

        lock (_lock)
        {
            SaveConfiguration(configuration);
        }
    }

    private void SaveConfiguration(AppConfiguration configuration)
    {
        Settings.Default["AppConfiguration"] = JsonSerializer.Serialize(configuration);
        Settings.Default.Save();

        // Clearing the cache after writing makes the next getter call reload from settings instead
        // of keeping the caller's object.
        _appConfiguration = null;
    }
}
