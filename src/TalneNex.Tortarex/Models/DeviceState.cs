/*
 * Holds the ADC setup as observable models, and each filter, offset and gain entry can build its
 * own device register value through ToRegister. The underscore fields back source-generated
 * properties that raise change notifications. DeviceState gathers channels, configurations,
 * filters, offsets, gains and general settings. Built from module data, it copies those entries
 * into new collections and clones the general settings. Without data, it starts with one entry of
 * each list and eight undefined gains.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Tortarex.Device;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json.Serialization;

namespace TalneNex.Tortarex.Models;

public partial class Filter : ObservableObject
{
    public Filter(byte number) => _number = number;

    [ObservableProperty]
    private byte _number;
    [ObservableProperty]
    private FilterTypes _filterType = FilterTypes.Sinc4Filter;
    [ObservableProperty]
    private bool _rej60 = false;
    [ObservableProperty]
    private PostFilterTypes _postFilter = PostFilterTypes.Db62PostFilter;
    [ObservableProperty]
    private bool _singleCycle = false;
    [ObservableProperty]
    private ushort _fs = 384;

    /// <summary>
    /// Builds a new register from the current property values, so later edits to this filter do not
    /// change a register that was already built.
    /// </summary>
    public FilterRegister ToRegister() => new FilterRegister()
    {
        Filter = FilterType,
        Rej60 = Rej60,
        SingleCycle = SingleCycle,
        PostFilter = PostFilter,
        Fs = Fs
    };
}

public partial class Offset : ObservableObject
{
    public Offset(byte number) => _number = number;

    [ObservableProperty]
    private byte _number;
    [ObservableProperty]
    private uint _value = OffsetRegister.Default.Register;

    public OffsetRegister ToRegister() => new OffsetRegister(Value);
}

public partial class Gain : ObservableObject
{
    public Gain(byte number) => _number = number;

    [ObservableProperty]
    private byte _number;
    /// <summary>
    /// Setting Value also raises a change for IsUndefined, which keeps bindings to that computed
    /// flag up to date.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUndefined))]
    private uint _value = GainRegister.Undefined.Register;

    /// <summary>
    /// The flag is derived from Value, so it is left out of JSON.
    /// </summary>
    [JsonIgnore]
    public bool IsUndefined => Value == GainRegister.Undefined.Register;

    public GainRegister ToRegister() => new GainRegister(Value);
}

public partial class GeneralAdcSettings : ObservableObject
{
    [ObservableProperty]
    private PowerModes _powerMode = PowerModes.LowPower;
    [ObservableProperty]
    private int _averageBy = 1;

    /// <summary>
    /// DeviceState uses this copy so that edits to its General settings leave the source data's
    /// settings unchanged.
    /// </summary>
    public GeneralAdcSettings Clone()
    {
        return new GeneralAdcSettings()
        {
            PowerMode = PowerMode,
            AverageBy = AverageBy
        };
    }
}

public class DeviceState
{
    /// <summary>
    /// Passes null on purpose, so the data constructor takes its default branch.
    /// </summary>
    public DeviceState()
        : this(default!)
    {

    }
    [ActivatorUtilitiesConstructor]
    public DeviceState(TortarexModuleData data)
    {
        if (data is null)
        {
            // The default setup has channel 0 enabled and measuring Ain0 against Dgnd.
            Channels = [new(0) { Enable = true, Value = 0.0, AinP = Ain.Ain0, AinM = Ain.Dgnd }];
            Configurations = [new(0)];
            Filters = [new(0)];
            Offsets = [new(0)];
            // Numbers the gains 0 to 7, and each one starts at the undefined register value.
            Gains = Enumerable.Range(0, 8).Select(n => new Gain((byte)n)).ToArray();
            General = new();
        }
        else
        {
            // Each new collection copies only the entries, so adding or removing items here leaves
            // the lists in data unchanged.
            Channels = new ObservableCollection<Channel>(data.Channels);
            Configurations = new ObservableCollection<Configuration>(data.Configurations);
            Filters = new ObservableCollection<Filter>(data.Filters);
            Offsets = new ObservableCollection<Offset>(data.Offsets);
            Gains = data.Gains.ToArray();
            General = data.General.Clone();
        }
    }
    public GeneralAdcSettings General { get; }
    public ObservableCollection<Channel> Channels { get; }
    public ObservableCollection<Configuration> Configurations { get; }
    public ObservableCollection<Filter> Filters { get; }
    public ObservableCollection<Offset> Offsets { get; }
    public Gain[] Gains { get; }
}
