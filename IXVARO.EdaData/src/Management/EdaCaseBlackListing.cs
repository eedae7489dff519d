/*
 * Init-only row for a blacklisted case, holding the case uuid, reason, detail, attempt count and
 * an Active flag. String fields other than ServiceUid default to empty rather than null.
 */
using IXVARO.EdaData;
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    /// <summary>
    /// Represents a CaseBlackListing table record.
    /// </summary>
    [DebuggerDisplay("{CaseUuid, nq}, {IsActiveDisplay, nq}")]
    public sealed class EdaCaseBlackListing
    {
        public bool Active { get; init; }

        public int Attempts { get; init; }

        public string CaseUuid { get; init; } = string.Empty;

        public DateTime Created { get; init; }

        public string Detail { get; init; } = string.Empty;

        public string Reason { get; init; } = string.Empty;

        public string ServiceUid { get; init; }

        /// <summary>
        /// Turns Active into a word for the debugger label.
        /// </summary>
        private string IsActiveDisplay => Active ? "Active" : "Inactive";
    }
}
