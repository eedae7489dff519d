/*
 * Recipient header field that holds a fixed set of NameSet entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace Threader
{
    public class ToField : HeaderField
    {
        readonly NameSet[] _names;
        public IEnumerable<NameSet> Names
        {
            get { return _names.AsEnumerable<NameSet>(); }
        }

        public override FieldType Type { get { return FieldType.Recipient; } }

        public override bool IsEmpty
        {
            get { return false; }
        }

        public ToField(IEnumerable<NameSet> names)
        {
            // Copies the names into an array, so later changes to the source sequence are not
            // seen. A null sequence makes ToArray throw ArgumentNullException.
            _names = names.ToArray();
        }
    }
}
