using System.Collections.Generic;

namespace IXVARO.Dps.Mail.Meta
{
    /// <summary>
    /// One member of a distribution list as labelled fields.
    /// </summary>
    public class DistributionListMember : MetaContainerBase
    {
        #region [Constructors]

        public DistributionListMember()
        {
            AddressType =
            EmailAddress =
            EntryId =
            MemberName = "";
        }

        #endregion


        #region [Properties]

        ///<summary>
        /// typical values:  "EX", "SMTP"
        ///</summary>
        public string AddressType { get; set; }

        /// <summary>
        /// Type of the contact address
        /// </summary>
        public int ContactAddressType { get; set; }

        /// <summary>
        /// The member's e-mail address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Appears to be a base64 encoded value of the EntryId of this member in the exchange server
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        /// indicator of the encoding used in the EntryId
        /// </summary>
        public int EntryIdType { get; set; }

        /// <summary>
        /// The person's name as tagged in Outlook
        /// </summary>
        public string MemberName { get; set; }

        #endregion


        #region [Methods]

        /// <summary>
        /// Labels are the property names. Integer values are added only when above zero, so 0 is
        /// treated as unset.
        /// </summary>
        public static Dictionary<string, string> GetFields( DistributionListMember member )
        {
            var fields = new Dictionary<string, string>();

            AddIfNotNullOrWhiteSpace(fields, "AddressType", member.AddressType);
            AddIfGreaterThanZero(fields, "ContactAddressType", member.ContactAddressType);
            AddIfNotNullOrWhiteSpace(fields, "EmailAddress", member.EmailAddress);
            AddIfNotNullOrWhiteSpace(fields, "EntryId", member.EntryId);
            AddIfGreaterThanZero(fields, "EntryIdType", member.EntryIdType);
            AddIfNotNullOrWhiteSpace(fields, "MemberName", member.MemberName);

            return fields;
        }

        #endregion


        #region [MetaContainerBase Implementation]

        /// <summary>
        /// includeTimeStamps and dateTimeFormat are not used.
        /// </summary>
        public override Dictionary<string, string> GetFields(bool includeTimeStamps, string dateTimeFormat = "F")
        {
            return GetFields(this);
        }

        #endregion
    }
}
