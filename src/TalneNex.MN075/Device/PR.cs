using System.ComponentModel;

namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Выбор модуля предделителя
    /// </summary>
    public enum PR : byte
    {
        /// <summary>
        /// 4/5
        /// </summary>
        [Description("4/5")]
        pr45 = 0,

        /// <summary>
        /// 8/9
        /// </summary>
        [Description("8/9")]
        pr89 = 1,
    }
}
