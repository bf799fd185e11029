/*
 * Maps the single LIN_RSEL value between a bindable settings object and a Register4, copying it on
 * Clone and in both conversion directions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register4Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _linrselValue = 0x60; // Default value is 0x60 for LIN_RSEL

        public Register4Settings Clone() => new()
        {
            LinrselValue = LinrselValue,
        };

        public IRegister ToRegister() => new Register4()
        {
            LIN_RSEL = LinrselValue,
        };

        /// <summary>
        /// The 0x60 default only holds for objects built without a register, because this path
        /// overwrites it with the register's value.
        /// </summary>
        public Register4Settings FromRegister(Register4 register) => new()
        {
            LinrselValue = register.LIN_RSEL,
        };

        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register4)register);
    }
}
