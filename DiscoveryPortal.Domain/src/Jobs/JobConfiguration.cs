/*
 * Abstract base record for job settings; it declares no members itself.
 */
namespace DiscoveryPortal.Domain.Jobs
{
	public abstract record JobConfiguration { }
}
