using System;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// Represents a collection of Docs.
    /// </summary>
    public class DocSet : IEquatable<DocSet>
    {
        private readonly int _id;
        private readonly DocSetStatus _status;

        /// <summary>
        /// A unique identifier for this set.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The DocSet's current status.
        /// </summary>
        public DocSetStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Sets the Id and status
        /// </summary>
        /// <param name="id"></param>
        /// <param name="status"></param>
        public DocSet(int id, DocSetStatus status)
        {
            _id = id;
            _status = status;
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public bool Equals(DocSet other)
        {
            if (other == null) { return false; }

            if (ReferenceEquals(this, other)) { return true; }

            // Two sets are equal when their Ids match, whatever their Status.
            return _id == other._id;
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public override bool Equals(object obj) { return obj is DocSet && Equals(obj as DocSet); }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator ==(DocSet s1, DocSet s2)
        {
            // Null on the left must be handled here; calling Equals on it would throw.
            if (ReferenceEquals(s1, null))
            {
                if (ReferenceEquals(s2, null)) return true;
                return false;
            }

            return s1.Equals(s2);
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator !=(DocSet s1, DocSet s2)
        {
            return !(s1 == s2);
        }

        /// <summary>
        /// Returns a hash code for this DocSet
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes on the Id alone, matching Equals, so sets differing only in Status land in
            // the same bucket.
            return _id.GetHashCode();
        }
    }
}
