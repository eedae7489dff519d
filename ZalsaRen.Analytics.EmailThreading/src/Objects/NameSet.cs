/*
 * Represents a sender or recipient as an optional name and an optional address, each cut to 200
 * characters on construction. The id is -1 when the internal constructor is used. Equality ignores
 * the id and compares name and address ordinally without regard to case. The hash combines
 * lower-cased values, so equal sets hash alike. The class also supplies a Bloom string and two
 * display formats.
 */
using System;
using ZalsaRen.Analytics.EmailThreading.Data;

namespace ZalsaRen.Analytics.EmailThreading.Objects
{
    /// <summary>
    /// An object representing a name, email address, or both
    /// </summary>
    public class NameSet : IBloomable
    {
        internal static readonly int MaxNameLength = 200;

        private readonly int _id;
        private readonly string _name;
        private readonly string _address;

        public int Id
        {
            get { return _id; }
        }

        internal bool IsEmpty
        {
            get { return string.IsNullOrEmpty(_name) && string.IsNullOrEmpty(_address); }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Address
        {
            get { return _address; }
        }

        /// <summary>
        /// Construct a NameSet. Name and address longer than the maximum length are truncated.
        /// </summary>
        internal NameSet(string name, string address)
            : this(-1, name, address)
        {
        }

        public NameSet(int id, string name, string address)
        {
            if (name != null && name.Length > MaxNameLength)
            {
                name = name.Substring(0, MaxNameLength);
            }

            if (address != null && address.Length > MaxNameLength)
            {
                address = address.Substring(0, MaxNameLength);
            }

            _id = id;
            _name = name;
            _address = address;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // The exact type check means an instance of a derived type never equals a NameSet.
            return obj.GetType() == typeof(NameSet) && Equals((NameSet)obj);
        }

        public bool Equals(NameSet set)
        {
            // The reference check short-circuits; set must not be null, since its fields are read
            // next.
            if(this == set)
            {
                return true;
            }

            // string.Compare treats two nulls as equal and null versus text as unequal, so a
            // name-only set never equals a set with both values.
            return string.Compare(_name, set._name, StringComparison.OrdinalIgnoreCase) == 0 && string.Compare(_address, set._address, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override int GetHashCode()
        {
            // Lower-casing matches the case-insensitive Equals. Both values null gives 0. XOR
            // gives the same hash if name and address are swapped, but Equals still tells those
            // sets apart.
            int hash = 0;
            if (_name != null)
            {
                hash = hash ^ _name.ToLowerInvariant().GetHashCode();
            }
            if (_address != null)
            {
                hash = hash ^ _address.ToLowerInvariant().GetHashCode();
            }

            return hash;
        }

        #region string methods
        string IBloomable.GetBloomString()
        {
            // With both values null this returns an empty string. With both present it joins them
            // with no separator.
            if (Name == null) return Address ?? "";
            if (Address == null) return Name;
            return Name + Address;
        }

        public override string ToString()
        {
            return string.Format("[{0} | {1}]", Name, Address);
        }

        public string ToOutputString(BracketType brackets = BracketType.Square)
        {
            // With both values null this returns null. Otherwise a missing part returns the other
            // part alone, with no brackets.
            if(Name == null)
            {
                return Address;
            }
            if(Address == null)
            {
                return Name;
            }

            return string.Format(GetFormat(brackets), Name, Address);
        }

        string GetFormat(BracketType brackets)
        {
            // Any bracket type other than Angle falls through to square brackets, giving "Name
            // [Address]".
            if(brackets == BracketType.Angle)
            {
                return "{0} <{1}>";
            }

            return "{0} [{1}]";
        }
        #endregion
    }
}
