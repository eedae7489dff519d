using System.Collections.Generic;
using VELMELIA.WorkflowEngine.Common;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    /// <summary>
    /// Run history per task, keyed by TaskId; only reads by day range have an async form.
    /// </summary>
    public interface ITaskHistoryRepository
    {
        /// <summary>
        /// Batch form of AddHistoryEntry.
        /// </summary>
        void AddHistoryEntries(IEnumerable<TaskHistoryData> historyData);
        void AddHistoryEntry(TaskHistoryData historyData);
        /// <summary>
        /// daysBack counts days before the current date, as the async overload states.
        /// </summary>
        ICollection<TaskHistoryData> GetHistoryData(int daysBack);

        ICollection<TaskHistoryData> GetHistoryData(IEnumerable<TaskId> historyIds);

        /// <summary>
        /// Asynchronously gets task history records.
        /// </summary>
        /// <param name="daysBack">
        /// The number of days before current date to get the records from.
        /// </param>
        /// <returns>
        /// List of task history records.
        /// </returns>
        Task<ICollection<TaskHistoryData>> GetHistoryDataAsync(int daysBack);

        /// <summary>
        /// Removes the entries whose ids are given, for example ones found through GetHistoryData
        /// by id.
        /// </summary>
        void RemoveHistoryEntries(IEnumerable<TaskId> historyIds);
    }
}
