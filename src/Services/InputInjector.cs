/*
 * Turns device button presses into simulated keyboard input. Button 1 types the measurement,
 * converted to the configured unit and formatted, waits the configured delay, then presses its key
 * chord; buttons 2 and 3 press only their chords. The configuration is read again on each call, so
 * a saved change applies from the next press.
 */
using CalleZo.Enums;
using CalleZo.Helpers;
using CalleZo.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WindowsInput;
using WindowsInput.Events;

namespace CalleZo.Services;

public partial class InputInjector : IInputInjector
{
    private readonly IConfigurationManager _configurationManager;

    public InputInjector(IConfigurationManager configurationManager)
    {
        _configurationManager = configurationManager;
    }


    public async Task SendButton1Input(decimal measurement, LengthUnit inputUnit)
    {
        await SendInput(measurement, _configurationManager.AppConfiguration.Button1KeyChord, inputUnit);
    }
    public async Task SendButton2Input()
    {
        await SendInput(_configurationManager.AppConfiguration.Button2KeyChord);
    }
    public async Task SendButton3Input()
    {
        await SendInput(_configurationManager.AppConfiguration.Button3KeyChord);
    }

    private static async Task SendInput(List<KeyCode> keyChord)
    {
        await Simulate.Events().ClickChord(keyChord).Invoke();
    }

    private async Task SendInput(decimal measurement, List<KeyCode> keyChord, LengthUnit inputUnit)
    {
        string adaptedMeasurement = GetAdaptedMeasurement(measurement, inputUnit);
        await Simulate.Events().Click(adaptedMeasurement)
            .Wait(_configurationManager.AppConfiguration.InputDelay)
            .ClickChord(keyChord).Invoke();
    }

    /// <summary>
    /// Example: 12.34 cm with unit None uses "F1" and gives "12.3"; with a custom decimal character
    /// ',' it becomes "12,3". Without a custom character the current culture decides the separator.
    /// </summary>
    private string GetAdaptedMeasurement(decimal measurement, LengthUnit inputUnit)
    {
        // Handle LengthUnit.None by using device unit
        LengthUnit outputUnit = _configurationManager.AppConfiguration.LengthUnit;
        decimal result = LengthUnitConverter.Convert(measurement, inputUnit, outputUnit);

        // The device outputs centimeters to the second decimal but only the first decimal is significant, use respective formatting
        string formatSpecifier = outputUnit == LengthUnit.None
            ? GetFormatSpecifier(inputUnit)
            : GetFormatSpecifier(outputUnit);

        char decimalCharacter;
        if (_configurationManager.AppConfiguration.DecimalCharacter is { } customDecimalCharacter)
        {
            // Formats with the invariant culture so the separator is always a dot that the regex
            // can replace.
            string resultInvariant = result.ToString(formatSpecifier, CultureInfo.InvariantCulture);
            decimalCharacter = customDecimalCharacter;
            return DecimalReplacementRegex().Replace(resultInvariant, decimalCharacter.ToString());
        }

        return result.ToString(formatSpecifier, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Millimeters get no decimals, centimeters one and inches and feet two; None and any other
    /// unit throw, so an unconverted measurement needs a concrete inputUnit.
    /// </summary>
    private string GetFormatSpecifier(LengthUnit lengthUnit) => lengthUnit switch
    {
#pragma warning disable IDE0055
        LengthUnit.Millimeter   => "F0",
        LengthUnit.Centimeter   => "F1",
        LengthUnit.Inch         => "F2",
        LengthUnit.Foot         => "F2",
#pragma warning restore
        _                       => throw new NotImplementedException(),
    };

    /// <summary>
    /// Matches runs of dots; the invariant "F" formats used here produce at most one.
    /// </summary>
    [GeneratedRegex(@"\.+")]
    private static partial Regex DecimalReplacementRegex();
}
