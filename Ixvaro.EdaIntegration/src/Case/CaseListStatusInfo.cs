/*
 * Copies a management-layer case status record into a public object in the internal constructor.
 * The properties are settable, but nothing here writes changes back to the record.
 */
using System;

namespace Ixvaro.EdaIntegration.Case
{
    public class CaseListStatusInfo
    {
        /// <summary>
        /// Takes each value once at construction; it does not track the source record afterwards.
        /// </summary>
        internal CaseListStatusInfo(IXVARO.EdaData.Management.EdaCaseListStatusInfo caseListStatusInfo)
        {
            HomeDir = caseListStatusInfo.HomeDir;
            LastAccessed = caseListStatusInfo.LastAccessed;
            Name = caseListStatusInfo.Name;
            Status = caseListStatusInfo.Status;
            Uuid = caseListStatusInfo.Uuid;
            WorkPending = caseListStatusInfo.WorkPending;
            WorkPriority = caseListStatusInfo.WorkPriority;
        }

        public string HomeDir { get; set; }
        public DateTime LastAccessed { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public string Uuid { get; set; }

        public bool WorkPending { get; set; }

        public int WorkPriority { get; set; }
    }
}
