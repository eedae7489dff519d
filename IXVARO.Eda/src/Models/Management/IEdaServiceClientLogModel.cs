using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the paging controller.
    /// All methods contain database interactions.
    /// </summary>
    public interface IEdaServiceClientLogModel
    {
        /// <summary>
        /// Gets the case manager queries type.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="eventTypes">The event types.</param>
        /// <returns>The query parameters</returns>
        (int total, System.Func<int, int, ICollection<EdaServiceClientLog>> pager) GetLogEntriesQuery(System.DateTime? startTime, System.DateTime? endTime, IEnumerable<string> eventTypes, IEnumerable<string> serviceClients);

        /// <summary>
        /// Calls a stored procedure to retain N days of service client logs
        /// </summary>
        /// <param name="days">retain N days of logs</param>
        /// <returns>number of rows affected</returns>
        int TruncateServiceLog(int days);

        /// <summary>
        /// Adds a Service Client log entry
        /// </summary>
        /// <param name="entry">service client log entry object</param>
        void AddServiceClientLogEntry(EdaServiceClientLog entry);

        /// <summary>
        /// Adds multiple Service Client log entries
        /// </summary>
        /// <param name="entries">collection of service client log entry objects</param>
        void AddServiceClientLogEntries(IEnumerable<EdaServiceClientLog> entries);
    }
}
