namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
    using System;
    using System.Collections.Generic;

    using ZalsaRen.Analytics.EmailThreading.Objects;

    /// <summary>
    /// One row of the threading export, written by <see cref="IExportFormattingEngine.WriteRecord"/>.
    /// </summary>
    public class ExportRecord
    {
        public string DocId { get; set; }
        /// <summary>
        /// The nullable fields let a record leave a value unset. Null is distinct from false or
        /// zero.
        /// </summary>
        public bool? IsMessage { get; set; }
        public int? MessageId { get; set; }
        public int? ThreadId { get; set; }
        public int? ThreadSize { get; set; }
        public int? ThreadSort { get; set; }
        public string ThreadIndex { get; set; }
        public DateTime? ThreadModificationDate { get; set; }
        /// <summary>
        /// ParentId is a string, while MessageId and ThreadId are numbers.
        /// </summary>
        public string ParentId { get; set; }
        public bool? Inclusive { get; set; }
        public string InclusiveReason { get; set; }
        public DateTime? Sent { get; set; }
        public NameSet From { get; set; }
        public IEnumerable<NameSet> To { get; set; }
        public IEnumerable<NameSet> Cc { get; set; }
        public IEnumerable<NameSet> Bcc { get; set; }
        public string Subject { get; set; }
        public IEnumerable<string> Attachments { get; set; }
        public IEnumerable<NameSet> Conversants { get; set; }
        public string LoadName { get; set; }
    }
}
