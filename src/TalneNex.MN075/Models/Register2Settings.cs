/*
 * Holds three observable unsigned values for register 2. Each one is copied as is into a
 * Register2, out of one, or into a fresh clone.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.MN075.Device;

namespace TalneNex.MN075.Models
{
    public partial class Register2Settings : ObservableObject, IRegisterSettings
    {
        /// <summary>
        /// These are the defaults used when DeviceState is created without module data.
        /// </summary>
        [ObservableProperty]
        private uint _arValue = 25;

        [ObservableProperty]
        private uint _brValue = 1;

        [ObservableProperty]
        private uint _modValue = 0;

        public Register2Settings Clone() => new()
        {
            ArValue = ArValue,
            BrValue = BrValue,
            ModValue = ModValue,
        };

        public IRegister ToRegister() => new Register2()
        {
            AR = ArValue,
            BR = BrValue,
            MOD = ModValue
        };

        public static Register2Settings FromRegister(Register2 register) => new()
        {
            ArValue = register.AR,
            BrValue = register.BR,
            ModValue = register.MOD
        };

        /// <summary>
        /// The cast comes first, so passing any other register type throws InvalidCastException
        /// before any value is read.
        /// </summary>
        IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
        {
            return FromRegister((Register2)register);
        }
    }
}
