/*
 * Mirrors the LIN_CSEL value of register 5 in an observable property and converts it to and from a
 * Register5.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register5Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _lincselValue = 0;

        /// <summary>
        /// Clone yields a separate object, so setting a property on the copy raises change
        /// notifications only on the copy.
        /// </summary>
        public Register5Settings Clone() => new()
        {
            LincselValue = LincselValue,
        };

        public IRegister ToRegister() => new Register5()
        {
            LIN_CSEL = LincselValue,
        };

        public Register5Settings FromRegister(Register5 register) => new()
        {
            LincselValue = register.LIN_CSEL,
        };

        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register5)register);
    }
}
