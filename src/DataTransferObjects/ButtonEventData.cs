/*
 * One button press: which button, the measurement and its unit.
 */
using CalleZo.Enums;

namespace CalleZo.DataTransferObjects;

public class ButtonEventData
{
    public DeviceButton Button { get; set; }

    public decimal Measurement { get; set; }

    public LengthUnit LengthUnit { get; set; }
}
