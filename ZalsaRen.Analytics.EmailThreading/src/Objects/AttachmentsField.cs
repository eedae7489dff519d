using System.Collections.Generic;
using System.Linq;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents a list of attachments in the header of a message.
    /// </summary>
    public class AttachmentsField : Threader.HeaderField
    {
        private readonly string[] _attachments;

        /// <summary>
        /// Gets the list of attachments.
        /// </summary>
        public IEnumerable<string> Attachments
        {
            get { return _attachments.AsEnumerable(); }
        }

        public override Threader.FieldType Type
        {
            get { return Threader.FieldType.Attachment; }
        }

        /// <summary>
        /// Always false, even when the attachment list is empty.
        /// </summary>
        public override bool IsEmpty
        {
            get { return false; }
        }

        public AttachmentsField(IEnumerable<string> attachments)
        {
            // Copied to an array so that later changes to the passed sequence do not affect the
            // field. A null argument throws.
            _attachments = attachments.ToArray();
        }
    }    
}
