using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using VELMELIA.GenUtils.Encryption;

namespace VELMELIA.GenUtils.Configuration
{
    /// <summary>
    /// Loads and saves the [IniField] properties (public or not) of a settings container through
    /// an INI handler.
    /// </summary>
    internal sealed class IniConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// NonPublic is included so private and internal settings properties are loaded and saved
        /// too. Static properties are never visited.
        /// </summary>
        private const BindingFlags PropertyFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly IEncryptor Encryptor;
        private readonly IIniHandler IniHandler;
        private readonly IConfigurationSettingsContainer SettingsContainer;

        internal IniConfigurationProvider(IIniHandler iniHandler, IEncryptor encryptor, IConfigurationSettingsContainer settingsContainer)
        {
            IniHandler = iniHandler;
            Encryptor = encryptor;
            SettingsContainer = settingsContainer;
        }

        public void Load()
        {
            foreach (var (property, field) in GetFields())
            {
                // A property without a setter only reads the file through its getter.
                if (property.SetMethod == null)
                {
                    continue;
                }

                // When the attribute gives no key, the property name is the key.
                var key = field.Key ?? property.Name;
                // Exceptions that are already IniSerializationException pass through unchanged.
                // Other exceptions are wrapped with the section, the key and the file path.
                try
                {
                    property.SetValue(SettingsContainer, ReadValue(property.PropertyType, field, key));
                }
                catch (Exception ex) when (!(ex is IniSerializationException))
                {
                    throw new IniSerializationException($"Could not read [{field.Section}] {key} from {IniHandler.Path}.", ex);
                }
            }
        }

        public void Save()
        {
            foreach (var (property, field) in GetFields())
            {
                // Properties missing either accessor are skipped, so a value is written only where
                // Load can read it back.
                if (property.GetMethod == null || property.SetMethod == null)
                {
                    continue;
                }

                var key = field.Key ?? property.Name;
                var value = property.GetValue(SettingsContainer);
                // bool values go through SetBit and not through text, matching the GetBit read in
                // ReadValue.
                if (value is bool bit)
                {
                    IniHandler.SetBit(field.Section, key, bit);
                    continue;
                }

                // The invariant culture keeps numbers readable on any machine, matching ReadValue.
                // A null value is written as an empty string.
                var text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
                // A Protected field is stored as plain text when no encryptor is set.
                if (field.Protected && Encryptor != null)
                {
                    text = Encryptor.Encrypt(text);
                }

                IniHandler.SetString(field.Section, key, text);
            }
        }

        private object ReadValue(Type type, IniFieldAttribute field, string key)
        {
            var defaultText = Convert.ToString(field.DefaultValue, CultureInfo.InvariantCulture);

            // bool and int return early, so they are never decrypted, even when marked Protected.
            // A default that is not a bool reads as false.
            if (type == typeof(bool))
            {
                return IniHandler.GetBit(field.Section, key, field.DefaultValue is bool b && b);
            }

            if (type == typeof(int))
            {
                // A default that is not numeric throws here, and Load wraps the exception.
                return IniHandler.GetInt32(field.Section, key, Convert.ToInt32(field.DefaultValue ?? 0, CultureInfo.InvariantCulture));
            }

            var text = IniHandler.GetString(field.Section, key, null);
            // Only text found in the file is decrypted; defaultText is used as it is.
            if (text == null)
            {
                text = defaultText;
            }
            else if (field.Protected && Encryptor != null)
            {
                text = Encryptor.Decrypt(text);
            }

            if (type == typeof(string))
            {
                return text;
            }

            // For int?, target is int.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (string.IsNullOrEmpty(text))
            {
                // Empty text gives the default of a non-nullable value type (0 for decimal) and
                // null for Nullable or reference types.
                return type.IsValueType && target == type ? Activator.CreateInstance(type) : null;
            }

            // Enum names match ignoring case, so "red" parses to Red. Other targets parse with the
            // invariant culture, so "1.5" reads as 1.5 on any machine.
            return target.IsEnum
                ? Enum.Parse(target, text, true)
                : Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Properties without [IniField] are never loaded or saved.
        /// </summary>
        private IEnumerable<(PropertyInfo, IniFieldAttribute)> GetFields()
            => SettingsContainer.GetType().GetProperties(PropertyFlags)
                .Select(p => (p, p.GetCustomAttribute<IniFieldAttribute>()))
                .Where(x => x.Item2 != null);
    }
}
