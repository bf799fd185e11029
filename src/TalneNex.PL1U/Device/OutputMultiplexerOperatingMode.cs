/*
 * Byte enum of output multiplexer sources, using three-bit codes: reference, divided reference,
 * divided feedback, and the analog or digital lock detector.
 */
using System.ComponentModel;

namespace TalneNex.PL1U.Device
{
    public enum OutputMultiplexerOperatingMode : byte
    {

        /// <summary>
        /// The codes are not contiguous: only 0b000, 0b010, 0b100, 0b110 and 0b111 are defined.
        /// </summary>
        [Description("REF - Опорный сигнал")]
        Ref = 0b000,
        [Description("REF_DIV - Поделённый опорный сигнал")]
        RefDiv = 0b010,
        [Description("FB_DIV - Поделённый сигнал программируемого делителя входного сигнала")]
        FbDiv = 0b100,
        [Description("ALD - Аналоговый детектор захвата")]
        Ald = 0b110,
        [Description("DLD - Цифровой детектор захвата")]
        Dld = 0b111,

    }
}
