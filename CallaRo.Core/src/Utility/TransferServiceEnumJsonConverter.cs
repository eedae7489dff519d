using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CallaRo.Core.Utility;

// https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/converters-how-to?pivots=dotnet-6-0#an-enum-converter-that-can-read-strings
// https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/customize-properties?pivots=dotnet-6-0
internal class TransferServiceEnumJsonConverter<TEnum> : JsonConverter<TEnum>
    where TEnum : struct, Enum
{
    /// <summary>
    /// When TAPI introduces new semantics in enum types the TransferSDK may receive a response with a value the given enum parser
    /// does not have handling for on the nuget package level. When this occurs simplify return the default value.
    /// </summary>
    private static readonly TEnum _DEFAULT_VALUE = GetDefaultValue();

    /// <summary>
    /// Falls back to the first declared member, in the order Enum.GetValues returns them; an enum
    /// with no members yields default, which is zero.
    /// </summary>
    private static TEnum GetDefaultValue()
    {
        Array values = Enum.GetValues(typeof(TEnum));

        if (values.Length > 0)
        {
            return (TEnum)values.GetValue(0);
        }

        return default;
    }

    /// <summary>
    /// Used for deserialization.
    /// </summary>
    /// <param name="reader">
    /// The reader to deserialize from.
    /// </param>
    /// <param name="typeToConvert">
    /// The type to attempt to deserialize into.
    /// </param>
    /// <param name="options">
    /// Deserialization options.
    /// </param>
    /// <returns>
    /// The converted TEnum value.
    /// </returns>
    public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // When serializing the Enum's get serialized as a number so this will be the path of execution.
        if (reader.TokenType == JsonTokenType.Number)
        {
            // GetInt32 throws for numbers that are fractional or outside the int range.
            int intVal = reader.GetInt32();

            // Unknown numbers map to the fallback value rather than an undefined enum value.
            if (Enum.IsDefined(typeToConvert, intVal))
            {
                return (TEnum)(object)intVal;
            }

            return _DEFAULT_VALUE;
        }

        if (reader.TokenType == JsonTokenType.String)
        {
            string strVal = reader.GetString();

            if (string.IsNullOrEmpty(strVal))
            {
                return _DEFAULT_VALUE;
            }

            // Names match case-insensitively; a numeric string such as "7" also parses, even if 7
            // is not a defined member.
            bool parsed = Enum.TryParse(strVal, true, out TEnum result);
            if (!parsed)
            {
                return _DEFAULT_VALUE;
            }

            return result;
        }

        // Null and any other token are rejected, so a nullable enum field sent as null fails here.
        throw new JsonException($"Unexpected token type {reader.TokenType} for {typeof(TEnum).Name}");
    }

    /// <summary>
    /// Used for serialization.
    /// </summary>
    /// <param name="writer">
    /// The writer tom seriaize to.
    /// </param>
    /// <param name="value">
    /// The value to serialize.
    /// </param>
    /// <param name="options">
    /// Provides options to be used with System.Text.Json.Utf8JsonWriter.
    /// </param>
    public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
    {
        // Always written as a number, not a name; Convert.ToInt32 throws for enum values outside
        // the int range.
        writer.WriteNumberValue(Convert.ToInt32(value));
    }
}
