using System.Linq;
using System.Collections.Generic;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents the header for an email message.
    /// </summary>
    public class Header
    {
        private NameSet _from;
        private NameSet[] _to;
        private NameSet[] _cc;
        private NameSet[] _bcc;
        private System.DateTime _sent;
        private string _subject;
        private string[] _attachments;
        /// <summary>
        /// A bit set of every field type passed to Add, including reply-to, which is otherwise
        /// ignored.
        /// </summary>
        private Threader.FieldType _fields;

        /// <summary>
        /// Gets the sender or from contact in this instance.
        /// </summary>
        public NameSet From
        {
            get { return _from; }
        }

        /// <summary>
        /// Gets the recipients or to field in this instance.
        /// </summary>
        // ReSharper disable once MaximumChainedReferences
        public IEnumerable<NameSet> To
        {
            // A missing field reads as an empty sequence rather than null. The same holds for Cc,
            // Bcc and Attachments.
            get { return _to ?? Enumerable.Empty<NameSet>(); }
        }

        /// <summary>
        /// Gets the carbon-copied list of recipients in this instance.
        /// </summary>
        // ReSharper disable once MaximumChainedReferences
        public IEnumerable<NameSet> Cc
        {
            get { return _cc ?? Enumerable.Empty<NameSet>(); }
        }

        /// <summary>
        /// Gets the blind carbon-copied list of recipients in this instance.
        /// </summary>
        // ReSharper disable once MaximumChainedReferences
        public IEnumerable<NameSet> Bcc
        {
            get { return _bcc ?? Enumerable.Empty<NameSet>(); }
        }

        /// <summary>
        /// Gets the date in this instance.
        /// </summary>
        public System.DateTime Sent
        {
            // Stays default(DateTime) when no date or dated sender was added.
            get { return _sent; }
        }

        /// <summary>
        /// Gets the subject in this instance.
        /// </summary>
        public string Subject
        {
            // A missing subject reads as an empty string.
            get { return _subject ?? string.Empty; }
        }

        /// <summary>
        /// Gets the attachments that accompanied the message.
        /// </summary>
        // ReSharper disable once MaximumChainedReferences
        public IEnumerable<string> Attachments
        {
            get { return _attachments ?? Enumerable.Empty<string>(); }
        }

        /// <summary>
        /// Gets the HeaderField types included in this instance of the header.
        /// </summary>
        public Threader.FieldType IncludedFields
        {
            get { return _fields; }
        }

        /// <summary>
        /// Evaluates a header field and specifically adds known field data to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(Threader.HeaderField value)
        {
            if (value == null)
                return;
            // The type bit is recorded before dispatch, so it is set even if the overload then
            // ignores the value.
            _fields |= value.Type;
            // Dynamic dispatch picks the Add overload for the runtime type of the field. A field
            // type with no overload of its own binds back to this method and recurses without end.
            dynamic dynamicSelf = this;
            dynamicSelf.Add((dynamic) value);
        }

        /// <summary>
        /// Adds sender information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(FromField value)
        {
            // Fields added later replace earlier ones. A FromField date and a DateField both set
            // Sent, so whichever is added last wins.
            _from = value.Value;
            if (value.Date != null)
                _sent = value.Date.Value;
        }

        /// <summary>
        /// Adds recipient information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(Threader.ToField value)
        {
            _to = value.Names.ToArray();
        }

        /// <summary>
        /// Adds carbon-copied recipient information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(CcField value)
        {
            _cc = value.Names.ToArray();
        }

        /// <summary>
        /// Adds blind carbon-copied recipient information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(BccField value)
        {
            _bcc = value.Names.ToArray();
        }

        /// <summary>
        /// Adds date information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(DateField value)
        {
            _sent = value.Date;
        }

        /// <summary>
        /// Adds subject information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(Threader.SubjectField value)
        {
            _subject = value.Subject;
        }

        /// <summary>
        /// Adds attachment information to this instance.
        /// </summary>
        /// <param name="value"></param>
        public void Add(AttachmentsField value)
        {
            _attachments = value.Attachments.ToArray();
        }

        /// <summary>
        /// Explicitly handles the reply-to contact.
        /// </summary>
        /// <param name="value"></param>
        public void Add(ReplyToField value)
        {
            // Not currently supporting reply-to.
        }
    }
}
