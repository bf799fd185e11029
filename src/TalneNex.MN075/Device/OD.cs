using System.ComponentModel;

namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Выбор значения выходного делителя для выбранного сигнала MUX_OUT
    /// </summary>
    public enum OD : byte
    {
        /// <summary>
        /// 1
        /// </summary>
        [Description("1")]
        Ref = 0,

        /// <summary>
        /// 1
        /// </summary>
        [Description("1")]
        RefDiv = 1,

        /// <summary>
        /// 2
        /// </summary>
        [Description("2")]
        FbDiv = 2,

        /// <summary>
        /// 4
        /// </summary>
        [Description("4")]
        ALD = 3,

        /// <summary>
        /// 8
        /// </summary>
        [Description("8")]
        DLD = 4,

        /// <summary>
        /// 16
        /// </summary>
        [Description("16")]
        Zero0 = 5,

        /// <summary>
        /// 32
        /// </summary>
        [Description("32")]
        CLK = 6,

        /// <summary>
        /// 64
        /// </summary>
        [Description("64")]
        UP = 7,
    }
}
