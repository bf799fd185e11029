/*
 * Negates booleans in both binding directions, so a two-way binding round-trips the original
 * value. Null and any non-boolean value pass through unchanged instead of raising an error.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace TalneNex.K1324MP10H4.Converters;

public class InverseBooleanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool) {
            return !(bool)value;
	    }
        else return value;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool) {
		    return !(bool)value;
	    }
        else return value;
    }
}
