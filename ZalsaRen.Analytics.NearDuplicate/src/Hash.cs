using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// Represents a unique blob of data
    /// </summary>
    public sealed class Hash : IEquatable<Hash>
    {
        private readonly int _id;
        private readonly int _docSetID;
        private readonly byte[] _hash;
        private readonly ReadOnlyCollection<byte> _hashCode;
        
        /// <summary>
        /// The unique identifier for this hash.
        /// </summary>
        public int Id
        {
            get { return _id; }
        }
        /// <summary>
        /// The underlying hash for this Document, as an array of bytes.
        /// </summary>
        public ReadOnlyCollection<byte> HashCode
        {
            get { return _hashCode; }
        }

        /// <summary>
        /// The DocSetId of this document.
        /// </summary>
        public int DocSetId
        {
            get { return _docSetID; }
        }

        /// <summary>
        /// Create a new Hash.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="docSet"></param>
        /// <param name="hashCode"></param>
        public Hash(int id, int docSet, byte[] hashCode)
        {
            // The copy means later changes to the caller's array cannot change this hash's
            // equality or its hash code.
            if (hashCode == null) { throw new ArgumentNullException("code"); }
            _id = id;
            _hash = hashCode.ToArray();
            _hashCode = Array.AsReadOnly(_hash);
            _docSetID = docSet;
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public bool Equals(Hash other)
        {
            if (ReferenceEquals(other, null)) { return false; }

            if (ReferenceEquals(this, other)) { return true; }

            // Equality compares only the bytes; Id and DocSetId do not take part.
            return HashCode.SequenceEqual(other.HashCode);
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public override bool Equals(object obj) { return obj is Hash && Equals((Hash)obj); }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator ==(Hash h1, Hash h2)
        {
            if (ReferenceEquals(h1, null))
            {
                if (ReferenceEquals(h2, null)) return true;
                return false;
            }

            return h1.Equals(h2);
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator !=(Hash h1, Hash h2)
        {
            return !(h1 == h2);
        }

        /// <summary>
        /// Returns a 32 bit number from this document's hash.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Uses the first four bytes read in machine byte order. A shorter array uses its first
            // byte, and an empty array throws here.
            if (_hash.Length >= sizeof(int))
                return BitConverter.ToInt32(_hash, 0);
            else
                return HashCode[0];
        }
    }
}
