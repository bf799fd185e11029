/*
 * Holds the settings that are saved as JSON: the TCP listener options, the list of saved modules
 * and the fullscreen flag. ModuleSaveModel captures one module's state, and a type-info modifier
 * can drop its Reference when exported through ExportJsonOptions. Colors are stored as '#' plus
 * eight lowercase hex digits and are read back with Color.Parse.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Avalonia.Media;
using TalneNex.Core;
using TalneNex.Utils;

namespace TalneNex.Configuration;

public class ApplicationConfiguration
{
    private const bool startAsFullscreen = true;

    public TcpConfiguration Tcp { get; set; } = new();
    public ModuleSaveModel[] Modules { get; set; } = [];
    public bool Fullscreen { get; set; } = startAsFullscreen;
}

public class ModuleSaveModel
{
    /// <summary>
    /// Runs only for the ModuleSaveModel type. First throws if no property is named Reference.
    /// Because this sets only ShouldSerialize, Reference is still read when deserializing.
    /// </summary>
    public static readonly Action<JsonTypeInfo> IgnoreReferenceModifer = info =>
    {
        if (info.Type != typeof(ModuleSaveModel)) return;
        var property = info.Properties.First(p => p.Name == nameof(Reference));
        property.ShouldSerialize = (_, _) => false;
    };

    public static readonly JsonSerializerOptions ExportJsonOptions = JsonOptionsConstants.WithModifiers(IgnoreReferenceModifer);

    public required string Id { get; set; }

    /// <summary>
    /// Written only when not null; a missing value keeps the default of true.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Enabled { get; set; } = true;

    public string? Reference { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonConverter(typeof(ColorJsonConverter))]
    public Color? Color { get; set; }

    public required DeviceOptionsJsonModel DeviceOptions { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public JsonElement? Data { get; set; }

    /// <summary>
    /// Data takes the live instance's SaveData result, and falls back to the stored m.Data when
    /// there is no instance or that result is null.
    /// </summary>
    public static ModuleSaveModel FromModule(Module m)
    {
        return new ModuleSaveModel
        {
            Id = m.Info.Id,
            Enabled = m.Enabled,
            Reference = m.Reference,
            Data = m.Instance?.SaveData() ?? m.Data,
            Color = m.Color,
            DeviceOptions = m.DeviceOptions.ToJsonModel(),
        };
    }
}

public class ColorJsonConverter : JsonConverter<Color>
{
    public override Color Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        return Color.Parse(reader.GetString()!);
    }

    public override void Write(Utf8JsonWriter writer, Color color, JsonSerializerOptions options)
    {
        // ToUInt32 packs the color as ARGB, so opaque red becomes "#ffff0000".
        writer.WriteStringValue("#" + color.ToUInt32().ToString("x8", System.Globalization.CultureInfo.InvariantCulture));
    }
}

public class TcpConfiguration
{
    public bool Enabled { get; set; } = false;
    public int Port { get; set; } = 8888;
}
