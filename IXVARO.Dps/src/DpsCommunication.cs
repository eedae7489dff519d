using System;
using System.Collections.Generic;
using IXVARO.EdaData.Communication;

namespace IXVARO.Dps
{
    /// <summary>
    /// A message or call record produced by a chat or mobile extraction; its attachments are
    /// created through NewFileAttachment so that they inherit this record's filters and compound
    /// state.
    /// </summary>
    public class DpsCommunication : DpsDocument
    {
        /// <summary>
        /// Unique identifier assigned by the source
        /// </summary>
        public string EntryId { get; set; } = string.Empty;
        public string Imei { get; set; } = string.Empty;
        /// <summary>
        /// Unique Thread Identifier By Day
        /// </summary>
        public string DailyThreadId { get; set; } = string.Empty;
        /// <summary>
        /// Unique Thread Identifier across entire conversation
        /// </summary>
        public string MasterThreadId { get; set; } = string.Empty;
        public CommunicationType CommunicationType { get; set; }
        public string Application { get; set; } = string.Empty;
        /// <summary>
        /// As defined by EDASQL.Data.Communication.CommunicationFrom
        /// </summary>
        public string From { get; set; } = string.Empty;
        public string ContactFrom { get; set; } = string.Empty;
        /// <summary>
        /// As defined by EDASQL.Data.Communication.CommunicationTo
        /// Client Communications message records do not store a receiver in this value.
        /// </summary>
        public string To { get; set; } = string.Empty;
        public string ContactTo { get; set; } = string.Empty;
        public string CallDuration { get; set; } = string.Empty;
        public DateTime DateSent { get; set; }
        public string Status { get; set; } = string.Empty;

        public bool Deleted { get; set; }

        public List<string> AttachmentHashes { get; } = new List<string>();

        /// <summary>
        /// Passing null leaves Parent unset, so a record made this way is a root with Depth 0 and
        /// an empty CompositeUri.
        /// </summary>
        public DpsCommunication() : this(null) { }

        internal DpsCommunication(DpsDocument parent) : base(parent) { }

        public DpsDocument NewFileAttachment(int embedOffset, string locator, string fileTitle, long size, DateTime created = default(DateTime), DateTime lastMod = default(DateTime))
        {
            // An empty title is replaced with one built from the offset, so attachments of the
            // same message get distinct composite names; offset 3 gives "Untitled Attachment (3)".
            if (string.IsNullOrWhiteSpace(fileTitle)) fileTitle = $"Untitled Attachment ({embedOffset})";
            var attachDoc = new DpsDocument(this)
            {
                FileTitle = fileTitle,
                Size = size,
                EmbedOffset = embedOffset,
                UriLocator = locator,
            };

            // Attachment dates are treated as local time unless they carry a zone; when neither
            // date is valid the attachment takes this message's dates instead of keeping MinValue.
            if (!attachDoc.UpdateDates(created, lastMod, DocDateSource.ArchiveEntry, false, default(DateTime)))
            {
                //Set the attachment dates to match this email
                attachDoc.Created = this.Created;
                attachDoc.LastMod = this.LastMod;
                attachDoc.DateSource = DocDateSource.Parent;
            }

            return attachDoc;
        }
    }
}
