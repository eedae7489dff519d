using System;
using System.Text;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    ///     Named properties are represented in a MSMessage object as name values; these name value pairs that are also
    ///     accessible as standard MAPI properties. If the server does not store properties by name (as in a PST file), it
    ///     first applies an internal mapping to the names. Named properties have three designations in MNDR:
    ///     Canonical name ID, Local ID (LID), and Property Tag. Because the typical address of a named property in MAPI is
    ///     its Local ID, all three designations serve to identify the same property unambiguously. People principally refer
    ///     to named properties by their canonical names. If such a name happens to be long, people sometimes abbreviate it for
    ///     convenience. The product implementation includes a small set of predefined canonical names and a set of predefined
    ///     index values for the most commonly used LIDs. Named properties can have canonical names that are assigned by
    ///     other products or by custom applications outside of this product's implementation but are not part of the
    ///     predefined lists.A Local ID is identical to the unique index for a mapped canonical name while a property tag is
    ///     the concatentation of the property's value type and Local ID.
    /// </summary>
    [Serializable]
    public class NamedProperty
    {
        public NamedProperty()
        {
        }

        /// <summary>
        /// Builds a property found by numeric LID; Name stays empty, so ToString prints "Canonical
        /// name: " with nothing after it unless Name is set later.
        /// </summary>
        public NamedProperty(ushort id, uint lid, Guid guid)
        {
            Id = id;
            Lid = lid;
            Name = string.Empty;
            Guid = guid;
            Type = 0;
            Value = null;
        }

        /// <summary>
        /// Builds a string-named property; Lid is 0, which ToString uses to pick the "Name: "
        /// label.
        /// </summary>
        public NamedProperty(ushort id, string name, Guid guid)
        {
            Id = id;
            Lid = 0;
            Name = name;
            Guid = guid;
            Type = 0;
            Value = null;
        }

        /// <summary>
        ///     Named property's Canonical name
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        ///     Named property's canonical name's ID
        /// </summary>
        public ushort Id { get; set; }

        /// <summary>
        ///     Property's Local ID
        /// </summary>
        public uint Lid { get; set; }

        /// <summary>
        ///     Name in case of unmappable Canonical names
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     This is a reference to the named property tag
        /// </summary>
        public uint Tag => ((uint)Id << 16) + Type;

        /// <summary>
        ///     Type value
        /// </summary>
        public ushort Type { get; set; }

        /// <summary>
        ///     Named property value
        /// </summary>
        public object Value { get; set; }

        public bool IsNull()
        {
            // Uses the same three fields that the Null instance leaves at zero, so any property
            // with no id, no LID and an empty GUID counts as null whatever its Name, Type or
            // Value.
            return Id == 0 && Lid == 0 && Guid == Guid.Empty;
        }

        public override string ToString()
        {
            //can't deal with a null object so return empty
            if (Value == null)
                return string.Empty;

            var sb = new StringBuilder();

            // A zero LID is taken to mean the property is identified by its string name.
            sb.Append(Lid == 0 ? "Name: " : "Canonical name: ");
            sb.Append(Name);

            // Unlisted GUIDs come back as their own GUID text.
            var propertySet = Guid.GetNameForGuid();
            if (string.IsNullOrEmpty(propertySet))
                propertySet = "<UNKNOWN>";

            // Tag puts Id in the high 16 bits and Type in the low 16, e.g. Id 0x8001 and Type
            // 0x001F give 0x8001001F.
            sb.Append("; Tag: " + Util.Bytes.HexInt(Tag));
            sb.Append("; Property set: ");
            sb.Append(propertySet);
            sb.Append("; LID: " + Util.Bytes.HexInt(Lid));
            sb.Append("; Type: ");
            // A Type with no matching PropertyType member prints as its plain number.
            sb.Append(string.Format("{0}; Value: ", (PropertyType)Type));
            // Byte arrays show only their length, so large binary values do not flood the summary.
            sb.Append(Value.GetType() == typeof(byte[])
                ? string.Format("Byte[] - Length: {0}", ((byte[])Value).Length)
                : string.Format("{0}", Value));

            return sb.ToString();
        }

        /// <summary>
        /// Shared instance with public setters; changing its properties changes it for every user.
        /// </summary>
        public static readonly NamedProperty Null = new NamedProperty(0, 0, Guid.Empty);
    }
}
