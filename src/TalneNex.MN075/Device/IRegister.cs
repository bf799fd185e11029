namespace TalneNex.MN075.Device
{
    /// <summary>
    /// Базовый интерфейс для управления регистрами
    /// </summary>
    public interface IRegister
    {
        /// <summary>
        /// Метод возвращает регистр в виде 4 байтового массива
        /// </summary>
        byte[] GetBytes();
    }
}
