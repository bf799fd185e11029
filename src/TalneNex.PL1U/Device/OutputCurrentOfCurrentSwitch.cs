/*
 * Byte enum of current-switch output settings whose values are six-bit patterns, with each
 * Description naming the resulting multiple of Io.
 */
using System.ComponentModel;

namespace TalneNex.PL1U.Device
{
    public enum OutputCurrentOfCurrentSwitch : byte
    {

        /// <summary>
        /// In every member, the multiple in the Description equals the count of set bits; for
        /// example, Io3 = 0b000111 has three ones and reads 3 * Io.
        /// </summary>
        [Description("0 * Io")]
        Io0 = 0b000000,
        [Description("Io")]
        Io = 0b000001,
        [Description("2 * Io")]
        Io2 = 0b000011,
        [Description("3 * Io")]
        Io3 = 0b000111,
        [Description("4 * Io")]
        Io4 = 0b001111,
        [Description("5 * Io")]
        Io5 = 0b011111,
        [Description("6 * Io")]
        Io6 = 0b111111,
        /// <summary>
        /// The V-suffixed members reach the same multiples with other bit combinations, so their
        /// descriptions repeat earlier ones; for example, Io2V2 = 0b001001 sets bits 0 and 3.
        /// </summary>
        [Description("2 * Io")]
        Io2V2 = 0b001001,
        [Description("3 * Io")]
        Io3V2 = 0b001011,
        [Description("4 * Io")]
        Io4V2 = 0b011011,
        [Description("Io")]
        IoV2 = 0b000010,
        [Description("2 * Io")]
        Io2V3 = 0b000110,
        [Description("3 * Io")]
        Io3V3 = 0b010110,
        [Description("4 * Io")]
        Io4V3 = 0b110110,
        [Description("2 * Io")]
        Io2V4 = 0b010010,
        [Description("Io")]
        IoV3 = 0b000100,
        [Description("2 * Io")]
        Io2V5 = 0b100100,

    }
}
