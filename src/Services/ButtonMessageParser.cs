/*
 * Builds a ButtonEventData from a packet already split on spaces: the button comes from element 1,
 * the decimal measurement from element 2 and the unit symbol from element 3.
 */
using CalleZo.DataTransferObjects;
using CalleZo.Enums;
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CalleZo.Services
{
    public static partial class ButtonMessageParser
    {
        public static bool TryParseMessage(string[] data, out ButtonEventData buttonEventData)
        {
            var button = data[1];
            var measurement = data[2];
            var unit = data[3];

            // A button field of exactly two digits from 1 to 3, such as "12" or "33", is rejected.
            // A single "1" passes, and Enum.Parse maps it to the DeviceButton member numbered 1.
            if (ConsistsOfTwoIntergersBetween1And3().IsMatch(button))
            {
                buttonEventData = null;
                return false;
            }

            // Only the first character of the button field goes to Enum.Parse. The measurement is
            // read with the invariant culture, so "12.5" means twelve and a half under any system
            // locale. Bad digits or an unknown unit throw instead of returning false.
            buttonEventData = new ButtonEventData()
            {
                Button = (DeviceButton)Enum.Parse(typeof(DeviceButton), button[0].ToString()),
                Measurement = decimal.Parse(measurement, CultureInfo.InvariantCulture),
                LengthUnit = GetLengthUnitFromSymbol(unit)
            };

            return true;
        }

        [GeneratedRegex("^[1-3]{2}$")]
        private static partial Regex ConsistsOfTwoIntergersBetween1And3();

        private static LengthUnit GetLengthUnitFromSymbol(string unitSymbol)
        {
            return unitSymbol switch
            {
                "cm" => LengthUnit.Centimeter,
                "mm" => LengthUnit.Millimeter,
                "in" => LengthUnit.Inch,
                "ft" => LengthUnit.Foot,
                _ => throw new ArgumentException("Invalid unit symbol", nameof(unitSymbol))
            };
        }
    }
}
