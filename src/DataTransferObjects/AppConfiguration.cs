using System.Collections.Generic;
using CalleZo.Enums;
using WindowsInput.Events;

namespace CalleZo.DataTransferObjects;

/// <summary>
/// The user's settings, stored as JSON.
/// </summary>
public class AppConfiguration
{
    public List<KeyCode> Button1KeyChord { get; set; } = new();

    public List<KeyCode> Button2KeyChord { get; set; } = new();

    public List<KeyCode> Button3KeyChord { get; set; } = new();

    public LengthUnit LengthUnit { get; set; }

    /// <summary>
    /// Milliseconds between the typed measurement and the key chord.
    /// </summary>
    public int InputDelay { get; set; }

    /// <summary>
    /// Null for the separator of the current culture.
    /// </summary>
    public char? DecimalCharacter { get; set; }

    public ulong? AutoConnectBluetoothAddress { get; set; }

    public Language Language { get; set; }

    public ButtonMode ButtonMode { get; set; }
}
