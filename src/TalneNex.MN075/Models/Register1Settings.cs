/*
 * Keeps observable values for register 1 and maps them to and from a Register1, using the same
 * Clone, ToRegister and FromRegister pattern as the other register settings. Here FromRegister is
 * static, so no existing instance is needed to read a register.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.MN075.Device;

namespace TalneNex.MN075.Models
{
    public partial class Register1Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private uint _fracValue = 0;

        [ObservableProperty]
        private CUR _curMode = CUR.Off;

        [ObservableProperty]
        private bool _eno0Enable = false;

        /// <summary>
        /// Unlike the other flags in this class, this one starts enabled.
        /// </summary>
        [ObservableProperty]
        private bool _eno2Enable = true;

        [ObservableProperty]
        private bool _eno3Enable = false;

        public Register1Settings Clone() => new()
        {
            FracValue = FracValue,
            CurMode = CurMode,
            Eno0Enable = Eno0Enable,
            Eno2Enable = Eno2Enable,
            Eno3Enable = Eno3Enable,
        };

        public IRegister ToRegister() => new Register1()
        {
            ENO3 = Eno3Enable,
            ENO2 = Eno2Enable,
            ENO0 = Eno0Enable,
            CUR = CurMode,
            FRAC = FracValue
        };

        public static Register1Settings FromRegister(Register1 register) => new()
        {
            FracValue = register.FRAC,
            CurMode = register.CUR,
            Eno0Enable = register.ENO0,
            Eno2Enable = register.ENO2,
            Eno3Enable = register.ENO3
        };

        /// <summary>
        /// Sends callers that use IRegisterSettings to the static overload. An argument that is not
        /// a Register1 throws InvalidCastException at the cast.
        /// </summary>
        IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
        {
            return FromRegister((Register1)register);
        }
    }
}
