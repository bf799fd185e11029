/*
 * Value converter that turns the page view model being shown into one of two brushes, depending on
 * whether that view model belongs to the page named by the binding parameter.
 */
namespace TalneNex.Tortarex.ViewModels;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Avalonia.Data.Converters;
using Avalonia.Media;

public class ConfigPageToBrushConverter : IValueConverter
{
    [ExcludeFromCodeCoverage]
    public required IBrush True { get; set; }

    [ExcludeFromCodeCoverage]
    public required IBrush False { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The parameter must be a boxed ConfigPages; anything else, including null, makes the
        // unboxing cast throw.
        var param = (ConfigPages)parameter!;

        // Edit pages count as their list page, so the Filters entry stays marked while a
        // FilterConfigPageVM is shown; page values not listed here give false.
        var result = param switch
        {
            ConfigPages.General => value is GeneralConfigPageVM,
            ConfigPages.Channels => value is ChannelsConfigPageVM or ChannelConfigPageVM,
            ConfigPages.Configurations => value is ConfigurationsConfigPageVM or ConfigurationConfigPageVM,
            ConfigPages.Filters => value is FiltersConfigPageVM or FilterConfigPageVM,
            ConfigPages.Offsets => value is OffsetsConfigPageVM,
            ConfigPages.Gains => value is GainsConfigPageVM,
            _ => false
        };

        return result ? True : False;
    }

    [ExcludeFromCodeCoverage]
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
