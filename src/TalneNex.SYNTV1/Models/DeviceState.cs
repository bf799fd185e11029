/*
 * Holds the four register settings objects that describe the device configuration. A fresh
 * instance builds every register from named fields, all 0 or false except ADDR. An instance made
 * from saved module data instead takes a Clone of each of its four settings.
 * GetRegisterSettingsById lets other code in the assembly reach a register by its number.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using RegisterFactoryLibrary.DataSegments;
using RegisterFactoryLibrary.RegisterSettings;

namespace TalneNex.SYNTV1.Models;

public class DeviceState : ObservableObject
{
    /// <summary>
    /// Forwarding null means a parameterless construction always yields the default field layout.
    /// </summary>
    public DeviceState() : this(null) { }

    /// <summary>
    /// ActivatorUtilities prefers this overload over the parameterless one when the state is built
    /// through dependency injection.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public DeviceState(SYNTV1ModuleData? data)
    {
        if (data == null)
        {
            // FirstLoad. Creating From zero.
            Register0Settings = new RegisterSettings(0);
            // ADDR holds the register's own number, 0 here and 1 to 3 below. Adding each
            // UIntDataSegment's second argument and one per BoolDataSegment gives 32 for every
            // register, e.g. here 2+12+1+1+1+1+9+4+1 = 32.
            Register0Settings._segments.Add("ADDR", new UIntDataSegment(0, 2));
            Register0Settings._segments.Add("FRAC", new UIntDataSegment(0, 12));
            Register0Settings._segments.Add("PLLDIV_EN", new BoolDataSegment(false));
            Register0Settings._segments.Add("PFDCP_EN", new BoolDataSegment(false));
            Register0Settings._segments.Add("INPATH_EN", new BoolDataSegment(false));
            Register0Settings._segments.Add("DITH", new BoolDataSegment(false));
            Register0Settings._segments.Add("INT", new UIntDataSegment(0, 9));
            Register0Settings._segments.Add("MUX", new UIntDataSegment(0, 4));
            Register0Settings._segments.Add("PRSC", new BoolDataSegment(false));

            // The same count for register 1 is 2+12+2+1+1+6+4+2+1+1 = 32.
            Register1Settings = new RegisterSettings(1);
            Register1Settings._segments.Add("ADDR", new UIntDataSegment(1, 2));
            Register1Settings._segments.Add("MOD", new UIntDataSegment(0, 12));
            Register1Settings._segments.Add("LDP", new UIntDataSegment(0, 2));
            Register1Settings._segments.Add("PFDPOL", new BoolDataSegment(false));
            Register1Settings._segments.Add("DBL", new BoolDataSegment(false));
            Register1Settings._segments.Add("REFDIVIDER", new UIntDataSegment(0, 6));
            Register1Settings._segments.Add("ICP", new UIntDataSegment(0, 4));
            Register1Settings._segments.Add("PFD", new UIntDataSegment(0, 2));
            Register1Settings._segments.Add("SDEN", new BoolDataSegment(false));
            Register1Settings._segments.Add("PowDown", new BoolDataSegment(false));

            // Register 2 has sixteen fields; its count is 2+2+8+1+3+1+1+2+1+1+3+1+1+3+1+1 = 32.
            Register2Settings = new RegisterSettings(2);
            Register2Settings._segments.Add("ADDR", new UIntDataSegment(2, 2));
            Register2Settings._segments.Add("Res1", new UIntDataSegment(0, 2));
            Register2Settings._segments.Add("IBLEED", new UIntDataSegment(0, 8));
            Register2Settings._segments.Add("IBLEED_EN", new BoolDataSegment(false));
            Register2Settings._segments.Add("Res2", new UIntDataSegment(0, 3));
            Register2Settings._segments.Add("MTLD", new BoolDataSegment(false));
            Register2Settings._segments.Add("FBS", new BoolDataSegment(false));
            Register2Settings._segments.Add("PWR", new UIntDataSegment(0, 2));
            Register2Settings._segments.Add("RFOUTEN", new BoolDataSegment(false));
            Register2Settings._segments.Add("RFDIVEN", new BoolDataSegment(false));
            Register2Settings._segments.Add("RFDIVIDER", new UIntDataSegment(0, 3));
            Register2Settings._segments.Add("REFSEL", new BoolDataSegment(false));
            Register2Settings._segments.Add("PSYNCSEL", new BoolDataSegment(false));
            Register2Settings._segments.Add("PSYNCDEL", new UIntDataSegment(0, 3));
            Register2Settings._segments.Add("FASTLOCK", new BoolDataSegment(false));
            Register2Settings._segments.Add("RESDIG", new BoolDataSegment(false));

            // Register 3 has only three fields, with counts 2, 13 and 17, again 32 in total.
            Register3Settings = new RegisterSettings(3);
            Register3Settings._segments.Add("ADDR", new UIntDataSegment(3, 2));
            Register3Settings._segments.Add("Res", new UIntDataSegment(0, 13));
            Register3Settings._segments.Add("TIMEFL", new UIntDataSegment(0, 17));
        }
        else
        {
            // Each register is taken from Clone of the matching saved settings, while
            // MainVM.GetData hands out these instances directly.
            Register0Settings = data.Register0Settings.Clone();
            Register1Settings = data.Register1Settings.Clone();
            Register2Settings = data.Register2Settings.Clone();
            Register3Settings = data.Register3Settings.Clone();
        }
    }

    /// <summary>
    /// Getter-only, so the four objects are fixed at construction and MainVM can keep references to
    /// them.
    /// </summary>
    public RegisterSettings Register0Settings { get; }
    public RegisterSettings Register1Settings { get; }
    public RegisterSettings Register2Settings { get; }
    public RegisterSettings Register3Settings { get; }

    internal RegisterSettings GetRegisterSettingsById(uint registerSettingsId)
    {
        // Ids above 3 throw ArgumentOutOfRangeException, and an unsigned id has no negatives, so
        // the switch only receives 0 to 3. For example, 2 returns Register2Settings.
        if (registerSettingsId > 3) throw new ArgumentOutOfRangeException(nameof(registerSettingsId));
        return registerSettingsId switch
        {
            0 => this.Register0Settings,
            1 => this.Register1Settings,
            2 => this.Register2Settings,
            3 => this.Register3Settings,
            _ => Register0Settings
        };
    }
}
