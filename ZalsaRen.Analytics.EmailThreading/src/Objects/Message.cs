/*
 * Holds one email as an immutable record of its header fields, body paragraph, attachments and an
 * optional quoted earlier message, so each Message heads a chain linked through Quotation. Both
 * constructors end in the internal one: the public one takes a parsed Header and leaves the id,
 * group ID and conversation index unset, with a load id of -1. SetValues builds a new Message from
 * the current one with chosen fields replaced. ConcatenateAllBodies and GetAllBodies walk the
 * quotation chain. Attachment hashes are the only field that can change after construction, and
 * only while still unset. Equality and hashing rest on DocID alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalsaRen.Analytics.EmailThreading.Processing;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    public class Message
    {
        internal const int MaximumDocIdLength = 128;
        internal const int MaximumSubjectLength = 384;

        private readonly int? _id;
        private readonly int? _groupId;
        private readonly string _docId;
        private readonly DateTime _sent;
        private readonly string _subject;
        private readonly NameSet _from;
        private readonly NameSet[] _to;
        private readonly NameSet[] _cc;
        private readonly NameSet[] _bcc;
        private readonly Paragraph _body;
        private readonly string _attachParentId;
        private readonly string[] _attachments;
        private string[] _attachmentHashes;
        private readonly Message _quotation;
        private readonly string _conversationIndex;
        private readonly int _loadId;

        /// <summary>
        /// Construct a Message for use in linear threading algorithm.
        /// </summary>
        public Message(string docId, Header header, Paragraph body, Message quotation = null, IEnumerable<string> attachmentHashes = null)
            : this(null, null, docId, header.Sent, header.Subject, header.From, header.To, header.Cc, header.Bcc, body, null, header.Attachments, quotation, null, -1, attachmentHashes)
        {
        }

        /// <summary>
        /// Construct a Message from the database.
        /// </summary>
        internal Message(int? id, int? groupId, string docId, DateTime sent, string subject, NameSet from, IEnumerable<NameSet> to, IEnumerable<NameSet> cc, IEnumerable<NameSet> bcc, Paragraph body, string attachParentId, IEnumerable<string> attachments, Message quotation, string conversationIndex, int loadId, IEnumerable<string> attachmentHashes)
        {
            // docId, subject, to, cc, bcc and attachments are all dereferenced here, so none may
            // be null. An overlong docId is rejected, while an overlong subject is only shortened.
            if (docId.Length > MaximumDocIdLength)
            {
                throw new ArgumentException("Value is too long", nameof(docId));
            }

            if (subject.Length > MaximumSubjectLength)
            {
                subject = subject.Substring(0, MaximumSubjectLength);
            }

            _id = id;
            _groupId = groupId;
            _docId = docId;
            _sent = sent;
            // The subject is cut twice. A 450-character subject is first cut to 384, then Trim
            // cuts it to 197 characters plus "...", so a stored subject never exceeds 200
            // characters.
            _subject = Trim(subject, 200);
            _from = from;
            _to = to.ToArray();
            _cc = cc.ToArray();
            _bcc = bcc.ToArray();
            _body = body;
            // An attachParentId equal to the message's own docId is dropped, so IsAttachment stays
            // false for such a self-reference.
            if (attachParentId != docId)
            {
                _attachParentId = attachParentId;
            }
            _attachments = attachments.ToArray();
            // Null hashes stay null so that SetAttachmentHashes can fill them later.
            _attachmentHashes = attachmentHashes != null ? attachmentHashes.ToArray() : null;
            _quotation = quotation;
            _loadId = loadId;
            // An empty conversation index is stored as null.
            if (!string.IsNullOrEmpty(conversationIndex))
            {
                _conversationIndex = conversationIndex;
            }
        }

        /// <summary>
        /// Returns the subject unchanged when it fits. Otherwise it keeps maxLength - 3 characters
        /// and appends "...". For example, 250 characters with a limit of 200 become 197 + 3 = 200.
        /// maxLength must be at least 3.
        /// </summary>
        private string Trim(string subject, int maxLength)
        {
            if (subject.Length <= maxLength)
            {
                return subject;
            }
            return subject.Substring(0, maxLength - 3) + "...";
        }

        public int Id
        {
            get
            {
                // Messages built through the public constructor have no id, so reading Id on them
                // throws.
                if (!_id.HasValue)
                {
                    throw new InvalidOperationException("Message has no ID");
                }
                return _id.Value;
            }
        }

        /// <summary>
        /// The ID of the root message. Used to keep threads separated.
        /// </summary>
        public int? GroupID
        {
            get { return _groupId; }
        }

        public string DocID
        {
            get { return _docId; }
        }

        public DateTime Sent
        {
            get { return _sent; }
        }

        public string Subject
        {
            get { return _subject; }
        }

        public NameSet From
        {
            get { return _from; }
        }

        public IList<NameSet> To
        {
            get { return _to; }
        }

        public IList<NameSet> Cc
        {
            get { return _cc; }
        }

        public IList<NameSet> Bcc
        {
            get { return _bcc; }
        }

        public Paragraph Body
        {
            get { return _body; }
        }

        public string AttachParentId
        {
            get { return _attachParentId; }
        }

        public IList<string> Attachments
        {
            get { return _attachments; }
        }

        public string[] AttachmentHashes
        {
            get { return _attachmentHashes; }
        }

        public Message Quotation
        {
            get { return _quotation; }
        }

        public string ConversationIndex
        {
            get { return _conversationIndex; }
        }

        public int LoadId
        {
            get { return _loadId; }
        }

        public IEnumerable<NameSet> Recipients
        {
            get { return To.Concat(Cc).Concat(Bcc); }
        }

        public bool IsDistinct
        {
            get
            {
                // A message with a group ID but no id throws from Id here.
                if (GroupID.HasValue)
                {
                    return GroupID.Value == Id;
                }
                // A message without a group ID counts as the root of its own group.
                return true;
            }
        }

        public bool IsAttachment
        {
            get { return _attachParentId != null; }
        }

        public void SetAttachmentHashes(IEnumerable<string> hashes)
        {
            // Only the first call takes effect, so hashes given at construction are never
            // replaced.
            if (_attachmentHashes == null)
            {
                _attachmentHashes = hashes.ToArray();
            }
        }

        /// <summary>
        /// For finding duplicates in the linear approach, this concatenates
        /// the current and all quoted bodies.
        /// </summary>
        public string ConcatenateAllBodies()
        {
            // Puts each body's clean text on its own line, starting with this message and
            // following Quotation links. Every message in the chain must have a non-null Body.
            StringBuilder retVal = new StringBuilder();
            Message msg = this;
            while (msg != null)
            {
                retVal.AppendLine(msg.Body.ToString());
                msg = msg.Quotation;
            }
            return retVal.ToString();
        }

        /// <summary>
        /// Yields lazily, in the same order as ConcatenateAllBodies: this body first, then each
        /// quoted body.
        /// </summary>
        public IEnumerable<Paragraph> GetAllBodies()
        {
            Message msg = this;
            while (msg != null)
            {
                yield return msg.Body;
                msg = msg.Quotation;
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Message))
            {
                return false;
            }

            Message msg = (Message)obj;
            // Two Messages with the same DocID are equal even if their ids, bodies or recipients
            // differ. GetHashCode uses the same key, so hash sets collapse them.
            return DocID == msg.DocID;
        }

        public override int GetHashCode()
        {
            return DocID.GetHashCode();
        }

        public Message SetValues(int? id = default(int?), NameSet from = null, Paragraph body = null, IEnumerable<NameSet> to = null, IEnumerable<NameSet> cc = null, IEnumerable<NameSet> bcc = null, Message quotation = null, string conversationIndex = null, int? loadId = null, int? groupId = null)
        {
            // A null argument keeps the current value, so no field can be cleared to null through
            // this method. The docId, sent time, subject, attachments and attachment hashes are
            // always carried over unchanged. The subject is already 200 characters or fewer, so
            // the constructor leaves it as it is. loadId.Value cannot fail because LoadId is a
            // non-nullable int.
            id = id ?? _id;
            from = from ?? From;
            body = body ?? Body;
            to = to ?? To;
            cc = cc ?? Cc;
            bcc = bcc ?? Bcc;
            quotation = quotation ?? Quotation;
            conversationIndex = conversationIndex ?? ConversationIndex;
            loadId = loadId ?? LoadId;
            groupId = groupId ?? GroupID;
            return new Message(id, groupId, _docId, _sent, _subject, from, to, cc, bcc, body, _attachParentId, _attachments, quotation, conversationIndex, loadId.Value, _attachmentHashes);
        }

        #region String methods

        /// <summary>
        /// Recurses into Quotation, so the output nests the whole quoted chain. A null From or Body
        /// prints as empty text.
        /// </summary>
        public override string ToString()
        {
            var retVal = new StringBuilder();
            retVal.AppendLine("[DOCID: " + DocID + "]");
            retVal.AppendLine("[SENT: " + Sent.ToString() + "]");
            retVal.AppendLine("[FROM: " + From?.ToString() + "]");
            retVal.AppendLine("[TO: " + String.Join("; ", To) + "]");
            retVal.AppendLine("[CC: " + String.Join("; ", Cc) + "]");
            retVal.AppendLine("[BCC: " + String.Join("; ", Bcc) + "]");
            retVal.AppendLine("[ATTACHMENTS: " + String.Join("; ", Attachments) + "]");
            retVal.AppendLine("[SUBJECT: " + Subject + "]");
            retVal.AppendLine("[BODY:] ");
            retVal.AppendLine("\t" + Body?.ToString() + Environment.NewLine);
            retVal.AppendLine("[/BODY]");
            if (Quotation != null)
            {
                retVal.AppendLine("[QUOTATION:]");
                retVal.AppendLine(Quotation.ToString());
            }
            return retVal.ToString();
        }
        #endregion
    }
}
