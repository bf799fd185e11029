/*
 * Settings snapshot that the view model produces with GetData and the module round-trips as JSON.
 * Every part is required at construction.
 */
namespace TalneNex.Tortarex;

public class TortarexModuleData
{
    public required Models.GeneralAdcSettings General { get; init; }
    public required Models.Channel[] Channels { get; init; }
    public required Models.Configuration[] Configurations { get; init; }
    public required Models.Filter[] Filters { get; init; }
    public required Models.Offset[] Offsets { get; init; }
    public required Models.Gain[] Gains { get; init; }
}
