/*
 * Turns a posted project name into a domain Project whose Id is ProjectId.NewProject.
 */
using DiscoveryPortal.Domain.Review;

namespace DiscoveryPortal.Api.Jobs.Native
{
    public sealed class NewProject
    {
        public string Name { get; init; }

        public Project ToApi()
        {
            return new Project
            {
                Id = ProjectId.NewProject,
                Name = Name,
            };
        }
    }
}
