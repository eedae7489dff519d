using System;
using ZalsaRen.Analytics.EmailThreading.Parsing;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents part of the header of a message denoting the sender.
    /// </summary>
    public class FromField : Threader.HeaderField
    {
        private readonly NameSet _value;
        /// <summary>
        /// An optional sent time carried with the sender. When set, it replaces Header.Sent.
        /// </summary>
        public readonly DateTime? Date;

        /// <summary>
        /// Gets the contact in the header denoting the sender of the message.
        /// </summary>
        public NameSet Value
        {
            get { return _value; }
        }

        public override Threader.FieldType Type
        {
            get { return Threader.FieldType.Sender; }
        }

        public override bool IsEmpty
        {
            // Always false, even when the NameSet is null.
            get { return false; }
        }

        public FromField(NameSet set, DateTime? date = null)
        {
            _value = set;
            Date = date;
        }
    }
}
