/*
 * Base for the Rms info objects that read values out of an XML document. Each instance is bound to
 * a root and a sub node name, and GetPropertyValue finds a named child element under them. The
 * typed helpers turn that text into dates, longs, display strings or bools. Derived classes
 * override SetProperties, call the base first, then fill their own properties.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using IXVARO.Licensing.Sentinel.Rms;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public abstract class RmsInfoBase
    {
        /// <summary>
        /// Element names that scope every lookup: values are searched inside the sub node, which
        /// lies inside the root node.
        /// </summary>
        protected readonly string RootNodeName;
        protected readonly string SubNodeName;

        protected RmsInfoBase(string rootNodeName, string subNodeName)
        {
            RootNodeName = rootNodeName;
            SubNodeName = subNodeName;
        }

        protected DateTime GetDateTimePropertyValue(XDocument document, string propertyName)
        {
            var value = GetPropertyValue(document, propertyName);
            
            if (long.TryParse(value, out var longValue))
            {
                // A negative value maps to DateTime.MaxValue and zero maps to DateTime.MinValue.
                if (longValue < 0)
                {
                    return DateTime.MaxValue;
                }
                if (longValue == 0)
                {
                    return DateTime.MinValue;
                }

                // Positive values are seconds since 1970-01-01, which ToLocalTime treats as UTC.
                // For example, 86400 gives 1970-01-02 00:00 UTC, converted to local time.
                var date = new DateTime(1970, 1, 1);
                date = date.AddSeconds(longValue);
                return date.ToLocalTime();
            }

            // For non-numeric text, "never" in any case maps to MaxValue. Anything else, including
            // the empty string from a missing element, maps to MinValue.
            return value.Equals("never", StringComparison.OrdinalIgnoreCase) ? DateTime.MaxValue : DateTime.MinValue;
        }

        protected string GetDateTimePropertyValueAsString(XDocument document, string propertyName)
        {
            // Uses the current culture's general date pattern. If the conversion throws, for
            // example when the seconds are too large for AddSeconds, the raw element text is
            // returned instead.
            try
            {
                var dateTime = GetDateTimePropertyValue(document, propertyName);
                return dateTime.ToString("G");
            }
            catch
            {
                return GetPropertyValue(document, propertyName);
            }
        }

        /// <summary>
        /// Provides a long representation for a specific property value, that might return a string value,
        /// e.g. "no limit" or a proper "1888"
        /// </summary>
        protected long GetLongValue(XDocument document, string propertyName)
        {
            var stringValue = GetPropertyValue(document, propertyName);

            if (long.TryParse(stringValue, out var longValue))
            {
                return longValue;
            }

            // Examples: "1888" gives 1888, "No Limit" gives long.MaxValue, and empty or other text
            // gives 0.
            return stringValue.Equals("no limit", StringComparison.OrdinalIgnoreCase) ? long.MaxValue : 0;
        }

        protected string GetNumberAsString(XDocument document, string propertyName)
        {
            var value = GetPropertyValue(document, propertyName);
            try
            {
                // Empty or non-numeric text makes Convert.ToInt64 throw, so that text comes back
                // unchanged. A number equal to RmsCore.SentinelLicenseCountMax becomes "No Limit",
                // and any other number, such as 42, becomes "42".
                var number = Convert.ToInt64(value);
                return number == RmsCore.SentinelLicenseCountMax ? "No Limit" : number.ToString();
            }
            catch (Exception)
            {
                return value;
            }
        }

        protected virtual string GetPropertyValue(XDocument document, string propertyName)
        {
            // FirstOrDefault takes only the first sub node's result. If that node lacks the
            // element, the answer is an empty string even when a later sub node has it. The result
            // is never null.
            return document.Descendants(RootNodeName).Descendants(SubNodeName).Select(node => node.XPathSelectElement(propertyName)).FirstOrDefault()?.Value ?? string.Empty;
        }

        protected bool GetYesOrNoAsBool(XDocument document, string propertyName)
        {
            // The comparison ignores case, so "Yes" and "YES" are true; anything else, including
            // an empty value, is false.
            return GetPropertyValue(document, propertyName).ToLowerInvariant() == "yes";
        }

        protected virtual void SetProperties(XDocument document)
        {
            // With a null document, no checks run here. Otherwise the root node name is checked
            // through ThrowIfNoNodesWithName before any derived class reads values.
            if (document == null) return;

            document.ThrowIfNoNodesWithName(RootNodeName);
        }

        public override string ToString() => JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}
