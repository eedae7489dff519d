namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    using System;
    using System.Collections.Generic;

    using ZalsaRen.Analytics.EmailThreading.Objects;

    /// <summary>
    /// The header data of one stored message as read for export: its index, sent time, subject,
    /// sender, recipients, attachments and conversants.
    /// </summary>
    public class MessageHeaderInfo
    {
        /// <summary>
        /// No argument is checked. Nulls are stored as given.
        /// </summary>
        public MessageHeaderInfo(
            int index,
            DateTime sent,
            string subject,
            NameSet from,
            IEnumerable<NameSet> to,
            IEnumerable<NameSet> cc,
            IEnumerable<NameSet> bcc,
            IEnumerable<string> attachments,
            IEnumerable<NameSet> conversants)
        {
            Index = index;
            Sent = sent;
            Subject = subject;
            From = from;
            To = to;
            Cc = cc;
            Bcc = bcc;
            Attachments = attachments;
            Conversants = conversants;
        }

        /// <summary>
        /// The setters are private, so the values are fixed after construction. The collections are
        /// held exactly as passed to the constructor.
        /// </summary>
        public int Index { get; private set; }
        public DateTime Sent { get; private set; }
        public string Subject { get; private set; }
        public NameSet From { get; private set; }
        public IEnumerable<NameSet> To { get; private set; }
        public IEnumerable<NameSet> Cc { get; private set; }
        public IEnumerable<NameSet> Bcc { get; private set; }
        public IEnumerable<string> Attachments { get; private set; }
        public IEnumerable<NameSet> Conversants { get; private set; }
    }
}
