/*
 * Wraps enum values with display text for pickers and converts an enum value to that text in
 * bindings. Get<T>() builds one array per enum type, from Enum.GetValues and GetDescription, and
 * keeps it in the cache. Later calls return that same array, and the lookup overloads search it by
 * value.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Avalonia.Data.Converters;

namespace TalneNex.Core.Utils;

/// <summary>
/// An enum value with the text its [Description] gives (or its name), for pickers.
/// </summary>
public class EnumElementInfo<TEnum>(TEnum element, string description) where TEnum : struct, Enum
{
    public TEnum Element { get; } = element;
    public string Description { get; } = description;

    public override string ToString() => Description;
}

public static class EnumHelper
{
    /// <summary>
    /// Keyed by enum type; each entry is the EnumElementInfo&lt;T&gt;[] for that type, stored as
    /// Array and cast back in Get&lt;T&gt;().
    /// </summary>
    private static readonly ConcurrentDictionary<Type, Array> Cache = new();

    /// <summary>
    /// Every value of the enum; the same instances on every call, so pickers can compare them.
    /// </summary>
    public static EnumElementInfo<T>[] Get<T>() where T : struct, Enum => (EnumElementInfo<T>[])Cache.GetOrAdd(typeof(T), _ =>
        Enum.GetValues<T>().Select(v => new EnumElementInfo<T>(v, GetDescription(v))).ToArray());

    /// <summary>
    /// Throws when no element matches, for example an int cast to the enum that no member defines;
    /// GetOrDefault returns null instead.
    /// </summary>
    public static EnumElementInfo<T> Get<T>(T value) where T : struct, Enum => Get<T>().First(e => e.Element.Equals(value));

    public static EnumElementInfo<T>? GetOrDefault<T>(T value) where T : struct, Enum => Get<T>().FirstOrDefault(e => e.Element.Equals(value));

    /// <summary>
    /// A value without its own field, such as combined flags that format as "A, B", finds no field
    /// and falls back to ToString().
    /// </summary>
    public static string GetDescription<T>(T value) where T : struct, Enum =>
        typeof(T).GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}

public class EnumDescriptionConverter<TEnum> : IValueConverter where TEnum : struct, Enum
{
    /// <summary>
    /// Anything that is not a TEnum, null included, passes through unchanged.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is TEnum element ? EnumHelper.GetDescription(element) : value;

    /// <summary>
    /// One-way only: text cannot be turned back into an enum value.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
