using System.Collections.Generic;
using System.Linq;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// Represents part of the header of a message denoting list of names (CC).
    /// </summary>
    public class CcField : Threader.HeaderField
    {
        private readonly NameSet[] _names;

        /// <summary>
        /// Gets a list of contacts on the CC list.
        /// </summary>
        public IEnumerable<NameSet> Names
        {
            get { return _names.AsEnumerable(); }
        }

        public override Threader.FieldType Type
        {
            get { return Threader.FieldType.Copyee; }
        }

        public override bool IsEmpty
        {
            // Always false, even when the name list is empty.
            get { return false; }
        }

        public CcField(IEnumerable<NameSet> names)
        {
            // A copy is made so that the field stays fixed. A null argument throws.
            _names = names.ToArray();
        }
    }
}
