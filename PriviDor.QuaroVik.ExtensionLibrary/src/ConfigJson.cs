/*
 * Reads named settings from a dynamic JSON object and returns the caller's default when the object
 * or the named value is null. Values are converted through their text, so a setting written as
 * "42" or as 42 reads as 42 either way.
 */
using Newtonsoft.Json.Linq;

namespace PriviDor.QuaroVik.ExtensionLibrary
{
    public static class ConfigJson
    {
        public static string ReadString(dynamic jsonContent, string valueName, string defaultValue)
        {
            dynamic value = jsonContent?[valueName];
            return value is null ? defaultValue : (string)value.ToString();
        }

        public static long ReadLong(dynamic jsonContent, string valueName, long defaultValue)
        {
            dynamic value = jsonContent?[valueName];
            // Text that does not parse throws FormatException instead of returning the default.
            return value is null ? defaultValue : (long)long.Parse(value.ToString());
        }

        public static double ReadDouble(dynamic jsonContent, string valueName, double defaultValue)
        {
            dynamic value = jsonContent?[valueName];
            return value is null ? defaultValue : (double)double.Parse(value.ToString());
        }

        public static bool ReadBool(dynamic jsonContent, string valueName, bool defaultValue)
        {
            dynamic value = jsonContent?[valueName];
            return value is null ? defaultValue : (bool)bool.Parse(value.ToString());
        }
    }
}
