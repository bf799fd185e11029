/*
 * Builds shared System.Text.Json settings: an encoder that leaves Basic Latin and Cyrillic
 * characters unescaped, and a resolver modifier under which a property is required only when it
 * carries JsonRequiredAttribute. A C# required member alone therefore no longer fails
 * deserialization. Options combines both, and WithModifiers copies Options and appends extra
 * modifiers after the default one.
 */
using System;
using System.Collections.Immutable;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Text.Unicode;
using DynamicData;

namespace TalneNex.Utils;

public static class JsonOptionsConstants
{
    public static readonly JavaScriptEncoder Encoder = JavaScriptEncoder.Create(
        UnicodeRanges.BasicLatin, UnicodeRanges.Cyrillic);

    public static readonly Action<JsonTypeInfo> AllowIgnoreRequiredModifier = (info) =>
    {
        if (info.Kind != JsonTypeInfoKind.Object)
            return;
        foreach (var propertyInfo in info.Properties)
        {
            if (!propertyInfo.IsRequired)
                continue;

            // IsRequired is true for both the required keyword and the attribute, so it is reset
            // to whether the attribute itself is present; a null AttributeProvider counts as not
            // required.
            propertyInfo.IsRequired = propertyInfo.AttributeProvider?.IsDefined(typeof(JsonRequiredAttribute), false) ?? false;
        }
    };

    public static readonly ImmutableArray<Action<JsonTypeInfo>> Modifiers =
    [                
        AllowIgnoreRequiredModifier
    ];

    public static readonly JsonSerializerOptions Options = new()
    {
        Encoder = Encoder,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver()
        {
            Modifiers = { Modifiers }
        }
    };

    public static JsonSerializerOptions WithModifiers(params Action<JsonTypeInfo>[] modifiers)
    {
        var options = new JsonSerializerOptions(Options);
        // A new resolver is built so the extra modifiers are not added to the resolver that
        // Options shares.
        var resolver = new DefaultJsonTypeInfoResolver()
        {
            Modifiers = { Modifiers }
        };
        resolver.Modifiers.AddRange(modifiers);
        options.TypeInfoResolver = resolver;
        return options;
    }
}
