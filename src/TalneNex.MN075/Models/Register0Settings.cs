/*
 * Keeps observable, bindable values for register 0 and converts them in both directions.
 * ToRegister copies each property into a new Register0, FromRegister builds fresh settings from a
 * register, and Clone gives DeviceState a copy it can change on its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.MN075.Device;

namespace TalneNex.MN075.Models
{
    public partial class Register0Settings : ObservableObject, IRegisterSettings
    {
        /// <summary>
        /// These field initializers are the starting values when DeviceState is built without data.
        /// </summary>
        [ObservableProperty]
        private uint _intValue = 160;

        [ObservableProperty]
        private PR _prMode = PR.pr45;

        [ObservableProperty]
        private bool _spEnable = false;

        [ObservableProperty]
        private DT _dtMode = DT.Off;

        [ObservableProperty]
        private ST _stMode = ST.Off;

        [ObservableProperty]
        private bool _eno1Enable = false;

        public Register0Settings Clone() => new()
        {
            IntValue = IntValue,
            PrMode = PrMode,
            SpEnable = SpEnable,
            DtMode = DtMode,
            StMode = StMode,
            Eno1Enable = Eno1Enable
        };

        public IRegister ToRegister() => new Register0()
        {
            INT = IntValue,
            PR = PrMode,
            SP = SpEnable,
            DT = DtMode,
            ST = StMode,
            ENO1 = Eno1Enable
        };

        /// <summary>
        /// Reads nothing from this instance and always returns a new object.
        /// </summary>
        public Register0Settings FromRegister(Register0 register) => new()
        {
            IntValue = register.INT,
            PrMode = register.PR,
            SpEnable = register.SP,
            DtMode = register.DT,
            StMode = register.ST,
            Eno1Enable = register.ENO1
        };

        /// <summary>
        /// Lets callers that only know IRegisterSettings convert a register back. A register that
        /// is not a Register0 makes the cast throw InvalidCastException.
        /// </summary>
        IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
        {
            return FromRegister((Register0)register);
        }
    }
}
