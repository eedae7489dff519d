using System;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    ///     Class allows easy comparison of blocks of bytes found in Name and GUID streams
    /// </summary>
    public class NameId : IEquatable<NameId>
    {
        /// <summary>
        /// Needs at least 8 bytes: a 4-byte property id, a 2-byte GUID word, then a 2-byte index,
        /// all little-endian as BitConverter reads them on the usual platforms.
        /// </summary>
        public NameId(byte[] bytes)
        {
            DwPropertyId = BitConverter.ToUInt32(bytes, 0);
            WGuid = BitConverter.ToUInt16(bytes, 4);
            // Bit 0 of the GUID word is the N flag, and the remaining 15 bits are the GUID index,
            // e.g. word 0x0003 gives N true and index 1.
            N = (WGuid & 1) == 1;
            WGuid >>= 1; // the leftover must be the GUID index
            WPropIdx = BitConverter.ToUInt16(bytes, 6);
        }

        /// <summary>
        /// wGuid is the already-shifted index without the N bit; GetBytes adds the bit back.
        /// </summary>
        public NameId(uint dwPropertyId, bool n, ushort wGuid, ushort wPropIdx)
        {
            DwPropertyId = dwPropertyId;
            N = n;
            WGuid = wGuid;
            WPropIdx = wPropIdx;
        }

        /// <summary>
        ///     Property name to identify the property.
        ///     If this value is 0x10000, the property name stored in this Named Property is a string and can be obtained using a
        ///     dwPropertyID value of 0x00000000.
        ///     If this value is not 0x10000, the value is a property identifier to identify the property.
        ///     If the value of wPropIdx is not 0x1F, there is no string property that corresponds to the property name and this
        ///     value SHOULD NOT be -1.
        /// </summary>
        public uint DwPropertyId { get; }

        /// <summary>
        ///     A bit field that differentiates between the property identifier and the offset into the string stream.
        ///     Bit 0x0001 
        ///</summary>
        public bool N { get; }

        /// <summary>
        ///     Guid identifier for the named property.
        /// </summary>
        public ushort WGuid { get; }

        /// <summary>
        ///     Index of this entry; use calculations found in [MS-OXCDATA] to determine the flag value or
        ///     property type of the named property.
        ///     This number is always five times the index of this property C 1.
        ///     If the value of
        ///     dwPropertyId is 0x00000000, this MUST also have a value of 0x0000001F because it is matched with a string (or
        ///     index
        ///     thereof that is stored in the String stream.
        /// </summary>
        public ushort WPropIdx { get; }

        public bool Equals(NameId other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // WPropIdx is left out on purpose here and in GetHashCode, so two entries that differ
            // only in index compare equal. Both must change together to keep hashing consistent.
            return DwPropertyId == other.DwPropertyId &&
                   N == other.N &&
                   WGuid == other.WGuid;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type check, so a derived type never equals a base NameId.
            if (obj.GetType() != GetType())
                return false;

            return Equals((NameId)obj);
        }

        /// <summary>
        /// Reverses the byte constructor, so it round-trips: (WGuid &lt;&lt; 1) | N goes back into
        /// bytes 4-5.
        /// </summary>
        public byte[] GetBytes()
        {
            var ret = new byte[8];

            //shove the prop id into the first 4 bytes
            Array.Copy(BitConverter.GetBytes(DwPropertyId), ret, 4);

            //get the Guid with room for level 
            var wg = (ushort)(WGuid << 1);
            if (N)
                wg++; //if level =1 add it to the Guid

            //shove the level and guid combo into the 5th byte position
            Array.Copy(BitConverter.GetBytes(wg), 0, ret, 4, 2);

            //finally put the prop index into the 7th and 8th byte position
            Array.Copy(BitConverter.GetBytes(WPropIdx), 0, ret, 6, 2);

            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap instead of throwing on overflow.
                var hashCode = (int)(DwPropertyId * 397);
                hashCode = (hashCode ^ N.GetHashCode()) * 397 ^ WGuid.GetHashCode();
                return hashCode;
            }
        }
    }
}
