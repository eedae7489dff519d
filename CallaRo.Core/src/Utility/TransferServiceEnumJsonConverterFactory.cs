using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CallaRo.Core.Utility;

/// <summary>
/// Gives every enum type the lenient converter, so unknown values from the service do not fail
/// deserialization.
/// </summary>
internal class TransferServiceEnumJsonConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Determines whether the type can be converted.
    /// </summary>
    /// <param name="typeToConvert">
    /// The type to check.
    /// </param>
    /// <returns>
    /// True if the type is an Enum, otherwise false.
    /// </returns>
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsEnum;
    }

    /// <summary>
    /// Creates a converter specific to the supplied type parameter.
    /// </summary>
    /// <param name="typeToConvert">
    /// The type to create a converter for.
    /// </param>
    /// <param name="options">
    /// Json serialization options.
    /// </param>
    /// <returns>
    /// The created <see cref="JsonConverter"/>.
    /// </returns>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // One closed converter type per enum; the TEnum constraint holds because CanConvert only
        // admits enums.
        return (JsonConverter)Activator.CreateInstance(typeof(TransferServiceEnumJsonConverter<>).MakeGenericType(typeToConvert));
    }
}
