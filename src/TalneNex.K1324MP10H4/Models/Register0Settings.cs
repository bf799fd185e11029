/*
 * Observable settings for register 0, holding its DCOFF_I value, with a copy for editing and
 * conversion to and from Register0. FromRegister returns a new object instead of filling this one.
 * The interface version casts its argument, so passing any other register type throws
 * InvalidCastException.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register0Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _dcoffiValue = 0;

        public Register0Settings Clone() => new()
        {
            DcoffiValue = DcoffiValue,
        };

        public IRegister ToRegister() => new Register0()
        {
            DCOFF_I = DcoffiValue,
        };

        public Register0Settings FromRegister(Register0 register) => new()
        {
            DcoffiValue = register.DCOFF_I,
        };

        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register0)register);
    }
}
