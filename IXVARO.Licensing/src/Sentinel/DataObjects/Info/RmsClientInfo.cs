/*
 * Reads one client record out of an XML document into typed properties, using the base class
 * lookups keyed by element name. The constructor passes the node name "client" up through the
 * application context base, which adds "sentinelInfo", and then runs SetProperties. SetProperties
 * calls the base implementation before reading its own fields. Numeric text goes through Convert,
 * so a null value becomes 0 while non-numeric text throws a FormatException.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace IXVARO.Licensing.Sentinel.DataObjects.Info
{
    public sealed class RmsClientInfo : RmsApplicationContextInfoBase
    {
        public DateTime EndTime { get; set; }

        public string Group { get; set; }

        public int HoldTime { get; set; }

        public int HostId { get; set; }

        public string HostName { get; set; }

        public bool IsCommuted { get; set; }

        public int IsCommutedInt { get; set; }

        public bool IsHolding { get; set; }

        public int KeyId { get; set; }

        public int NumUnits { get; set; }

        public int ReservedTeamTokensInUse { get; set; }

        public int SharedClientCount { get; set; }

        public DateTime StartTime { get; set; }

        public int TotalTeamTokensReserved { get; set; }

        public int UnreservedTeamTokensInUse { get; set; }

        public string UserName { get; set; }

        public string XDisplayName { get; set; }

        /// <summary>
        /// The cstr for the class which creates the context from the XML document
        /// </summary>
        /// <param name="document"></param>
        public RmsClientInfo(XDocument document) : base("client")
        {
            // SetProperties runs here, inside the constructor, so every property has been read by
            // the time the new object reaches the caller.
            SetProperties(document);
        }

        /// <summary>
        /// The method sets the concret class properties from the base class and it's own.
        /// </summary>
        /// <param name="document"></param>
        protected override void SetProperties(XDocument document)
        {
            base.SetProperties(document);

            UserName = GetPropertyValue(document, "userName");
            HostId = Convert.ToInt32(GetPropertyValue(document, "hostId"));
            Group = GetPropertyValue(document, "group");
            HoldTime = Convert.ToInt32(GetPropertyValue(document, "holdTime"));
            KeyId = Convert.ToInt32(GetPropertyValue(document, "keyId"));
            HostName = GetPropertyValue(document, "hostName");
            XDisplayName = GetPropertyValue(document, "xDisplayName");
            NumUnits = Convert.ToInt32(GetPropertyValue(document, "numUnits"));
            // Only the exact text "1" counts as holding; "0", "true", null or any other text gives
            // false.
            IsHolding = GetPropertyValue(document, "isHolding") == "1";
            SharedClientCount = Convert.ToInt32(GetPropertyValue(document, "sharedClientCount"));
            // This is parsed as a 16-bit value, so text outside -32768..32767 throws an
            // OverflowException. IsCommuted on the next line reads this property, so it must be
            // set first.
            IsCommutedInt = Convert.ToInt16(GetPropertyValue(document, "isCommuted"));
            IsCommuted = IsCommutedInt == 1;
            TotalTeamTokensReserved = Convert.ToInt32(GetPropertyValue(document, "totalTeamTokensResv"));
            ReservedTeamTokensInUse = Convert.ToInt32(GetPropertyValue(document, "reservedTeamTokensInUse"));
            UnreservedTeamTokensInUse = Convert.ToInt32(GetPropertyValue(document, "unreservedTeamTokensInUse"));
            StartTime = GetDateTimePropertyValue(document, "startTime");
            EndTime = GetDateTimePropertyValue(document, "endTime");
        }
    }
}
