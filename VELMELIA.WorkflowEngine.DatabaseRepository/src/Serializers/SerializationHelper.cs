/*
 * Packs a row's field values into one '|'-separated string and splits such a string back into a
 * checked number of fields, each then parsed as an int, a bool or a non-blank string. Writing is
 * static; reading uses an instance holding one serialized string and a class name, both quoted in
 * every failure message. Each failed check throws InvalidSerializationStringException, so each
 * parse method returns only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Serializers
{
    internal sealed class SerializationHelper
    {
        /// <summary>
        /// Set from the const Separator, which is fixed at compile time, so the order of these two
        /// declarations does not matter.
        /// </summary>
        private static readonly string SeparatorString = Separator.ToString();
        private const char Separator = '|';
        private readonly string ClassName;
        private readonly string SerializedString;

        internal SerializationHelper(string serializedString, string className)
        {
            SerializedString = serializedString;
            ClassName = className;
        }

        /// <summary>
        /// Only a row whose values hold a '|' is escaped ('\' and '|' each get a '\' before them),
        /// so every other row is written as before, backslashes in paths included.
        /// </summary>
        internal static string ToSerializedString(params string[] values)
        {
            // Example: "a|b" and "c" give "a\|b|c". A null value stays null through the Replace
            // calls, and string.Join writes it as empty.
            if (values.Any(x => x != null && x.Contains(SeparatorString)))
                values = values.Select(x => x?.Replace("\\", "\\\\").Replace(SeparatorString, "\\" + SeparatorString)).ToArray();
            return string.Join(SeparatorString, values);
        }

        internal bool GetBoolValue(string rawValue)
        {
            if (!bool.TryParse(rawValue, out bool boolVal))
            {
                ThrowInvalidSerializationString(rawValue + " is not a bool.");
            }
            return boolVal;
        }

        internal IList<string> GetDeserializedValues(int expectedNumberOfValues)
        {
            if (string.IsNullOrWhiteSpace(SerializedString))
            {
                ThrowInvalidSerializationString("String is null or empty.");
            }

            string[] deserializedValues = SerializedString.Split(Separator);
            // More fields than expected means an escaped row: it splits only at a '|' that is
            // not escaped, and each field drops its escapes.
            if (deserializedValues.Length > expectedNumberOfValues)
                deserializedValues = Regex.Split(SerializedString, @"(?<=(?<!\\)(?:\\\\)*)\|").Select(x => Regex.Replace(x, @"\\([\\|])", "$1")).ToArray();

            if (deserializedValues.Length != expectedNumberOfValues)
            {
                ThrowInvalidSerializationString($"Actual number of values ({deserializedValues.Length}) does not match the expected number of values ({expectedNumberOfValues}).");
            }
            return deserializedValues;
        }

        internal int GetIntValue(string rawValue)
        {
            if (!int.TryParse(rawValue, out int intVal))
            {
                ThrowInvalidSerializationString(rawValue + " is not an int.");
            }
            return intVal;
        }

        internal string GetStringWithContents(string rawValue)
        {
            if (string.IsNullOrWhiteSpace(rawValue))
            {
                ThrowInvalidSerializationString("One of the values is empty or whitespace and should not be.");
            }
            return rawValue;
        }

        private void ThrowInvalidSerializationString(string additionalMessage = "")
        {
            throw new InvalidSerializationStringException(
                $"Invalid string for {ClassName}: {SerializedString}. {additionalMessage}");
        }
    }
}
