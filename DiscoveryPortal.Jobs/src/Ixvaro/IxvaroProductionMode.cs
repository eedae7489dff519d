/*
 * Picks whether a production covers all documents or only retries errors.
 */
namespace DiscoveryPortal.Jobs.Ixvaro;

public enum IxvaroProductionMode
{
	AllDocuments,
	RetryErrors
}
