/*
 * Holds eleven observable values for register 3, a mix of flags, modes and unsigned numbers, and
 * converts them field by field to and from a Register3. Clone, ToRegister and FromRegister each
 * set all eleven values. A field added to the register must go into all three initializers, or it
 * will be lost in that conversion or left at its default.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.MN075.Device;

namespace TalneNex.MN075.Models
{
    public partial class Register3Settings : ObservableObject, IRegisterSettings
    {
        /// <summary>
        /// Every flag in this class defaults to true, while most flags in the other register
        /// classes start off.
        /// </summary>
        [ObservableProperty]
        private bool _mxeEnable = true;

        [ObservableProperty]
        private MX _mxMode = MX.DOwn;

        [ObservableProperty]
        private bool _abeEnable = true;

        [ObservableProperty]
        private bool _abmEnable = true;

        [ObservableProperty]
        private uint _bdValue = 21;

        [ObservableProperty]
        private bool _odmEnable = true;

        [ObservableProperty]
        private OD _odMode = OD.Ref;

        [ObservableProperty]
        private bool _agcaEnable = true;

        [ObservableProperty]
        private bool _agcdEnable = true;

        [ObservableProperty]
        private uint _agcValue = 3;

        [ObservableProperty]
        private uint _icValue = 32;

        /// <summary>
        /// Returns a separate object, so a DeviceState built from module data can change these
        /// values without altering that data's Register3Settings.
        /// </summary>
        public Register3Settings Clone() => new()
        {
            MxeEnable = MxeEnable,
            MxMode = MxMode,
            AbeEnable = AbeEnable,
            AbmEnable = AbmEnable,
            BdValue = BdValue,
            OdmEnable = OdmEnable,
            OdMode = OdMode,
            AgcaEnable = AgcaEnable,
            AgcdEnable = AgcdEnable,
            AgcValue = AgcValue,
            IcValue = IcValue
        };

        public IRegister ToRegister() => new Register3()
        {
            MXE = MxeEnable,
            MX = MxMode,
            ABE = AbeEnable,
            ABM = AbmEnable,
            BD = BdValue,
            ODM = OdmEnable,
            OD = OdMode,
            AGCA = AgcaEnable,
            AGCD = AgcdEnable,
            AGC = AgcValue,
            IC = IcValue
        };

        public static Register3Settings FromRegister(Register3 register) => new()
        {
            MxeEnable = register.MXE,
            MxMode = register.MX,
            AbeEnable = register.ABE,
            AbmEnable = register.ABM,
            BdValue = register.BD,
            OdmEnable = register.ODM,
            OdMode = register.OD,
            AgcaEnable = register.AGCA,
            AgcdEnable = register.AGCD,
            AgcValue = register.AGC,
            IcValue = register.IC
        };      

        /// <summary>
        /// A register of any other type fails the cast with InvalidCastException.
        /// </summary>
        IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
        {
            return FromRegister((Register3)register);
        }
    }
}
