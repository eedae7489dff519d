/*
 * Result of creating a report: it holds the paths of the created report files and derives a count
 * and a first path from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DiscoveryPortal.Domain.DataWrangling.Results
{
    public sealed record CreateWranglerReportResult(bool Success,
                                                 string Errors,
                                                 IEnumerable<string> Warnings,
                                                 IEnumerable<string> ReportFilesFullPaths)
        : BaseResult(Success, Errors, Warnings)
    {
        /// <summary>
        /// Both this and NumberOfFilesCreated enumerate ReportFilesFullPaths again on each access.
        /// </summary>
        public bool MultipleReportFilesCreated => ReportFilesFullPaths.Count() > 1;

        public int NumberOfFilesCreated => ReportFilesFullPaths.Count();

        /// <summary>
        /// Returns an empty string, not null, when no report file was created.
        /// </summary>
        public string ReportFileFullPath => ReportFilesFullPaths.Any() ? ReportFilesFullPaths.First() : string.Empty;
    }
}
