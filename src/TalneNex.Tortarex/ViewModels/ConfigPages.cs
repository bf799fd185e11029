/*
 * Names the six pages of a configuration screen, in order.
 */
namespace TalneNex.Tortarex.ViewModels;

public enum ConfigPages
{
    General,
    Channels,
    Configurations,
    Filters,
    Offsets,
    Gains
}
