using System.ComponentModel.DataAnnotations;

namespace CalleZo.Enums;

/// <summary>
/// Each language is listed under its own name.
/// </summary>
public enum Language
{
    [Display(Name = "English")]
    English,
    [Display(Name = "Deutsch")]
    German,
}
