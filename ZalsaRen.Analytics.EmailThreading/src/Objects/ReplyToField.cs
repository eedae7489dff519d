using ZalsaRen.Analytics.EmailThreading.Parsing;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents part of the header of a message denoting the reply-to name.
    /// </summary>
    public class ReplyToField : Threader.HeaderField
    {
        private readonly NameSet _value;

        /// <summary>
        /// Gets the reply-to contact in this instance.
        /// </summary>
        public NameSet Value
        {
            get { return _value; }
        }

        public override Threader.FieldType Type
        {
            get { return Threader.FieldType.ReplyTo; }
        }

        public override bool IsEmpty
        {
            get { return false; }
        }

        public ReplyToField(NameSet set)
        {
            _value = set;
        }
    }
}
