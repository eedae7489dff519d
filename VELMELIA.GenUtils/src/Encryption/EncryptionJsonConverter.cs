using System;
using Newtonsoft.Json;

namespace VELMELIA.GenUtils.Encryption
{
    /// <summary>
    /// Writes a string property through TEncryptor.Encrypt and reads it back through Decrypt, so
    /// the JSON file never holds the plain value.
    /// </summary>
    public class EncryptionJsonConverter<TEncryptor> : JsonConverter
        where TEncryptor : IEncryptor, new()
    {
        private readonly IEncryptor Encryptor = new TEncryptor();

        public override bool CanConvert(Type objectType) => objectType == typeof(string);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var stored = reader.Value as string;
            return stored == null ? null : Encryptor.Decrypt(stored);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(Encryptor.Encrypt((string)value));
        }
    }
}
