using System.Collections.Generic;
using VELMELIA.WorkflowEngine.Common;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    /// <summary>
    /// Run history per task instance, keyed by TaskInstanceId, with the same shape as the task
    /// history contract.
    /// </summary>
    public interface ITaskInstanceHistoryRepository
    {
        /// <summary>
        /// Batch form of AddHistoryEntry.
        /// </summary>
        void AddHistoryEntries(IEnumerable<TaskInstanceHistoryData> historyData);
        void AddHistoryEntry(TaskInstanceHistoryData historyData);
        /// <summary>
        /// daysBack counts days before the current date, as the async overload states.
        /// </summary>
        ICollection<TaskInstanceHistoryData> GetHistoryData(int daysBack);

        ICollection<TaskInstanceHistoryData> GetHistoryData(
                                IEnumerable<TaskInstanceId> historyIds);

        /// <summary>
        /// Asynchronously gets task instance history records.
        /// </summary>
        /// <param name="daysBack">
        /// The number of days before current date to get the records from.
        /// </param>
        /// <returns>
        /// List of task instance history records.
        /// </returns>
        Task<ICollection<TaskInstanceHistoryData>> GetHistoryDataAsync(int daysBack);

        /// <summary>
        /// Removes the entries whose ids are given.
        /// </summary>
        void RemoveHistoryEntries(IEnumerable<TaskInstanceId> historyIds);
    }
}
