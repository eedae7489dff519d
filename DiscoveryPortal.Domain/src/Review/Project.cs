/*
 * Review project with an Id and name; Id starts as ProjectId.None.
 */
namespace DiscoveryPortal.Domain.Review;

public sealed record Project
{
    public ProjectId Id { get; init; }

    public string Name { get; init; }

    public Project() { Id = ProjectId.None; }
}
