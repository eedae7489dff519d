/*
 * Result of the template-creation request; Success stays false unless set.
 */
namespace DiscoveryPortal.Api.Jobs.IxvaroToRelativity;

public sealed record CreateFieldMappingTemplateRequestResponseRelOne
{
    public bool Success { get; init; }
}
