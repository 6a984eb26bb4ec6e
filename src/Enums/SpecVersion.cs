namespace CalleZo.Enums;

/// <summary>
/// The device's protocol: version 4 and later, or an older one.
/// </summary>
public enum SpecVersion
{
    PreV4,
    V4,
}
