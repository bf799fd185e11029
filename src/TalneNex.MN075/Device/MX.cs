using System.ComponentModel;

namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Конфигурация выходного вывода MUXOUT. Позволяет выбирать между несколькими внутренними сигналами для выдачи на внешний контакт.
    /// </summary>
    public enum MX : byte
    {
        /// <summary>
        /// Опорный сигнал (REF)
        /// </summary>
        [Description("Опорный сигнал (REF)")]
        Ref = 0,

        /// <summary>
        /// Поделенный опорный сигнал (REF_DIV)
        /// </summary>
        [Description("Поделенный опорный сигнал (REF_DIV)")]
        RefDiv = 1,

        /// <summary>
        /// Поделенный сигнал ГУН (FB_DIV)
        /// </summary>
        [Description("Поделенный сигнал ГУН (FB_DIV)")]
        FbDiv = 2,

        /// <summary>
        /// Сигнал аналогового детектора захвата (ALD)
        /// </summary>
        [Description("Сигнал аналогового детектора захвата (ALD)")]
        ALD = 3,

        /// <summary>
        /// Сигнал цифрового детектора захвата (DLD)
        /// </summary>
        [Description("Сигнал цифрового детектора захвата (DLD)")]
        DLD = 4,

        /// <summary>
        /// Логический “0”
        /// </summary>
        [Description("Логический “0”")]
        Zero0 = 5,

        /// <summary>
        /// Тактовый сигнал системы автоматической настройки амплитуды ГУН
        /// </summary>
        [Description("Тактовый сигнал системы автоматической настройки амплитуды ГУН")]
        CLK = 6,

        /// <summary>
        /// Выход “UP” системы автоматической настройки амплитуды ГУН
        /// </summary>
        [Description("Выход “UP” системы автоматической настройки амплитуды ГУН")]
        UP = 7,

        /// <summary>
        /// Выход “DOWN” системы автоматической настройки амплитуды ГУН
        /// </summary>
        [Description("Выход “DOWN” системы автоматической настройки амплитуды ГУН")]
        DOwn  = 8,

        /// <summary>
        /// Сигнал ошибки автоматической настройки диапазона ГУН
        /// </summary>
        [Description("Сигнал ошибки автоматической настройки диапазона ГУН")]
        ERR = 9,

        /// <summary>
        /// Сигнал захвата диапазона ГУН
        /// </summary>
        [Description("Сигнал захвата диапазона ГУН")]
        Lock = 10,

        /// <summary>
        /// Логическая “1”
        /// </summary>
        [Description("Логическая “1”")]
        Zero1 = 11,

        /// <summary>
        /// Логическая “1”
        /// </summary>
        [Description("Логическая “1”")]
        Zero2 = 12,

        /// <summary>
        /// Логическая “1”
        /// </summary>
        [Description("Логическая “1”")]
        Zero3 = 13,

        /// <summary>
        /// Логический “0”
        /// </summary>
        [Description("Логический “0”")]
        One0 = 14,

        /// <summary>
        /// Логический “0”
        /// </summary>
        [Description("Логический “0”")]
        One1 = 15,
    }
}
