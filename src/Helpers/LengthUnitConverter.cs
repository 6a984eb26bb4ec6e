/*
 * Converts lengths by scaling the value to centimeters with the source unit's factor, then
 * dividing by the target unit's factor.
 */
using System;
using CalleZo.Enums;

namespace CalleZo.Helpers;

public static class LengthUnitConverter
{
    /// <summary>
    /// A None target returns the value unchanged. For example, 2 inches to millimeters gives 2 ×
    /// 2.54 / 0.1 = 50.8.
    /// </summary>
    public static decimal Convert(decimal value, LengthUnit fromUnit, LengthUnit toUnit)
        => toUnit == LengthUnit.None ? value : value * GetConversionFactor(fromUnit) / GetConversionFactor(toUnit);

    private static decimal GetConversionFactor(LengthUnit unit) => unit switch
    {
        LengthUnit.Millimeter => 0.1M,
        LengthUnit.Centimeter => 1.0M,
        LengthUnit.Inch       => 2.54M,
        LengthUnit.Foot       => 30.48M,
        _ => throw new ArgumentException("Invalid length unit")
    };
}
