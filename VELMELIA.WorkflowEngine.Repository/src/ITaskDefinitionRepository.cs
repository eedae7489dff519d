/*
 * Declares storage operations for task definitions, each offered as a blocking method and a
 * Task-returning counterpart. Adding returns the TaskDefinitionId that the get and remove methods
 * and the id-list lookups take as their key. Updates pass the whole TaskDefinitionData.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    public interface ITaskDefinitionRepository
    {
        TaskDefinitionId AddTaskDefinition(TaskDefinitionData taskDefinitionData);

        /// <summary>
        /// Asynchronously adds a task definition to the configuration.
        /// </summary>
        Task<TaskDefinitionId> AddTaskDefinitionAsync(TaskDefinitionData taskDefinitionData);

        TaskDefinitionData GetTaskDefinition(TaskDefinitionId taskDefinitionId);

        Task<TaskDefinitionData> GetTaskDefinitionAsync(TaskDefinitionId taskDefinitionId);

        /// <summary>
        /// Looks up a definition from a TaskInstanceId rather than a definition id. It has no async
        /// counterpart in this interface.
        /// </summary>
        TaskDefinitionData GetTaskDefinitionForTaskInstance(TaskInstanceId taskInstanceId);

        ICollection<TaskDefinitionData> GetTaskDefinitions();

        ICollection<TaskDefinitionData> GetTaskDefinitions(IEnumerable<TaskDefinitionId> taskDefinitionIds);

        Task<ICollection<TaskDefinitionData>> GetTaskDefinitionsAsync();

        Task<ICollection<TaskDefinitionData>> GetTaskDefinitionsAsync(IEnumerable<TaskDefinitionId> taskDefinitionIds);

        void RemoveTaskDefinition(TaskDefinitionId taskDefinitionId);

        Task RemoveTaskDefinitionAsync(TaskDefinitionId taskDefinitionId);

        void UpdateTaskDefinition(TaskDefinitionData taskDefinitionData);

        Task UpdateTaskDefinitionAsync(TaskDefinitionData taskDefinitionData);
    }
}
