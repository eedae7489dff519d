/*
 * Base class for metadata containers that report their values as a name-to-text dictionary. The
 * helpers add a value only when it is meaningful, so each GetFields result lists only the fields
 * that hold data.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public abstract class MetaContainerBase
    {
        public abstract Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F");

        public const string DefaultDateTimeFormat = "F";

        protected static void AddIfNotNullOrWhiteSpace(Dictionary<string, string> target, string key, string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                // The indexer overwrites an existing key instead of throwing, so a repeated key
                // keeps its last value.
                target[key] = value;
            }
        }

        protected static void AddIfDateIsValid(Dictionary<string, string> target, string key, DateTime value, string dateTimeFormat = DefaultDateTimeFormat)
        {
            // DateTime.MinValue means no date, so it is never formatted.
            if (value != DateTime.MinValue)
            {
                target[key] = value.ToString(dateTimeFormat);
            }
        }

        /// <summary>
        /// Zero and negative values are treated as unset and left out.
        /// </summary>
        protected static void AddIfGreaterThanZero(Dictionary<string, string> target, string key, int value)
        {
            if (value > 0)
            {
                target[key] = value.ToString();
            }
        }

        protected static void AddIfGreaterThanZero(Dictionary<string, string> target, string key, long value)
        {
            if (value > 0)
            {
                target[key] = value.ToString();
            }
        }
    }
}
