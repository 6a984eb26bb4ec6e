using CalleZo.Resources;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace CalleZo.Helpers;

public class EnumDisplayNameConverter : IValueConverter
{
    /// <summary>
    /// The value must be an enum; anything else throws on the cast.
    /// </summary>
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture) => GetEnumDisplayName((Enum)value);

    /// <summary>
    /// Always gives back an empty string, so edits cannot flow back to the source.
    /// </summary>
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => string.Empty;

    /// <summary>
    /// Returns the Display attribute name of the member, read from its resource type when it has
    /// one, or an empty string when there is none. Combined flag values have no field and give an
    /// empty string as well.
    /// </summary>
    protected virtual string GetEnumDisplayName(Enum enumToConvert) {
        System.Reflection.FieldInfo? fieldInfo = enumToConvert.GetType().GetField(enumToConvert.ToString());
        DisplayAttribute? attribute = fieldInfo?.GetCustomAttribute<DisplayAttribute>();

        return attribute?.GetName() ?? string.Empty;
    }
}
