using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core.Services;

namespace TalneNex.Core;

public enum InterfaceType
{
    None,
    Spi,
    I2C,
    Parallel
}

/// <summary>
/// A plug-in's entry point, exported through MEF with [ModuleMetadata].
/// </summary>
public abstract class ModuleFactory
{
    public abstract ModuleInstance CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions);
}

[MetadataAttribute]
[AttributeUsage(AttributeTargets.Class)]
public class ModuleMetadataAttribute : Attribute, IModuleMetadata
{
    public string? Id { get; set; }
    public string Title { get; set; } = "";
    public string KitPartCategory { get; set; } = "";
    public string KitPartNumber { get; set; } = "";
    public string Manufacturer { get; set; } = "";
    public string ManufacturerPartNumber { get; set; } = "";
    public InterfaceType InterfaceType { get; set; }
    public int ParallelPins { get; set; }
}

/// <summary>
/// MEF metadata view of [ModuleMetadata].
/// </summary>
public interface IModuleMetadata
{
    [DefaultValue(null)] string? Id { get; }
    string Title { get; }
    string KitPartCategory { get; }
    string KitPartNumber { get; }
    string Manufacturer { get; }
    string ManufacturerPartNumber { get; }
    InterfaceType InterfaceType { get; }
    [DefaultValue(0)] int ParallelPins { get; }
}

public class ModuleInfo(IModuleMetadata metadata, ModuleFactory factory)
{
    /// <summary>
    /// The metadata Id, or the kit part number when a factory gives none.
    /// </summary>
    public string Id { get; } = metadata.Id ?? metadata.KitPartNumber;
    public string Title { get; } = metadata.Title;
    public string KitPartCategory { get; } = metadata.KitPartCategory;
    public string KitPartNumber { get; } = metadata.KitPartNumber;
    public string Manufacturer { get; } = metadata.Manufacturer;
    public string ManufacturerPartNumber { get; } = metadata.ManufacturerPartNumber;
    public InterfaceType InterfaceType { get; } = metadata.InterfaceType;
    public int ParallelPins { get; } = metadata.ParallelPins;

    [JsonIgnore]
    public string KitPartNumberOrId => string.IsNullOrWhiteSpace(KitPartNumber) ? Id : KitPartNumber;

    [JsonIgnore]
    public ModuleFactory Factory { get; } = factory;

    /// <summary>
    /// Builds the module and, when enabled, its instance. The data is only kept: callers load it
    /// into the instance themselves.
    /// </summary>
    public Module Create(IServiceProvider serviceProvider, DeviceOptions deviceOptions, string reference, Color? color,
        JsonElement? data, bool enabled)
    {
        return new Module(this, deviceOptions, reference)
        {
            Color = color,
            Data = data,
            Enabled = enabled,
            Instance = enabled ? Factory.CreateInstance(serviceProvider, deviceOptions) : null
        };
    }
}

public partial class Module : ObservableObject
{
    internal Module(ModuleInfo info, DeviceOptions deviceOptions, string reference)
    {
        Info = info;
        _deviceOptions = deviceOptions;
        _reference = reference;
    }

    public ModuleInfo Info { get; }

    [ObservableProperty] private string _reference;
    [ObservableProperty] private bool _enabled;
    [ObservableProperty] private Color? _color;
    [ObservableProperty] private DeviceOptions _deviceOptions;
    [ObservableProperty] private ModuleInstance? _instance;

    /// <summary>
    /// Saved data kept while there is no instance (disabled) or until the instance loads it.
    /// </summary>
    public JsonElement? Data { get; set; }
}

/// <summary>
/// One running module: its screen, its saved data and its TCP commands.
/// </summary>
public abstract class ModuleInstance
{
    public abstract Avalonia.Controls.Control Control { get; }

    public virtual bool IsNumpadRequired => true;

    public abstract JsonElement? SaveData();

    public abstract void LoadData(JsonElement data);

    /// <summary>
    /// A module that takes no TCP commands returns null, and the host answers "Unknown command".
    /// </summary>
    public virtual TcpCommandResponse? HandleTcpCommand(string command) => null;
}
