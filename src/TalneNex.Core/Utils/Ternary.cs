using System.Globalization;
using System.Reflection;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace TalneNex.Core.Utils;

/// <summary>
/// {Ternary Path=..., True=..., False=..., Type=...}: one of two values by a bool at a path of the
/// DataContext, the values parsed as Type (by its Parse method) when given.
/// </summary>
public class Ternary : MarkupExtension
{
    public string Path { get; set; } = "";
    public object? True { get; set; }
    public object? False { get; set; }
    public Type? Type { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding(Path) { Converter = new TernaryConverter(Parse(True), Parse(False)) };

    private object? Parse(object? value) => Type is null || value is not string text
        ? value
        : Type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string), typeof(IFormatProvider)])
              ?.Invoke(null, [text, CultureInfo.InvariantCulture])
          ?? Type.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, [typeof(string)])!.Invoke(null, [text]);
}

/// <summary>
/// {CompiledTernary Binding={Binding ...}, True=..., False=...}: the same over a given binding.
/// </summary>
public class CompiledTernary : MarkupExtension
{
    public BindingBase? Binding { get; set; }
    public object? True { get; set; }
    public object? False { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        Binding!.Converter = new TernaryConverter(True, False);
        return Binding;
    }
}

internal class TernaryConverter(object? trueValue, object? falseValue) : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? trueValue : falseValue;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
