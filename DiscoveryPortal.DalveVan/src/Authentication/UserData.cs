/*
 * Immutable record of a user's id, name, email and projects. Create maps uploader user data field
 * by field and turns each listed project into a domain Project holding a ProjectId and its display
 * name. A record built without Create keeps its defaults: empty strings, an empty project list and
 * -1 as UserId.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.Review;
using valmeNix.Client.Uploader;

namespace DiscoveryPortal.DalveVan.Authentication;

public sealed record UserData
{
    public string Email { get; init; } = string.Empty;

    public IReadOnlyCollection<DiscoveryPortal.Domain.Review.Project> Projects { get; init; } = new List<DiscoveryPortal.Domain.Review.Project>();

    public int UserId { get; init; } = -1;

    public string UserName { get; init; } = string.Empty;

    internal static UserData Create(clsClientUploaderUserData userData)
    {
        return new UserData
               {
                   Email = userData.email,
                   Projects = userData.projectList.Select(p => new DiscoveryPortal.Domain.Review.Project
                                                               {
                                                                   Id = new ProjectId(p.projectID),
                                                                   Name = p.projectDisplayName
                                                               })
                                      .ToList(),
                   UserId = userData.userID,
                   UserName = userData.userName
               };
    }
}
