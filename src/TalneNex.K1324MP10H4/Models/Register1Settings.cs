/*
 * Observable settings for register 1, holding its DCOFF_Q value, with a copy for editing and
 * conversion to and from Register1. FromRegister returns a new object. The interface version casts
 * its argument, so any other register type throws InvalidCastException.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register1Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _dcoffqValue = 0;

        public Register1Settings Clone() => new()
        {
            DcoffqValue = DcoffqValue,
        };

        public IRegister ToRegister() => new Register1()
        {
            DCOFF_Q = DcoffqValue,
        };

        public Register1Settings FromRegister(Register1 register) => new()
        {
            DcoffqValue = register.DCOFF_Q,
        };

        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register1)register);
    }
}
