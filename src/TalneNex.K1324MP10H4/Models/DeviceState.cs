/*
 * Holds the settings of the ten K1324MP10H4 registers, one object per register, as a module's
 * editing state. It is built either empty, with every register at its defaults, or from saved
 * module data. In the second case each register is cloned, so edits here leave the data's own
 * objects untouched. The properties are get-only: the register objects stay the same for the
 * state's lifetime and are edited in place.
 */
using Microsoft.Extensions.DependencyInjection;

namespace TalneNex.K1324MP10H4.Models
{
    public class DeviceState
    {
        public DeviceState() : this(null)
        { }

        /// <summary>
        /// Marks this as the constructor ActivatorUtilities chooses, so creating the state through
        /// the container passes the module data instead of using the parameterless constructor.
        /// </summary>
        [ActivatorUtilitiesConstructor]
        public DeviceState(K1324MP10H4ModuleData? data)
        {
            if (data == null)
            {
                Register0Settings = new Register0Settings();
                Register1Settings = new Register1Settings();
                Register2Settings = new Register2Settings();
                Register3Settings = new Register3Settings();
                Register4Settings = new Register4Settings();
                Register5Settings = new Register5Settings();
                Register6Settings = new Register6Settings();
                Register7Settings = new Register7Settings();
                Register8Settings = new Register8Settings();
                Register9Settings = new Register9Settings();
            }
            else
            {
                // Every register in the data must be non-null, since each one is cloned without a
                // check.
                Register0Settings = data.Register0Settings.Clone();
                Register1Settings = data.Register1Settings.Clone();
                Register2Settings = data.Register2Settings.Clone();
                Register3Settings = data.Register3Settings.Clone();
                Register4Settings = data.Register4Settings.Clone();
                Register5Settings = data.Register5Settings.Clone();
                Register6Settings = data.Register6Settings.Clone();
                Register7Settings = data.Register7Settings.Clone();
                Register8Settings = data.Register8Settings.Clone();
                Register9Settings = data.Register9Settings.Clone();
            }
        }

        public Register0Settings Register0Settings
        { get; }

        public Register1Settings Register1Settings
        { get; }

        public Register2Settings Register2Settings
        { get; }

        public Register3Settings Register3Settings
        { get; }

        public Register4Settings Register4Settings
        { get; }

        public Register5Settings Register5Settings
        { get; }

        public Register6Settings Register6Settings
        { get; }

        public Register7Settings Register7Settings
        { get; }

        public Register8Settings Register8Settings
        { get; }

        public Register9Settings Register9Settings
        { get; }
    }
}
