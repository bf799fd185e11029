/*
 * Holds the module's persisted settings as init-only properties with defaults, which
 * deserialization keeps for any property missing from the JSON. The module serializes this object
 * and copies seven of its values into the initial DeviceState.
 */
using System.Text.Json.Serialization;
using TalneNex.PL1U.Device;
using TalneNex.PL1U.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TalneNex.PL1U;

public class MW_SYNT01_0908_ModuleData
{
    /// <summary>
    /// The module does not copy this value or OutputFrequencyGoal into DeviceState.
    /// </summary>
    public double Frequency { get; init; } = 100d;
    public double OutputFrequencyGoal { get; init; } = 1000d;
    public byte ReferenceDividerDivisionFactor { get; init; } = 50;
    public ushort InputFrequencyDivisionFactor { get; init; } = 500;
    public bool MultiplexerEnable { get; init; } = false;
    public OutputMultiplexerOperatingMode OutputMultiplexerOperatingMode { get; init; } = OutputMultiplexerOperatingMode.Ref;
    public bool CaptureDetectorOperatingMode { get; init; } = true;
    public byte CaptureDetectorDividerDivisionFactor { get; init; } = 2;
    public PreDividerFrequencyOperatingMode PreDividerFrequencyOperatingMode { get; init; } = PreDividerFrequencyOperatingMode.Under1000MHz;
}
