/*
 * Plain container for email and meeting properties that Document fills only when an email row
 * exists; appointment fields are null for a plain email, and most text fields arrive trimmed.
 */
using System;
using EdaIntegrationContract.Document;

namespace Ixvaro.EdaIntegration.Document
{
    internal class EmailMetadata : IEmailMetadata
    {
        public DateTime? AppointmentEnd { get; set; }

        public string AppointmentLocation { get; set; }

        public string AppointmentOptional { get; set; }

        public string AppointmentOrganizer { get; set; }

        public string AppointmentRequired { get; set; }

        public DateTime? AppointmentStart { get; set; }

        public string AppointmentType { get; set; }

        /// <summary>
        /// Copied as-is from the email row's Attach field, without trimming.
        /// </summary>
        public string Attachments { get; set; }

        public string BCC { get; set; }

        public string CC { get; set; }

        public long CodePage { get; set; }

        /// <summary>
        /// The three conversation fields are copied untrimmed, unlike the address and header
        /// fields.
        /// </summary>
        public string ConversationId { get; set; }

        public string ConversationIndex { get; set; }

        public string ConversationTopic { get; set; }

        public bool DeliveryReceipt { get; set; }

        public string EmailClient { get; set; }

        public string EntryId { get; set; }

        public string From { get; set; }

        public string FromDomain { get; set; }

        public string Headers { get; set; }

        public long IconIndex { get; set; }

        /// <summary>
        /// Importance and Sensitivity keep the raw numbers; ImportanceValue and SensitivityValue
        /// hold the strings Document derives from them through DpsEmail.
        /// </summary>
        public int Importance { get; set; }

        public string ImportanceValue { get; set; }

        public string InReplyToId { get; set; }

        public string InternetMessageId { get; set; }

        public string MessageClass { get; set; }

        public bool ReadReceipt { get; set; }

        public DateTime? Received { get; set; }

        public int Sensitivity { get; set; }

        public string SensitivityValue { get; set; }

        public DateTime? Sent { get; set; }

        public string Subject { get; set; }

        public string To { get; set; }

        public bool UnRead { get; set; }

        public bool UnSent { get; set; }
    }
}
