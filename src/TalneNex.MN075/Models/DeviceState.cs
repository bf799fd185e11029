/*
 * Holds one settings object for each of registers 0 to 4. With no data, every register starts from
 * its field defaults. With an MN075ModuleData, each register gets its own copy of that data's
 * settings, so edits made through this object never reach the data.
 */
using Microsoft.Extensions.DependencyInjection;

namespace TalneNex.MN075.Models
{
    public class DeviceState
    {
        public DeviceState() : this(null)
        { }

        /// <summary>
        /// ActivatorUtilities uses this constructor when it creates the type from a service
        /// provider.
        /// </summary>
        [ActivatorUtilitiesConstructor]
        public DeviceState(MN075ModuleData? data)
        {
            // With no data, the values come from each class's field initializers:
            // Register0Settings.IntValue is 160 and Register2Settings.ArValue is 25.
            if (data == null)
            {
                Register0Settings = new Register0Settings();
                Register1Settings = new Register1Settings();
                Register2Settings = new Register2Settings();
                Register3Settings = new Register3Settings();
                Register4Settings = new Register4Settings();
            }
            else
            {
                Register0Settings = data.Register0Settings.Clone();
                Register1Settings = data.Register1Settings.Clone();
                Register2Settings = data.Register2Settings.Clone();
                Register3Settings = data.Register3Settings.Clone();
                Register4Settings = data.Register4Settings.Clone();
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
    }
}
