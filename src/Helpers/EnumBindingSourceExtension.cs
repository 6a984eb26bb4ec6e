/*
 * XAML markup extension that supplies every value of a given enum type, for example as the items
 * source of a list.
 */
using System;
using System.Windows.Markup;

namespace CalleZo.Helpers;

public class EnumBindingSourceExtension : MarkupExtension
{
    private Type EnumType { get; }

    public EnumBindingSourceExtension(Type enumType)
    {
        // Rejecting non-enum types here keeps Enum.GetValues in ProvideValue from failing later.
        if (enumType is null || !enumType.IsEnum)
        {
            throw new ArgumentException("Type must be an Enum", nameof(enumType));
        }

        EnumType = enumType;
    }

    public override object ProvideValue(IServiceProvider serviceProvider) => Enum.GetValues(EnumType);
}
