using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// System.Text.Json converters that write a <see cref="ValueRecord{T}"/> as its bare value (a
    /// Guid or string as a JSON string, an int as a number) and read it back through the record's
    /// constructor taking that value.
    /// </summary>
    public static class ValueRecordConverter
    {
        public static JsonConverter GuidConverter<T>() where T : ValueRecord<Guid>
            => new ValueJsonConverter<T, Guid>(r => r.Value, (ref Utf8JsonReader reader) => reader.GetGuid(), (w, v) => w.WriteStringValue(v));

        public static JsonConverter IntConverter<T>() where T : ValueRecord<int>
            => new ValueJsonConverter<T, int>(r => r.Value, (ref Utf8JsonReader reader) => reader.GetInt32(), (w, v) => w.WriteNumberValue(v));

        public static JsonConverter StringConverter<T>() where T : ValueRecord<string>
            => new ValueJsonConverter<T, string>(r => r.Value, (ref Utf8JsonReader reader) => reader.GetString(), (w, v) => w.WriteStringValue(v));
    }

    internal delegate TValue JsonValueReader<TValue>(ref Utf8JsonReader reader);

    /// <summary>
    /// Writes a wrapper type as its wrapped value and creates it again from that value with the
    /// wrapper's one-argument constructor.
    /// </summary>
    internal sealed class ValueJsonConverter<T, TValue> : JsonConverter<T>
    {
        private readonly Func<T, TValue> getValue;
        private readonly JsonValueReader<TValue> readValue;
        private readonly Action<Utf8JsonWriter, TValue> writeValue;
        private readonly Func<TValue, T> create;

        public ValueJsonConverter(Func<T, TValue> getValue, JsonValueReader<TValue> readValue, Action<Utf8JsonWriter, TValue> writeValue)
        {
            this.getValue = getValue;
            this.readValue = readValue;
            this.writeValue = writeValue;
            var constructor = typeof(T).GetConstructor(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
                null, new[] { typeof(TValue) }, null);
            if (constructor == null)
            {
                throw new InvalidOperationException($"{typeof(T).FullName} has no constructor taking a {typeof(TValue).Name}.");
            }
            create = v => (T)constructor.Invoke(new object[] { v });
        }

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return create(readValue(ref reader));
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writeValue(writer, getValue(value));
        }
    }
}
