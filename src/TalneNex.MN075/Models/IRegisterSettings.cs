using TalneNex.MN075.Device;

namespace TalneNex.MN075.Models
{
    /// <summary>
    /// Converts between a settings object and its four-byte register form; FromRegister returns a
    /// settings object filled from the register.
    /// </summary>
    internal interface IRegisterSettings
    {
        /// <summary>
        /// Метод генерирует регистр на основе данных из объекта
        /// </summary>
        IRegister ToRegister();

        /// <summary>
        /// Метод конвертирует данные из регистра в объект
        /// </summary>
        IRegisterSettings FromRegister(IRegister register);
    }
}
