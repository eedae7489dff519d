/*
 * Declares the storage contract for named base library paths, each member in blocking and
 * Task-returning forms. Adding a path returns a BaseAgentLibraryPathId. A path can then be read by
 * that id or by its name, removed by id, or updated by passing the whole BaseAgentLibraryPath.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IBaseAgentLibraryPathsRepository
    {
        BaseAgentLibraryPathId AddBasePath(BaseAgentLibraryPath newBasePath);
        Task<BaseAgentLibraryPathId> AddBasePathAsync(BaseAgentLibraryPath newBasePath);
        ICollection<BaseAgentLibraryPath> GetAllBasePaths();
        Task<ICollection<BaseAgentLibraryPath>> GetAllBasePathsAsync();
        BaseAgentLibraryPath GetBasePath(BaseAgentLibraryPathId basePathId);
        Task<BaseAgentLibraryPath> GetBasePathAsync(BaseAgentLibraryPathId basePathId);
        BaseAgentLibraryPath GetBasePathByName(string name);
        Task<BaseAgentLibraryPath> GetBasePathByNameAsync(string name);
        void RemoveBasePath(BaseAgentLibraryPathId basePathId);
        Task RemoveBasePathAsync(BaseAgentLibraryPathId basePathId);
        void UpdateBasePath(BaseAgentLibraryPath updatedBasePath);
        Task UpdateBasePathAsync(BaseAgentLibraryPath updatedBasePath);
    }
}
