/*
 * Journal metadata that reports only its entry type and, when it differs, the type description.
 * StartTime and EndTime are stored but never reported.
 */
using System;
using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    public class Journal : MetaContainerBase
    {
        public string JournalType { get; set; }
        public string JournalTypeDescription { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The timestamp arguments are ignored because no dates are reported.
        /// </summary>
        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this);
        }

        public static Dictionary<string, string> GetFields(Journal JournalData)
        {
            var fields = new Dictionary<string, string>();

            AddIfNotNullOrWhiteSpace(fields, "Entry Type", JournalData.JournalType);

            // The comparison ignores case, so "Phone call" with the description "phone call"
            // reports only "Entry Type".
            if (string.Compare(JournalData.JournalTypeDescription, JournalData.JournalType, true) != 0)
            {
                AddIfNotNullOrWhiteSpace(
                    fields,
                    "Entry Type Description",
                    JournalData.JournalTypeDescription);
            }

            return fields;
        }
        public Journal()
        {
            // Empty defaults are treated as absent by GetFields.
            JournalType = "";
            JournalTypeDescription = "";
        }
    }
}
