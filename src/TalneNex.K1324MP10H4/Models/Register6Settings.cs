/*
 * Represents the eight single-bit flags of register 6 as observable booleans and moves them
 * between this settings object and a Register6. Clone, ToRegister and FromRegister each copy all
 * eight flags one to one, so adding a flag means adding a field and updating all three methods.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.K1324MP10H4.Device;

namespace TalneNex.K1324MP10H4.Models
{
    public partial class Register6Settings : ObservableObject, IRegisterSettings
    {
        [ObservableProperty]
        private bool _biassdEnable = false; // BIAS_SD

        [ObservableProperty]
        private bool _vdetsdEnable = false; // VDET_SD

        [ObservableProperty]
        private bool _clkenEnable = false; // CLK_EN

        [ObservableProperty]
        private bool _ifmodeenEnable = false; // IF_MODE_EN

        /// <summary>
        /// IQ_MODE_EN and LO_X1_EN are the only flags that start as true in a new settings object.
        /// </summary>
        [ObservableProperty]
        private bool _iqmodeenEnable = true; // IQ_MODE_EN

        [ObservableProperty]
        private bool _lox2enEnable = false; // LO_X2_EN

        [ObservableProperty]
        private bool _lox1enEnable = true; // LO_X1_EN

        [ObservableProperty]
        private bool _phaseextEnable = false; // PHASE_EXT

        public Register6Settings Clone() => new()
        {
            BiassdEnable = BiassdEnable,
            VdetsdEnable = VdetsdEnable,
            ClkenEnable = ClkenEnable,
            IfmodeenEnable = IfmodeenEnable,
            IqmodeenEnable = IqmodeenEnable,
            Lox2enEnable = Lox2enEnable,
            Lox1enEnable = Lox1enEnable,
            PhaseextEnable = PhaseextEnable,
        };

        public IRegister ToRegister() => new Register6()
        {
            BIAS_SD = BiassdEnable,
            VDET_SD = VdetsdEnable,
            CLK_EN = ClkenEnable,
            IF_MODE_EN = IfmodeenEnable,
            IQ_MODE_EN = IqmodeenEnable,
            LO_X2_EN = Lox2enEnable,
            LO_X1_EN = Lox1enEnable,
            PHASE_EXT = PhaseextEnable,
        };

        /// <summary>
        /// Builds a fresh instance, so the field defaults are replaced by the register's values and
        /// this instance is not modified.
        /// </summary>
        public Register6Settings FromRegister(Register6 register) => new()
        {
            BiassdEnable = register.BIAS_SD,
            VdetsdEnable = register.VDET_SD,
            ClkenEnable = register.CLK_EN,
            IfmodeenEnable = register.IF_MODE_EN,
            IqmodeenEnable = register.IQ_MODE_EN,
            Lox2enEnable = register.LO_X2_EN,
            Lox1enEnable = register.LO_X1_EN,
            PhaseextEnable = register.PHASE_EXT,
        };

        /// <summary>
        /// The explicit interface version lets callers that hold only an IRegister use this
        /// mapping, and any argument that is not a Register6 makes the cast throw.
        /// </summary>
        IRegisterSettings IRegisterSettings.FromRegister(IRegister register) => FromRegister((Register6)register);
    }

}
