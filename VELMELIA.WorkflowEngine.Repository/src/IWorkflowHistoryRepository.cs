using System.Collections.Generic;
using VELMELIA.WorkflowEngine.Common;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    /// <summary>
    /// Run history per workflow, keyed by WorkflowId, with the same shape as the task history
    /// contracts.
    /// </summary>
    public interface IWorkflowHistoryRepository
    {
        /// <summary>
        /// Batch form of AddHistoryEntry.
        /// </summary>
        void AddHistoryEntries(IEnumerable<WorkflowHistoryData> historyData);
        void AddHistoryEntry(WorkflowHistoryData historyData);
        /// <summary>
        /// daysBack counts days before the current date, as the async overload states.
        /// </summary>
        ICollection<WorkflowHistoryData> GetHistoryData(int daysBack);

        ICollection<WorkflowHistoryData> GetHistoryData(IEnumerable<WorkflowId> historyIds);

        /// <summary>
        /// Asynchronously gets workflow history records.
        /// </summary>
        /// <param name="daysBack">
        /// The number of days before current date to get the records from.
        /// </param>
        /// <returns>
        /// List of workflow history records.
        /// </returns>
        Task<ICollection<WorkflowHistoryData>> GetHistoryDataAsync(int daysBack);

        /// <summary>
        /// Removes the entries whose ids are given.
        /// </summary>
        void RemoveHistoryEntries(IEnumerable<WorkflowId> historyIds);
    }
}
