/*
 * Keeps the AM_Q and AM_I values for register 3 as bindable properties: Clone copies them,
 * ToRegister writes them into a new Register3, and FromRegister reads them back into a fresh
 * settings object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register3Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _amqValue = 0;

        [ObservableProperty]
        private uint _amiValue = 0;

        public Register3Settings Clone() => new()
        {
            AmqValue = AmqValue,
            AmiValue = AmiValue,
        };

        public IRegister ToRegister() => new Register3()
        {
            AM_Q = AmqValue,
            AM_I = AmiValue,
        };

        public Register3Settings FromRegister(Register3 register) => new()
        {
            AmqValue = register.AM_Q,
            AmiValue = register.AM_I,
        };

        /// <summary>
        /// Passing any register other than a Register3 makes the cast throw InvalidCastException.
        /// </summary>
        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register3)register);
    }
}
