/*
 * Chooses whether custodians are named by user name or by custodian ID.
 */
namespace DiscoveryPortal.Jobs.Review.Configuration;

public enum custodianNamingOptions
{
	ByUserName,
	ByCustodianID
}
