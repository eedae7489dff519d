/*
 * Default builds a new options object on every read, so callers can change it without affecting
 * others; properties use camelCase names, and every enum goes through the transfer-service enum
 * converter factory.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CallaRo.Core.Utility;

#pragma warning disable SA1202
internal static class TransferServiceJsonConfiguration
{
    public static JsonSerializerOptions Default => new()
    {
        // Documentation for System.Text.Json's json serialization configuration:
        // https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/configure-options
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters =
        {
            new TransferServiceEnumJsonConverterFactory()
        }
    };
}
