using System.ComponentModel;

namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Управление дизрингом.
    /// </summary>
    public enum DT : byte
    {
        /// <summary>
        /// Дизринг отключён
        /// </summary>
        [Description("Дизринг отключён")]
        Off = 0,

        /// <summary>
        /// Дизринг включён
        /// </summary>
        [Description("Дизринг включён")]
        On = 1,

        /// <summary>
        /// Дизринг + ФВЧ 1 порядка
        /// </summary>
        [Description("Дизринг + ФВЧ 1 порядка")]
        OnAndLPF1 = 2,

        /// <summary>
        /// Дизринг + ФВЧ 2 порядка
        /// </summary>
        [Description("Дизринг + ФВЧ 2 порядка")]
        OnAndLPF2  = 3,
    }
}
