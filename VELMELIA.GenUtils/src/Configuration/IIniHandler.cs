namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Reads and writes the values of one INI file by section and key.
    /// </summary>
    public interface IIniHandler
    {
        string Path { get; }

        bool GetBit(string section, string key, bool defaultValue = false);

        int GetInt32(string section, string key, int defaultValue = 0);

        string GetString(string section, string key, string defaultValue = default(string));

        void SetBit(string section, string key, bool value);

        void SetString(string section, string key, string value);
    }
}
