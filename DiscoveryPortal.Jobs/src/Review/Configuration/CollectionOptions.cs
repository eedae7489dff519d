/*
 * Flags choosing which item kinds to collect, plus an account's ID, first and last name, and
 * custodian ID; as records, both compare by value.
 */
namespace DiscoveryPortal.Jobs.Review.Configuration
{
    public record CollectionOptions
    {
        public bool CollectCalendarItem { get; init; }
        public bool CollectEmails { get; init; }
        public bool CollectOneDrive { get; init; }
    }

    public record M365Account
    {
        public string Id;
        public string FirstName;
        public string LastName;
        public string CustodianID;
    }

}
