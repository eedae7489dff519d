/*
 * Wraps an external PST scanning tool located through ScanPstInstallPath. It scans a file with or
 * without repair, tags each scan with a Guid and returns a ScanPstResult.
 */
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Status;

using System;

namespace Data.Wrangler.API.Interfaces.Tools
{
    interface IScanPstRunner
    {
        /// <summary>
        /// Cancellation and progress are set as properties here, not passed on each call as in the
        /// creator interfaces.
        /// </summary>
        ICancelToken CancelToken { set; get; }

        IScanPstMonitor ProgressMonitor { set; get; }

        string ScanPstInstallPath { set; get; }

        ScanPstStatus ScanStatus { get; }

        void InitializeScanStatus(
            int fileCount);

        ScanPstResult ScanWithoutRepair(
            string pstFilePath,
            Guid guid);

        ScanPstResult ScanWithRepair(
            string pstFilePath,
            bool createBackup,
            Guid guid);
    }
}
