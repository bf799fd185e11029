/*
 * Defines a byte-backed enum whose members each carry a numeric text label in a Description
 * attribute from System.ComponentModel.
 */
using System.ComponentModel;

namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Members without explicit values continue counting from On, so OnAndLPF1 is 2 and OnAndLPF2
    /// is 3.
    /// </summary>
    public enum CUR : byte
    {
        /// <summary>
        /// 250
        /// </summary>
        [Description("250")]
        Off = 0,

        /// <summary>
        /// 300
        /// </summary>
        [Description("300")]
        On = 1,

        /// <summary>
        /// 350
        /// </summary>
        [Description("350")]
        OnAndLPF1,

        /// <summary>
        /// 400
        /// </summary>
        [Description("400")]
        OnAndLPF2,
    }
}
