/*
 * Wraps System.Text.Json serialization using the shared options from JsonManager. Each operation
 * first tries those options. If it throws InvalidOperationException, it tries once more with a
 * copy whose case sensitivity is inverted, and an error on that second attempt propagates to the
 * caller. Serialization uses the value's runtime type rather than T.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DiscoveryPortal.Common
{
    public class JsonConvert : IJsonConvert
    {
        /// <summary>
        /// Process-wide shared instance for code that does not construct its own.
        /// </summary>
        internal static IJsonConvert Instance { get; } = new JsonConvert();

        public T Deserialize<T>(string json)
        {
            JsonSerializerOptions opts = JsonManager.JsonSerializerOptions;

            try
            {
                return JsonSerializer.Deserialize<T>(json, opts);
            }
            catch (System.InvalidOperationException ex)
            {
                if (IsRetryable(ex))
                {
                    opts = GetAlternateOptions();
                    // This is the single retry, and any exception it throws is not caught here.
                    return JsonSerializer.Deserialize<T>(json, opts);
                }
                throw;
            }
        }

        public async ValueTask<T> DeserializeAsync<T>(Stream utf8Json, System.Type type)
        {
            JsonSerializerOptions opts = JsonManager.JsonSerializerOptions;
            // The whole stream is read into a string first so that the retry can parse the same
            // text again, since a consumed stream cannot be re-read. Disposing the reader in the
            // finally block also closes utf8Json.
            StreamReader reader = new StreamReader(utf8Json, new UTF8Encoding(true));

            try
            {
                var json = await reader.ReadToEndAsync();
                try
                {
                    return (T)JsonSerializer.Deserialize(json, type, opts);
                }
                catch (System.InvalidOperationException ex)
                {
                    if (IsRetryable(ex))
                    {
                        opts = GetAlternateOptions();
                        return (T)JsonSerializer.Deserialize(json, type, opts);
                    }
                    throw;
                }
            }
            finally
            {
                reader.Dispose();
            }
        }

        public string Serialize<T>(T value)
        {
            JsonSerializerOptions opts = JsonManager.JsonSerializerOptions;

            try
            {
                // Passing value.GetType() serializes members of the runtime type, including ones
                // declared only on a derived class.
                return JsonSerializer.Serialize(value, value.GetType(), opts);
            }
            catch (System.InvalidOperationException ex)
            {
                if (IsRetryable(ex))
                {
                    opts = GetAlternateOptions();
                    return JsonSerializer.Serialize(value, value.GetType(), opts);
                }
                throw;
            }
        }

        public void Serialize<T>(Utf8JsonWriter writer, T value)
        {
            JsonSerializerOptions opts = JsonManager.JsonSerializerOptions;

            try
            {
                JsonSerializer.Serialize(writer, value, value.GetType(), opts);
            }
            catch (System.InvalidOperationException ex)
            {
                if (IsRetryable(ex))
                {
                    opts = GetAlternateOptions();
                    JsonSerializer.Serialize(writer, value, value.GetType(), opts);
                    return;
                }
                throw;
            }
        }

        public async Task SerializeAsync<T>(Stream utf8Json, T value)
        {
            JsonSerializerOptions opts = JsonManager.JsonSerializerOptions;

            try
            {
                await JsonSerializer.SerializeAsync(utf8Json, value, value.GetType(), opts);
            }
            catch (System.InvalidOperationException ex)
            {
                if (IsRetryable(ex))
                {
                    opts = GetAlternateOptions();
                    // The retry writes to the same stream; no attempt is made to undo bytes the
                    // first attempt may already have written.
                    await JsonSerializer.SerializeAsync(utf8Json, value, value.GetType(), opts);
                    return;
                }
                throw;
            }
        }

        /// <summary>
        /// Returns a copy of the shared serializer options with inverted case sensitivity.
        /// </summary>
        private JsonSerializerOptions GetAlternateOptions()
        {
            // Copying leaves the shared options untouched. Since the shared options are
            // case-insensitive, the alternate copy is case-sensitive.
            JsonSerializerOptions result = new JsonSerializerOptions(JsonManager.JsonSerializerOptions);
            result.PropertyNameCaseInsensitive = !result.PropertyNameCaseInsensitive;
            return result;
        }

        private bool IsRetryable(System.Exception exception)
        {
            // Returns true for every InvalidOperationException, and callers catch only that type,
            // so every caught exception is retried exactly once.
            if (exception is System.InvalidOperationException)
                return true;
            return false;
        }
    }
}
