namespace CalleZo.Enums;

/// <summary>
/// The units that the device can be switched to.
/// </summary>
public enum DeviceLengthUnit
{
    Millimeter,
    Centimeter,
}
