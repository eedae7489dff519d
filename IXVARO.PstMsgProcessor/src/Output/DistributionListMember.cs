/*
 * Holds one distribution-list member: its name, address, address kinds and entry id. The
 * constructor gives the strings empty values and the enums their None/Unknown defaults. That way
 * ToString can print all six fields on one semicolon-separated line without null output.
 */
namespace IXVARO.PstMsgProcessor.Output
{
	public class DistributionListMember
	{
		public DistributionListMember()
		{
			AddressType = string.Empty;
			ContactAddressType = ContactAddressType.None;
			EmailAddress = string.Empty;
			EntryId = string.Empty;
			EntryIdType = EntryIdType.Unknown;
			MemberName = string.Empty;
		}

		public string AddressType { get; set; }
		public ContactAddressType ContactAddressType { get; set; }
		public string EmailAddress { get; set; }
		public string EntryId { get; set; }
		public EntryIdType EntryIdType { get; set; }
		public string MemberName { get; set; }
		public override string ToString()
		{
			return ($"MemberName: {MemberName}; EmailAddress: {EmailAddress}; AddressType: {AddressType}; ContactAddressType: {ContactAddressType}; EntryIdType: {EntryIdType}; EntryId: {EntryId}");
		}
	}
}
