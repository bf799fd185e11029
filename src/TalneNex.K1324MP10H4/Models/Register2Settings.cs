/*
 * Holds the two phase values for device register 2 as observable properties and converts them to
 * and from a Register2, so a UI can bind to the fields while the device layer works with register
 * objects.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register2Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _phase_iValue = 0;

        [ObservableProperty]
        private uint _phase_qValue = 0;
        public Register2Settings Clone() => new()
        {
            Phase_iValue = Phase_iValue,
            Phase_qValue = Phase_qValue
        };
        public IRegister ToRegister() => new Register2()
        {
            PHASE_I = Phase_iValue,
            PHASE_Q = Phase_qValue
        };

        /// <summary>
        /// Returns a new settings object and leaves this instance unchanged.
        /// </summary>
        public Register2Settings FromRegister(Register2 register) => new()
        {
            Phase_iValue = register.PHASE_I,
            Phase_qValue = register.PHASE_Q
        };

        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register2)register);
    }
}
