/*
 * Maps a bound boolean to one of two configured strings. ProvideValue returns the instance itself,
 * so XAML can create and configure the converter inline instead of declaring it as a resource.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace TalneNex.K1324MP10H4.Converters;

public class BoolToStringConverter : MarkupExtension, IValueConverter
{
    public string TrueValue { get; set; } = null!;

    public string FalseValue { get; set; } = null!;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The unboxing cast throws on null or a non-boolean value instead of falling back to
        // either string.
        return (bool)value ? TrueValue : FalseValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
