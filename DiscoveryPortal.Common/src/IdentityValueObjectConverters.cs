using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// Writes an <see cref="IdentityValueObject{T}"/> of int as a bare JSON number.
    /// </summary>
    public sealed class IntConverter<T> : JsonConverter<T> where T : IdentityValueObject<int>
    {
        private readonly ValueJsonConverter<T, int> inner =
            new(o => o.Value, (ref Utf8JsonReader reader) => reader.GetInt32(), (w, v) => w.WriteNumberValue(v));

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => inner.Read(ref reader, typeToConvert, options);

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => inner.Write(writer, value, options);
    }

    /// <summary>
    /// Writes an <see cref="IdentityValueObject{T}"/> of Guid as a bare JSON string.
    /// </summary>
    public sealed class GuidConverter<T> : JsonConverter<T> where T : IdentityValueObject<Guid>
    {
        private readonly ValueJsonConverter<T, Guid> inner =
            new(o => o.Value, (ref Utf8JsonReader reader) => reader.GetGuid(), (w, v) => w.WriteStringValue(v));

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => inner.Read(ref reader, typeToConvert, options);

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => inner.Write(writer, value, options);
    }

    /// <summary>
    /// Writes an <see cref="IdentityValueObject{T}"/> of string as a bare JSON string.
    /// </summary>
    public sealed class StringConverter<T> : JsonConverter<T> where T : IdentityValueObject<string>
    {
        private readonly ValueJsonConverter<T, string> inner =
            new(o => o.Value, (ref Utf8JsonReader reader) => reader.GetString(), (w, v) => w.WriteStringValue(v));

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => inner.Read(ref reader, typeToConvert, options);

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => inner.Write(writer, value, options);
    }

    /// <summary>
    /// Writes a <see cref="DirectoryPath"/> as the path string it was made from.
    /// </summary>
    public sealed class DirectoryPathConverter : JsonConverter<DirectoryPath>
    {
        public override DirectoryPath Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new DirectoryPath(reader.GetString());

        public override void Write(Utf8JsonWriter writer, DirectoryPath value, JsonSerializerOptions options) => writer.WriteStringValue(value.OriginalPath);
    }

    /// <summary>
    /// Writes a <see cref="FilePath"/> as the path string it was made from.
    /// </summary>
    public sealed class FilePathConverter : JsonConverter<FilePath>
    {
        public override FilePath Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new FilePath(reader.GetString());

        public override void Write(Utf8JsonWriter writer, FilePath value, JsonSerializerOptions options) => writer.WriteStringValue(value.OriginalPath);
    }
}
