/*
 * Licensable workflow features; Wrangler is the only member.
 */
namespace DiscoveryPortal.Domain.Licensing;

public enum WorkflowFeature
{
    Wrangler
}
