/*
 * Lists, creates and queries folders in a workspace through the folder manager service, blocking
 * on each async call with RunSync. The proxy made in the constructor serves ChildFolders and is
 * released by Dispose. CreateFolder, WorkspaceRootFolder and QueryRelFolders each open their own
 * proxy and dispose it when the call ends. Results become the local Folder model, except the
 * query, which returns the service's own result set.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using VELMELIA.RelativityApi.Authorizaion;
using VELMELIA.RelativityApi.Common;
using Relativity.Services.Folder;
using Query = Relativity.Services.Query;

namespace VELMELIA.RelativityApi.Folders;
public class FolderManagerApi : ServiceApiBase, IDisposable
{
    private readonly IFolderManager _folderManager;
    private bool _disposedValue;
    public FolderManagerApi(RelAuthInfo authInfo) : base(authInfo)
    {
        _folderManager = ServiceFactory.CreateProxy<IFolderManager>();
    }
    /// <summary>
    /// ToList runs the conversion before returning, so the children are read and converted during
    /// this call rather than on later enumeration.
    /// </summary>
    public IEnumerable<Folder> ChildFolders(int workspaceArtifactId, int folderArtifactId) =>
        _folderManager.GetChildrenAsync(workspaceArtifactId, folderArtifactId).RunSync().Select(folder =>
        { return Folder.FromRelFolder(folder); }).ToList();

    /// <summary>
    /// Returns the artifact id that CreateSingleAsync gives back for the new folder under
    /// parentFolderArtifactId.
    /// </summary>
    public int CreateFolder(int workspaceArtifactId, int parentFolderArtifactId, string folderName)
    {
        using var folderManager = ServiceFactory.CreateProxy<IFolderManager>();
        var newFolder = new Relativity.Services.Folder.Folder
        {
            Name = folderName,
            ParentFolder = new FolderRef(parentFolderArtifactId)
        };
        return folderManager.CreateSingleAsync(workspaceArtifactId, newFolder).RunSync();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public Folder WorkspaceRootFolder(int workspaceArtifactId)
    {
        using var folderManager = ServiceFactory.CreateProxy<IFolderManager>();
        return Folder.FromRelFolder(folderManager.GetWorkspaceRootAsync(workspaceArtifactId).RunSync());
    }

    /// <summary>
    /// condition is passed unchanged as the query condition and maxResults goes straight to
    /// QueryAsync. A failure is logged at critical level and rethrown wrapped in
    /// RelativityApiException.
    /// </summary>
    internal Relativity.Services.Folder.FolderResultSet QueryRelFolders(int workspaceArtifactId, string condition, int maxResults)
    {
        using var folderManager = ServiceFactory.CreateProxy<IFolderManager>();
        Query query = new()
        {
            Condition = condition
        };

        try
        {
            return folderManager.QueryAsync(workspaceArtifactId, query, maxResults).RunSync();
        }
        catch (Exception ex)
        {
            Log.Critical($"Error querying Relativity folders: {ex.ToLogMessage()}");
            throw new RelativityApiException("Error querying Relativity folders", ex);
        }
    }

    /// <summary>
    /// Only the proxy from the constructor is released here; the per-call proxies are already
    /// disposed by their using declarations.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _folderManager?.Dispose();
            }
            _disposedValue = true;
        }
    }
}
