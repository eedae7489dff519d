/*
 * Operations against RelativityOne: logging in from a configuration, looking up workspaces,
 * folders and fields, validating and querying search URLs, and reading documents. ReadDocuments
 * reads a window set by batch size and start index, supports cancellation, and reports progress
 * through an optional IProgress of int.
 */
namespace DiscoveryPortal.Domain.Relativity;

public interface IRelativityOneRepository
{
    IReadOnlyCollection<RelativityField> GetFields(RelativityWorkspaceId workspaceId);
    IReadOnlyCollection<RelativityFolder> GetFolderChildren(RelativityWorkspaceId workspaceId, RelativityFolderId folderId);
    RelativityQueryInformation GetQueryInformation(string searchUrl);
    RelativityFolder GetRootFolder(RelativityWorkspaceId workspaceId);
    RelativitySearchArtifact GetSearchArtifacts(string searchUrl);
    IReadOnlyCollection<RelativityWorkspace> GetWorkspaces();
    RelativityLoginResult Login(RelativityOne.RelativityOneConfiguration configuration);
    IReadOnlyCollection<RelativityDocument> ReadDocuments(int workspaceId, int searchId, int batchSize, int startIndex, CancellationToken cancellationToken, IProgress<int> progress = null);
    bool ValidateSearchUrl(string searchUrl);
}
