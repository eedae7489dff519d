using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace DiscoveryPortal.Common
{
    /// <summary>
    /// JSON (de)serialization as the portal does it, implemented by <see cref="JsonConvert"/>.
    /// </summary>
    public interface IJsonConvert
    {
        T Deserialize<T>(string json);

        ValueTask<T> DeserializeAsync<T>(Stream utf8Json, Type type);

        string Serialize<T>(T value);

        void Serialize<T>(Utf8JsonWriter writer, T value);

        Task SerializeAsync<T>(Stream utf8Json, T value);
    }
}
