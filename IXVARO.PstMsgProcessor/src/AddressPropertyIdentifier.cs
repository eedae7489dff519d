/*
 * Names the numeric identifiers of contact and distribution-list properties, so an id read from a
 * message can be compared against a readable name or printed as one. The uint base holds 32-bit
 * ids. Every listed value lies between 0x8005 and 0x80E8. Casting any other number gives an enum
 * value with no name, and Enum.IsDefined returns false for it.
 */
namespace IXVARO.PstMsgProcessor
{
    // MS-OXOCNTC
    // 2.2.1.12.1
    // https://msdn.microsoft.com/en-us/library/cc979473(v=office.12).aspx
    public enum AddressPropertyIdentifier : uint
    {
        PidLidFileUnder = 0x00008005,
        PidLidFileUnderId = 0x00008006,
        PidLidContactItemData = 0x00008007,
        PidLidDepartment = 0x00008010,
        PidLidHasPicture = 0x00008015,
        /// <summary>
        /// Home, work and other address take the consecutive ids 0x801A to 0x801C, and their
        /// country codes at 0x80DA to 0x80DC keep the same order.
        /// </summary>
        PidLidHomeAddress = 0x0000801A,
        PidLidWorkAddress = 0x0000801B,
        PidLidOtherAddress = 0x0000801C,
        PidLidPostalAddressId = 0x00008022,
        PidLidContactCharacterSet = 0x00008023,
        PidLidAutoLog = 0x00008025,
        PidLidFileUnderList = 0x00008026,
        PidLidEmailList = 0x00008027,
        PidLidAddressBookProviderEmailList = 0x00008028,
        PidLidAddressBookProviderArrayType = 0x00008029,
        PidLidHtml = 0x0000802B,
        PidLidYomiFirstName = 0x0000802C,
        PidLidYomiLastName = 0x0000802D,
        PidLidYomiCompanyName = 0x0000802E,
        PidLidBusinessCardDisplayDefinition = 0x00008040,
        PidLidBusinessCardCardPicture = 0x00008041,
        /// <summary>
        /// The six work-address parts run consecutively from 0x8045 to 0x804A. The value 0x8045
        /// also appears in CommonPropertyIdentifier, so a bare number cannot pick between the two
        /// names unless the caller knows which enum applies.
        /// </summary>
        PidLidWorkAddressStreet = 0x00008045,
        PidLidWorkAddressCity = 0x00008046,
        PidLidWorkAddressState = 0x00008047,
        PidLidWorkAddressPostalCode = 0x00008048,
        PidLidWorkAddressCountry = 0x00008049,
        PidLidWorkAddressPostOfficeBox = 0x0000804A,
        PidLidDistributionListChecksum = 0x0000804C,
        PidLidBirthdayEventEntryId = 0x0000804D,
        PidLidAnniversaryEventEntryId = 0x0000804E,
        /// <summary>
        /// The four user fields take the consecutive ids 0x804F to 0x8052.
        /// </summary>
        PidLidContactUserField1 = 0x0000804F,
        PidLidContactUserField2 = 0x00008050,
        PidLidContactUserField3 = 0x00008051,
        PidLidContactUserField4 = 0x00008052,
        PidLidDistributionListName = 0x00008053,
        PidLidDistributionListOneOffMembers = 0x00008054,
        PidLidDistributionListMembers = 0x00008055,
        PidLidInstantMessagingAddress = 0x00008062,
        PidLidDistributionListStream = 0x00008064,
        /// <summary>
        /// The email slots share one layout: slot 1 uses 0x808_, slot 2 uses 0x809_ and slot 3 uses
        /// 0x80A_. The low digit picks the field: 0 display name, 1 entry id, 2 address type, 3
        /// address, 4 original display name, 5 original entry id. For example, Email2AddressType is
        /// 0x8092. Slot 1 has no entry-id member at 0x8081.
        /// </summary>
        PidLidEmail1DisplayName = 0x00008080,
        PidLidEmail1AddressType = 0x00008082,
        PidLidEmail1EmailAddress = 0x00008083,
        PidLidEmail1OriginalDisplayName = 0x00008084,
        PidLidEmail1OriginalEntryId = 0x00008085,
        PidLidEmail1EmailType = 0x00008087,
        PidLidEmail2DisplayName = 0x00008090,
        PidLidEmail2EntryId = 0x00008091,
        PidLidEmail2AddressType = 0x00008092,
        PidLidEmail2EmailAddress = 0x00008093,
        PidLidEmail2OriginalDisplayName = 0x00008094,
        PidLidEmail2OriginalEntryId = 0x00008095,
        PidLidEmail3DisplayName = 0x000080A0,
        PidLidEmail3EntryId = 0x000080A1,
        PidLidEmail3AddressType = 0x000080A2,
        PidLidEmail3EmailAddress = 0x000080A3,
        PidLidEmail3OriginalDisplayName = 0x000080A4,
        PidLidEmail3OriginalEntryId = 0x000080A5,
        /// <summary>
        /// The fax slots reuse the same low digits 2 to 5 under 0x80B_, 0x80C_ and 0x80D_, so
        /// Fax3EmailAddress is 0x80D3.
        /// </summary>
        PidLidFax1AddressType = 0x000080B2,
        PidLidFax1EmailAddress = 0x000080B3,
        PidLidFax1OriginalDisplayName = 0x000080B4,
        PidLidFax1OriginalEntryId = 0x000080B5,
        PidLidFax2AddressType = 0x000080C2,
        PidLidFax2EmailAddress = 0x000080C3,
        PidLidFax2OriginalDisplayName = 0x000080C4,
        PidLidFax2OriginalEntryId = 0x000080C5,
        PidLidFax3AddressType = 0x000080D2,
        PidLidFax3EmailAddress = 0x000080D3,
        PidLidFax3OriginalDisplayName = 0x000080D4,
        PidLidFax3OriginalEntryId = 0x000080D5,
        PidLidFreeBusyLocation = 0x000080D8,
        PidLidHomeAddressCountryCode = 0x000080DA,
        PidLidWorkAddressCountryCode = 0x000080DB,
        PidLidOtherAddressCountryCode = 0x000080DC,
        PidLidAddressCountryCode = 0x000080DD,
        PidLidBirthdayLocal = 0x000080DE,
        PidLidWeddingAnniversaryLocal = 0x000080DF,
        PidLidIsContactLinked = 0x000080E0,
        PidLidContactLinkedGlobalAddressListEntryId = 0x000080E2,
        PidLidContactLinkSMTPAddressCache = 0x000080E3,
        PidLidContactLinkLinkRejectHistory = 0x000080E5,
        PidLidContactLinkGlobalAddressListLinkState = 0x000080E6,
        PidLidContactLinkGlobalAddressListLinkId = 0x000080E8
    }
}
