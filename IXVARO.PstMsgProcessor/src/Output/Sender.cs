/*
 * Holds a message sender's six address fields: name, address, address type, entry id, search key
 * and SMTP address. It also holds six matching SentRepresenting fields. All twelve are strings
 * initialised to empty. IsDirty looks at one field only, and ToString prints all twelve in a fixed
 * order whether they are set or not.
 */
using System.Text;

namespace IXVARO.PstMsgProcessor.Output
{
    public class Sender
    {
        public Sender()
        {
            AddressType = string.Empty;
            EmailAddress = string.Empty;
            EntryId = string.Empty;
            Name = string.Empty;
            SearchKey = string.Empty;
            SmtpAddress = string.Empty;
            SentRepresentingAddressType = string.Empty;
            SentRepresentingEmailAddress = string.Empty;
            SentRepresentingEntryId = string.Empty;
            SentRepresentingName = string.Empty;
            SentRepresentingSearchKey = string.Empty;
            SentRepresentingSmtpAddress = string.Empty;
        }

        public string AddressType { get; set; }
        public string EmailAddress { get; set; }
        public string EntryId { get; set; }
        /// <summary>
        /// Only EmailAddress counts. A sender with a Name or SmtpAddress but no EmailAddress is not
        /// dirty, and the SentRepresenting fields never affect the result.
        /// </summary>
        public bool IsDirty => !string.IsNullOrEmpty(EmailAddress);
        public string Name { get; set; }

        public string SearchKey { get; set; }
        public string SentRepresentingAddressType { get; set; }

        public string SentRepresentingEmailAddress { get; set; }

        public string SentRepresentingEntryId { get; set; }

        public string SentRepresentingName { get; set; }

        public string SentRepresentingSearchKey { get; set; }

        public string SentRepresentingSmtpAddress { get; set; }

        public string SmtpAddress { get; set; }

        /// <summary>
        /// Unset or null fields print as a bare label, such as "Name: ", because string
        /// concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("AddressType: " + AddressType);
            sb.AppendLine("EmailAddress: " + EmailAddress);
            sb.AppendLine("EntryId: " + EntryId);
            sb.AppendLine("Name: " + Name);
            sb.AppendLine("SearchKey: " + SearchKey);
            sb.AppendLine("SmtpAddress: " + SmtpAddress);
            sb.AppendLine("SentRepresentingAddressType: " + SentRepresentingAddressType);
            sb.AppendLine("SentRepresentingEmailAddress: " + SentRepresentingEmailAddress);
            sb.AppendLine("SentRepresentingEntryId: " + SentRepresentingEntryId);
            sb.AppendLine("SentRepresentingName: " + SentRepresentingName);
            sb.AppendLine("SentRepresentingSearchKey: " + SentRepresentingSearchKey);
            sb.AppendLine("SentRepresentingSmtpAddress: " + SentRepresentingSmtpAddress);

            return sb.ToString();
        }
    }
}
