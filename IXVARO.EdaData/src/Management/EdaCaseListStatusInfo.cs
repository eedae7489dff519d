using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    /// <summary>
    /// Light status view of a case for list displays. All members are settable and have no
    /// defaults.
    /// </summary>
    [DebuggerDisplay("{Name, nq}, {Status}")]
    public sealed class EdaCaseListStatusInfo
    {
        /// <summary>
        /// UNC path to location of the case folders
        /// both database case and table based cases.
        /// </summary>
        public string HomeDir { get; set; }

        public DateTime LastAccessed { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public string Uuid { get; set; }

        public bool WorkPending { get; set; }

        public int WorkPriority { get; set; }
    }
}
