/*
 * Mirrors the RelativityOne repository member for member, except that Login takes login
 * credentials instead of a configuration. Documents are read as a window set by batch size and
 * start index, with cancellation and an optional IProgress of int for reporting progress.
 */
namespace DiscoveryPortal.Domain.Relativity;

public interface IRelativityRepository
{
    IReadOnlyCollection<RelativityField> GetFields(RelativityWorkspaceId workspaceId);
    IReadOnlyCollection<RelativityFolder> GetFolderChildren(RelativityWorkspaceId workspaceId, RelativityFolderId folderId);
    RelativityQueryInformation GetQueryInformation(string searchUrl);
    RelativityFolder GetRootFolder(RelativityWorkspaceId workspaceId);
    RelativitySearchArtifact GetSearchArtifacts(string searchUrl);
    IReadOnlyCollection<RelativityWorkspace> GetWorkspaces();
    RelativityLoginResult Login(RelativityLoginCredentials credentials);
    IReadOnlyCollection<RelativityDocument> ReadDocuments(int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken, IProgress<int> progress = null);
    bool ValidateSearchUrl(string searchUrl);
}
