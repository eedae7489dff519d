/*
 * JSON helpers: Serialize writes the runtime type with null members omitted, and Deserialize uses
 * default settings, so omitted members keep their default values.
 */
using Newtonsoft.Json;

namespace Production.Imaging.Common.Serializers
{
    public abstract class SerializerBase
    {
        public string Serialize()
        {
            var jSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            return JsonConvert.SerializeObject(this, jSettings);
        }

        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }


    }
}
