/*
 * Header field that holds a subject string exactly as given.
 */
using System;

namespace Threader
{
    public class SubjectField : HeaderField
    {
        readonly string _subject;

        public string Subject { get { return _subject; } }

        public override FieldType Type { get { return FieldType.Subject; } }

        public override bool IsEmpty
        {
            // Always false, even for an empty or null subject.
            get { return false; }
        }

        public SubjectField (string content)
        {
            _subject = content;
        }
    }
}
