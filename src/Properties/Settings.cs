using System;
using System.Configuration;

namespace CalleZo.Properties;

/// <summary>
/// The device's GATT UUIDs (the Nordic UART Service by default) and the user's stored
/// configuration.
/// </summary>
public sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [ApplicationScopedSetting]
    [DefaultSettingValue("6e400001-b5a3-f393-e0a9-e50e24dcca9e")]
    public Guid NotificationServiceUuid => (Guid)this[nameof(NotificationServiceUuid)];

    [ApplicationScopedSetting]
    [DefaultSettingValue("6e400003-b5a3-f393-e0a9-e50e24dcca9e")]
    public Guid NotificationCharacteristicUuid => (Guid)this[nameof(NotificationCharacteristicUuid)];

    [ApplicationScopedSetting]
    [DefaultSettingValue("6e400002-b5a3-f393-e0a9-e50e24dcca9e")]
    public Guid WriteCharacteristicUuid => (Guid)this[nameof(WriteCharacteristicUuid)];

    /// <summary>
    /// Text that the device sends as it disconnects; notifications containing it are ignored.
    /// </summary>
    [ApplicationScopedSetting]
    [DefaultSettingValue("DISCONNECT")]
    public string DisconnectionMessage => (string)this[nameof(DisconnectionMessage)];

    /// <summary>
    /// The user's configuration as JSON.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string AppConfiguration
    {
        get => (string)this[nameof(AppConfiguration)];
        set => this[nameof(AppConfiguration)] = value;
    }
}
