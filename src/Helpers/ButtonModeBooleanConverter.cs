/*
 * Converts a ButtonMode to a boolean for one-way WPF binding. KeyCombination gives true, and
 * UnitChange or null gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using CalleZo.Enums;

namespace CalleZo.Helpers;

public class ButtonModeBooleanConverter : IValueConverter
{
    object IValueConverter.Convert(object? value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return false;
        }

        // A value that is not a ButtonMode fails this cast, and any member besides the two handled
        // below throws in the switch.
        var buttonMode = (ButtonMode)value;

        return buttonMode switch
        {
            ButtonMode.UnitChange => false,
            ButtonMode.KeyCombination => true,
            _ => throw new NotImplementedException(),
        };
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
