/*
 * Maps a domain Project to and from a transport record: Create narrows the project id to an int,
 * and ToApi wraps that int back in a ProjectId alongside the name.
 */
using System.Web.Http;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Review;

namespace DiscoveryPortal.Api.Controllers;

public sealed record ReviewProject
{
    public int Id { get; init; }
    public string? Name { get; init; }

    internal static ReviewProject Create(Project project)
    {
        return new ReviewProject
        {
            Id = (int)project.Id,
            Name = project.Name
        };
    }

    public Project ToApi()
    {
        return new Project
        {
            Id = new ProjectId(Id),
            Name = Name
        };
    }
}
