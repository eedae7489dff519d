/*
 * Declares an append-and-read audit log. Entries are written as a plain event description and read
 * back either for a count of days back or between two dates, each in blocking and Task-returning
 * forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using VELMELIA.WorkflowEngine.Common;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject(true)]
    public interface IAuditLogRepository
    {
        void AddLogEntry(string eventDescription);
        Task AddLogEntryAsync(string eventDescription);
        ICollection<AuditLogEntry> GetLogEntries(int numberOfDaysBack);
        ICollection<AuditLogEntry> GetLogEntries(DateTime startDate, DateTime endDate);
        Task<ICollection<AuditLogEntry>> GetLogEntriesAsync(int numberOfDaysBack);
        Task<ICollection<AuditLogEntry>> GetLogEntriesAsync(DateTime startDate, DateTime endDate);
    }
}
