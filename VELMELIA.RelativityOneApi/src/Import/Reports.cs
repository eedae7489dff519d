using System;
using System.Collections.Generic;
using Relativity.Import.V1.Models.Errors;

namespace VELMELIA.RelativityOneApi.Import
{
    /// <summary>
    /// The end of a cloud import: its counts, the line errors and, when it failed, the exception.
    /// </summary>
    public class JobCompleteReportRelOne
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills in a report; other code can only read
        /// it.
        /// </summary>
        public Guid ImportJobId { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public long TotalRows { get; internal set; }
        /// <summary>
        /// Derived from ErrorRows, so the count always matches the list, even when the list is
        /// replaced.
        /// </summary>
        public int ErrorRowCount => ErrorRows.Count;
        public List<ImportError> ErrorRows { get; internal set; } = new List<ImportError>();
        public Exception FatalException { get; internal set; }
    }

    public class JobMessage
    {
        public string Message { get; internal set; }
    }

    public class JobStatus
    {
        public Guid ProcessID { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public long TotalRecords { get; internal set; }
        public long TotalRecordsProcessed { get; internal set; }
        public long TotalRecordsProcessedWithErrors { get; internal set; }
    }
}
