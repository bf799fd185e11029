using System.ComponentModel;

namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Конфигурация выходного каскада импульсного детектора фаз/частот
    /// </summary>
    public enum PFD : byte
    {
        /// <summary>
        /// Ток выключен, ICP = 0
        /// </summary>
        [Description("Ток выключен, ICP = 0")]
        Off = 0,

        /// <summary>
        /// Втекающий ток
        /// </summary>
        [Description("Втекающий ток")]
        Out,

        /// <summary>
        /// Вытекающий ток
        /// </summary>
        [Description("Вытекающий ток")]
        In,

        /// <summary>
        /// Рабочий режим
        /// </summary>
        [Description("Рабочий режим")]
        On,
    }
}
