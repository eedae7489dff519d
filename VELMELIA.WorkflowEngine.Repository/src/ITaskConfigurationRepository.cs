/*
 * Declares storage operations for task configuration. It offers one read of the overall task
 * configuration settings, plus add, read, update and remove for two kinds of constraint record:
 * task instance constraints and task server constraints. Each operation comes as a blocking method
 * and a Task-returning counterpart with the same parameters.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    public interface ITaskConfigurationRepository
    {
        void AddTaskInstanceConstraint(TaskInstanceConstraint taskInstanceConstraint);

        Task AddTaskInstanceConstraintAsync(TaskInstanceConstraint taskInstanceConstraint);

        void AddTaskServerConstraint(TaskServerConstraint taskServerConstraint);

        Task AddTaskServerConstraintAsync(TaskServerConstraint taskServerConstraint);

        TaskConfigurationData GetTaskConfigurationSettings();

        Task<TaskConfigurationData> GetTaskConfigurationSettingsAsync();

        ICollection<TaskInstanceConstraint> GetTaskInstanceConstraints();

        Task<ICollection<TaskInstanceConstraint>> GetTaskInstanceConstraintsAsync();

        ICollection<TaskServerConstraint> GetTaskServerConstraints();

        Task<ICollection<TaskServerConstraint>> GetTaskServerConstraintsAsync();

        /// <summary>
        /// Omitting serverName passes an empty string, not null. The async counterpart below uses
        /// the same default.
        /// </summary>
        void RemoveTaskInstanceConstraint(TaskDefinitionId taskDefinitionId, string serverName = "");

        Task RemoveTaskInstanceConstraintAsync(TaskDefinitionId taskDefinitionId, string serverName = "");

        /// <summary>
        /// This removal is keyed by server name alone, unlike RemoveTaskInstanceConstraint, which
        /// also takes a task definition id.
        /// </summary>
        void RemoveTaskInstanceConstraintsForServer(string serverName);

        Task RemoveTaskInstanceConstraintsForServerAsync(string serverName);

        /// <summary>
        /// Unlike instance-constraint removal, serverName has no default here, so every call must
        /// name a server.
        /// </summary>
        void RemoveTaskServerConstraint(TaskDefinitionId taskDefinitionId, string serverName);

        Task RemoveTaskServerConstraintAsync(TaskDefinitionId taskDefinitionId, string serverName);

        void RemoveTaskServerConstraintsForServer(string serverName);

        Task RemoveTaskServerConstraintsForServerAsync(string serverName);

        void UpdateTaskInstanceConstraint(TaskInstanceConstraint taskInstanceConstraint);

        Task UpdateTaskInstanceConstraintAsync(TaskInstanceConstraint taskInstanceConstraint);

        void UpdateTaskServerConstraint(TaskServerConstraint taskServerConstraint);

        Task UpdateTaskServerConstraintAsync(TaskServerConstraint taskServerConstraint);
    }
}
