using System.ComponentModel.DataAnnotations;
using CalleZo.Resources;

namespace CalleZo.Enums;

/// <summary>
/// What the two arrow buttons do.
/// </summary>
public enum ButtonMode
{
    [Display(Name = nameof(Localization.ButtonModeUnitChange), ResourceType = typeof(Localization))]
    UnitChange,
    [Display(Name = nameof(Localization.ButtonModeKeyCombination), ResourceType = typeof(Localization))]
    KeyCombination,
}
