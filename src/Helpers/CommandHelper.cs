/*
 * Builds the CRLF-terminated text command that switches a device's length unit, with the wording
 * chosen by spec version.
 */
using CalleZo.Enums;
using System;

namespace CalleZo.Helpers;

public class CommandHelper
{
    public static string GetChangeUnitCommand(SpecVersion specVersion, DeviceLengthUnit unit)
    {
        // Any pair outside these four throws. For example, (V4, Millimeter) gives "CHANGE unit mm
        // F" followed by CRLF.
        return (specVersion, unit) switch
        {
            (SpecVersion.V4, DeviceLengthUnit.Centimeter) => "CHANGE unit cm F\r\n",
            (SpecVersion.V4, DeviceLengthUnit.Millimeter) => "CHANGE unit mm F\r\n",
            (SpecVersion.PreV4, DeviceLengthUnit.Centimeter) => "SET cm F\r\n",
            (SpecVersion.PreV4, DeviceLengthUnit.Millimeter) => "SET mm F\r\n",
            _ => throw new NotImplementedException(),
        };
    }
}
