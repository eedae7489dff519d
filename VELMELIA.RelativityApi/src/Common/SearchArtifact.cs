/*
 * Immutable identifiers of a saved search parsed from a URL: workspace id, search artifact id and
 * display name.
 */
namespace VELMELIA.RelativityApi.Common
{
    public class SearchArtifact
    {
        public SearchArtifact(int workspaceId, int searchId, string name)
        {
            WorkspaceId = workspaceId;
            SearchId = searchId;
            Name = name;
        }

        public int WorkspaceId { get; }
        public int SearchId { get; }

        public string Name { get; }
    }
}
