/*
 * Decides the device spec version from a split message by checking its third field against a
 * version pattern.
 */
using CalleZo.Enums;
using System.Text.RegularExpressions;

namespace CalleZo.Services
{
    public static partial class SpecMessageParser
    {
        /// <summary>
        /// Matches versions whose major part is 4 or higher, such as "4.0.1" or "12.3.0", but not
        /// "3.9.9".
        /// </summary>
        [GeneratedRegex("^(?:[4-9]|\\d{2,})\\.\\d+\\.\\d+$")]
        private static partial Regex Pattern();

        public static SpecVersion GetSpecVersion(string[] data)
        {
            if (data.Length <= 2)
            {
                return SpecVersion.PreV4;
            }

            return Pattern().IsMatch(data[2]) ? SpecVersion.V4 : SpecVersion.PreV4;
        }
    }

}
