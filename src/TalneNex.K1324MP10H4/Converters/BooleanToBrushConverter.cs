/*
 * Picks one of two immutable solid brushes from a bound boolean. It is not a markup extension, so
 * it has to be created as a XAML resource with both brushes set. An unset brush property yields
 * null.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace TalneNex.K1324MP10H4.Converters;

public class BooleanToBrushConverter : IValueConverter
{
    public ImmutableSolidColorBrush TrueValue { get; set; }

    public ImmutableSolidColorBrush FalseValue { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (bool)value ? TrueValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
