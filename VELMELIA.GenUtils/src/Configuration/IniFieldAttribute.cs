using System;

namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Binds a property to a key of an INI section. The key defaults to the property name;
    /// DefaultValue is used when the file has no value. Protected values are stored encrypted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IniFieldAttribute : Attribute
    {
        public IniFieldAttribute(string section, object defaultValue, string key = null)
        {
            Section = section;
            DefaultValue = defaultValue;
            Key = key;
        }

        public object DefaultValue { get; }

        public string Key { get; }

        public bool Protected { get; set; }

        public string Section { get; }
    }
}
