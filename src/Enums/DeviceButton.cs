namespace CalleZo.Enums;

/// <summary>
/// The digit that a button packet carries.
/// </summary>
public enum DeviceButton
{
    SendButton = 1,
    LeftArrowButton = 2,
    RightArrowButton = 3,
}
