using System;
using System.IO;
using Newtonsoft.Json;

namespace OutsideIn.Options
{
    /// <summary>
    /// Writes FileInfo/DirectoryInfo option values as their full path and reads them back.
    /// </summary>
    public class FileSystemInfoConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(FileSystemInfo).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            string path = reader.Value?.ToString();
            // Only an exact DirectoryInfo target gets a directory. Any other FileSystemInfo type,
            // including the base class, is read as a FileInfo.
            if (objectType == typeof(DirectoryInfo))
                return new DirectoryInfo(path);
            return new FileInfo(path);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // FullName turns a relative path into an absolute one against the current directory at
            // the time of writing.
            writer.WriteValue(((FileSystemInfo)value).FullName);
        }
    }
}
