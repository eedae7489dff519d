/*
 * Holds one recipient's address fields, its raw property bag and its named properties, and renders
 * them as text. The constructor sets every string field to empty and Type to
 * RecipientType.Unknown. ToString always prints the fixed fields. It adds the property bag and
 * named properties only when PrintProperties is true, a flag RecipientList overwrites on each
 * entry before printing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVARO.PstMsgProcessor.Util;

namespace IXVARO.PstMsgProcessor.Output
{
    public class Recipient
    {
        public Recipient()
        {
            AddressType = string.Empty;
            DisplayName = string.Empty;
            EmailAddress = string.Empty;
            EntryId = string.Empty;
            NamedProperties = new List<NamedProperty>();
            Properties = new Dictionary<uint, object>();
            SearchKey = string.Empty;
            SevenBitDisplayName = string.Empty;
            SmtpAddress = string.Empty;
            Type = RecipientType.Unknown;
        }

        public string AddressType { get; set; }
        public string DisplayName { get; set; }
        public int DisplayType { get; set; }
        public string EmailAddress { get; set; }
        public string EntryId { get; set; }
        public List<NamedProperty> NamedProperties { get; }
        public int ObjectType { get; set; }
        public bool PrintProperties { get; set; }
        public Dictionary<uint, object> Properties { get; }
        public bool Responsibility { get; set; }
        public string SearchKey { get; set; }
        public bool SendRichInfo { get; set; }
        public string SevenBitDisplayName { get; set; }
        public string SmtpAddress { get; set; }
        public RecipientType Type { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("AddressType: " + AddressType);
            sb.AppendLine("DisplayName: " + DisplayName);
            sb.AppendLine($"DisplayType: {DisplayType}");
            sb.AppendLine("EmailAddress: " + EmailAddress);
            sb.AppendLine("SmtpAddress: " + SmtpAddress);
            sb.AppendLine("EntryId: " + EntryId);
            sb.AppendLine($"ObjectType: {ObjectType}");
            sb.AppendLine($"Responsibility: {Responsibility}");
            sb.AppendLine("SearchKey: " + SearchKey);
            sb.AppendLine($"SendRichInfo: {SendRichInfo}");
            sb.AppendLine("SevenBitDisplayName: " + SevenBitDisplayName);
            sb.AppendLine($"Type: {Type}");

            if (PrintProperties)
            {
                // The heading counts null entries too, so a bag holding only nulls prints the
                // heading with nothing under it.
                if (Properties.Any())
                {
                    sb.AppendLine();
                    sb.AppendLine("Properties:");
                }

                foreach (UInt32 key in Properties.Keys)
                {
                    // Skipping nulls here is what keeps the GetType call below from throwing.
                    if (Properties[key] == null)
                    {
                        continue;
                    }

                    // Each key holds the property id in its high 16 bits and the type in its low
                    // 16 bits. Key 0x12340003 gives id 0x1234 and type 0x0003.
                    UInt16 propertyId = (UInt16)(key >> 16);
                    UInt16 propertyType = (UInt16)(key & 0xFFFF);

                    // Ids with a PropertyIdentifier member print by name; any other id prints as
                    // hex through Bytes.HexShort.
                    string propertyName = System.Enum.IsDefined(typeof(PropertyIdentifier), propertyId)
                        ? ((PropertyIdentifier)propertyId).ToString()
                        : Bytes.HexShort(propertyId, true);

                    // An unlisted type number still casts without error, and ToString then prints
                    // it as a number.
                    string typeName = ((PropertyType)propertyType).ToString();

                    // Byte arrays print only their length; every other value prints through its
                    // own ToString.
                    sb.AppendLine(Properties[key].GetType() == typeof(byte[])
                        ? $"\t{propertyName}:  [Type = {typeName}]; Length: {((byte[])Properties[key]).Length} bytes"
                        : $"\t{propertyName}:  [Type = {typeName}]  {Properties[key]}");
                }

                if (NamedProperties.Any())
                {
                    sb.AppendLine();
                    sb.AppendLine("NamedProperties:");
                }

                // Each named property prints through its own ToString on a tab-indented line.
                foreach (NamedProperty np in NamedProperties)
                {
                    sb.AppendLine($"\t{np}");
                }
            }

            return sb.ToString();
        }
    }
}
