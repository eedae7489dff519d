using System.Collections.Generic;
using System.Linq;
using Relativity.Services.Folder;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.RelativityOneApi.Import;

namespace VELMELIA.RelativityOneApi.Folders
{
    /// <summary>
    /// The RelativityOne form of FolderManagerApi: each call opens and disposes its own proxy.
    /// </summary>
    public class FolderManagerApiRelOne : RelOneApiBase
    {
        public FolderManagerApiRelOne(RelOneAuthInfo authInfo) : base(authInfo)
        {
        }

        public IEnumerable<RelOneFolder> ChildFolders(int workspaceArtifactId, int folderArtifactId)
        {
            // Nothing here catches errors, so service failures reach the caller.
            using var folderManager = ServiceFactory.CreateProxy<IFolderManager>();
            // ToList materialises the mapped folders before the proxy is disposed at the end of
            // the method.
            return folderManager.GetChildrenAsync(workspaceArtifactId, folderArtifactId).RunSync().Select(RelOneFolder.FromRelFolder).ToList();
        }

        public RelOneFolder WorkspaceRootFolder(int workspaceArtifactId)
        {
            using var folderManager = ServiceFactory.CreateProxy<IFolderManager>();
            // RunSync blocks the calling thread until the service answers.
            return RelOneFolder.FromRelFolder(folderManager.GetWorkspaceRootAsync(workspaceArtifactId).RunSync());
        }
    }
}
