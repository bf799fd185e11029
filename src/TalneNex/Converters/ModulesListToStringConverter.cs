/*
 * Turns a bound module collection into one display line that shows each module info title once,
 * with a count when it repeats; it converts one way only.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Avalonia.Data;
using Avalonia.Data.Converters;
using TalneNex.Core;

namespace TalneNex.Converters;

public class ModulesListToStringConverter : IValueConverter
{
    public static readonly ModulesListToStringConverter Instance = new();
    public static readonly Module[] Empty = [];

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null gives an empty string, and a non-enumerable value gives a binding error. Items that
        // are not Module are skipped, so two modules of info "A" and one of "B" give "A" (2), "B".
        return value switch
        {
            null => string.Empty,
            IEnumerable enumerable => string.Join(", ", enumerable
                .OfType<Module>()
                .GroupBy(m => m.Info)
                // choose moduleinfo name if multiple inputs are from the same module info
                .Select(m => "\"" + m.Key.Title + "\"" + (m.Count() > 1 ? $" ({m.Count()})" : ""))),
            _ => new BindingNotification(new InvalidCastException(), BindingErrorType.Error)
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
