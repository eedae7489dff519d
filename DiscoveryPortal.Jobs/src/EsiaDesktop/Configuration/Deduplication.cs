/*
 * Chooses the scope for deduplication: none, per evidence container, or across the whole project.
 */
namespace DiscoveryPortal.Jobs.EsiaDesktop.Configuration;

public enum Deduplication
{
    None,
    ByEvidenceContainer,
    GloballyWithinProject
}
