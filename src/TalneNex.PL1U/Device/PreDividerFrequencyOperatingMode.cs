/*
 * Byte enum of prescaler modes with two-bit codes, each giving the 8/9, 16/17 or 32/33 ratio and
 * its frequency range.
 */
using System.ComponentModel;

namespace TalneNex.PL1U.Device
{
    public enum PreDividerFrequencyOperatingMode : byte
    {

        [Description("8/9 (<1000 МГц)")]
        Under1000MHz = 0b00,
        [Description("16/17 (<2000 МГц)")]
        Under2000MHz = 0b01,
        /// <summary>
        /// Code 0b10 has no member.
        /// </summary>
        [Description("32/33 (>2000 МГц)")]
        Above2000MHz = 0b11,

    }
}
