/*
 * Abstract base for parsed header fields, each reporting its FieldType and whether it is empty.
 */
using System;
namespace Threader
{
    public abstract class HeaderField
    {
        public abstract FieldType Type { get; }

        public abstract bool IsEmpty { get; }
    }
}
