/*
 * Holds a journal entry's type, description, and start and end times. The constructor sets empty
 * strings and DateTime.MinValue as the unset markers. IsDirty reports whether any field has left
 * its marker, and ToString prints all four fields regardless.
 */
using System;
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
    public class Journal
    {
        public Journal()
        {
            JournalType = string.Empty;
            JournalTypeDescription = string.Empty;
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
        }

        public DateTime EndTime { get; set; }
        public string JournalType { get; set; }
        public string JournalTypeDescription { get; set; }
        public DateTime StartTime { get; set; }

        /// <summary>
        /// A fresh instance returns false. Setting any one field, such as StartTime, makes it
        /// return true.
        /// </summary>
        public bool IsDirty()
        {
            return !string.IsNullOrEmpty(JournalType)
                   || !string.IsNullOrEmpty(JournalTypeDescription)
                   || StartTime != DateTime.MinValue
                   || EndTime != DateTime.MinValue;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Organizer:");
            sb.AppendLine($"StartTime:\t{StartTime}");
            sb.AppendLine($"EndTime:\t{EndTime}");
            sb.AppendLine("JournalType:\t" + JournalType);
            sb.AppendLine("JournalTypeDescription:\t" + JournalTypeDescription);

            return sb.ToString();
        }
    }
}
