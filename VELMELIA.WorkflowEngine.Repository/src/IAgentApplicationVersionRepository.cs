/*
 * Declares the storage contract for agent application version records, and every member has a
 * Task-returning twin. Adding a record yields an AgentApplicationVersionId, which removal then
 * takes, while updates pass the whole data object.
 */
using VELMELIA.WorkflowEngine.Common;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IAgentApplicationVersionRepository
    {
        AgentApplicationVersionId AddApplicationVersion(AgentApplicationVersionData versionData);
        Task<AgentApplicationVersionId> AddApplicationVersionAsync(AgentApplicationVersionData versionData);
        ICollection<AgentApplicationVersionData> GetApplicationVersions();
        /// <summary>
        /// Reads can be unfiltered, limited to one application name, or limited to a set of ids.
        /// </summary>
        ICollection<AgentApplicationVersionData> GetApplicationVersions(string applicationName);
        /// <summary>
        /// The id overload lets callers fetch several known records in one call.
        /// </summary>
        ICollection<AgentApplicationVersionData> GetApplicationVersions(IEnumerable<AgentApplicationVersionId> versionIds);
        Task<ICollection<AgentApplicationVersionData>> GetApplicationVersionsAsync();
        Task<ICollection<AgentApplicationVersionData>> GetApplicationVersionsAsync(string applicationName);
        Task<ICollection<AgentApplicationVersionData>> GetApplicationVersionsAsync(IEnumerable<AgentApplicationVersionId> versionIds);
        void RemoveApplicationVersion(AgentApplicationVersionId id);
        Task RemoveApplicationVersionAsync(AgentApplicationVersionId id);
        void UpdateApplicationVersion(AgentApplicationVersionData versionData);
        Task UpdateApplicationVersionAsync(AgentApplicationVersionData versionData);
    }
}
