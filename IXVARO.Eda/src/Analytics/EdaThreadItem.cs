using System;
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace IXVARO.Eda.Analytics
{
    /// <summary>
    /// One member of an e-mail thread joined with the case's own data for it: an e-mail carries
    /// its subject, sent date and sender; any other document its file name and creation date.
    /// </summary>
    public class EdaThreadItem
    {
        public EdaThreadItem(bool isEmail, ThreadMember member, string subject, DateTime? sent, string from)
        {
            IsEmail = isEmail;
            Subject = subject;
            Sent = sent;
            From = from;

            InventoryId = int.Parse(member.DocId);
            IsInclusiveMessage = member.IsInclusiveMessage;
            IsInclusiveAttach = member.IsInclusiveAttach;
            Level = member.Level;
            ThreadId = member.ThreadId;
            ThreadIndex = member.ThreadIndex;
            ThreadSort = member.ThreadSort;
            ThreadSize = member.ThreadSize;
            ParentId = int.TryParse(member.ParentId, out var parentId) ? parentId : (int?)null;
            MessageId = (member as ThreadEmailMember)?.MessageId;
        }

        public int InventoryId { get; }

        public bool IsEmail { get; }

        public string Subject { get; }

        public DateTime? Sent { get; }

        public string From { get; }

        public bool IsInclusiveMessage { get; }

        public bool IsInclusiveAttach { get; }

        /// <summary>
        /// "Message", "Attachment", "Message, Attachment", or empty when the item is not inclusive.
        /// </summary>
        public string InclusiveReason
        {
            get
            {
                string reason = IsInclusiveMessage ? "Message" : "";
                if (IsInclusiveAttach)
                {
                    reason += (reason.Length == 0 ? "" : ", ") + "Attachment";
                }
                return reason;
            }
        }

        public int Level { get; }

        public int? MessageId { get; }

        public int? ParentId { get; }

        public int ThreadId { get; }

        public string ThreadIndex { get; }

        public int ThreadSize { get; }

        public int ThreadSort { get; }
    }
}
