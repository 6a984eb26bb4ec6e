/*
 * Length units a user can pick, each shown under a localized menu name.
 */
using System.ComponentModel.DataAnnotations;
using CalleZo.Resources;

namespace CalleZo.Enums;

public enum LengthUnit
{
    /// <summary>
    /// None is the zero value, so an AppConfiguration whose unit was never set has None.
    /// </summary>
    [Display(Name = nameof(Localization.LengthUnitDoNotConvertMenuItem), ResourceType = typeof(Localization))]
    None,
    [Display(Name = nameof(Localization.LengthUnitMmMenuItem), ResourceType = typeof(Localization))]
    Millimeter,
    [Display(Name = nameof(Localization.LengthUnitCmMenuItem), ResourceType = typeof(Localization))]
    Centimeter,
    [Display(Name = nameof(Localization.LengthUnitInchMenuItem), ResourceType = typeof(Localization))]
    Inch,
    [Display(Name = nameof(Localization.LengthUnitFootMenuItem), ResourceType = typeof(Localization))]
    Foot,
}
