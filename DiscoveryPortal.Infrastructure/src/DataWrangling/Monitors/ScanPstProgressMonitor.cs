/*
 * Turns each PST scan status into a ScanPstProgress snapshot with one detail per scanned file, the
 * completed and repaired file counts, and the longest per-file elapsed time. UpdateStatus rebuilds
 * the snapshot on every call and SetCompletedStatus reuses it. Started does nothing.
 */
using System;
using System.Collections.Generic;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Progress;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    public class ScanPstProgressMonitor : IScanPstProgressMonitor
    {
        public ScanPstProgress Progress { get; private set; }

        public void SetCompletedStatus(ScanPstStatus status)
        {
            UpdateStatus(status);
        }

        public void Started()
        {
        }

        public void UpdateStatus(ScanPstStatus status)
        {
            TimeSpan maxElapsedTime = new TimeSpan();
            var fillerDetails = new List<ScanProgressDetail>();

            var details = status.Details;

            try
            {
                // Each key is looked up again to fetch its entry, and the details follow the key
                // enumeration order of status.Details.
                foreach (var key in details.Keys)
                {
                    var detail = details[key];
                    var scanProgressDetail = new ScanProgressDetail()
                    {
                        BackupCompleted = detail.BackupCompleted,
                        CurrentActivity = detail.CurrentActivity,
                        CurrentScanNumber = detail.CurrentScanNumber,
                        CurrentSubActivity = detail.CurrentSubActivity,
                        ElapsedTime = detail.ElapsedTime,
                        FilePath = detail.FilePath,
                        LogFileSize = detail.LogFileSize,
                        OriginalFileSize = detail.OriginalFileSize,
                        Repaired = detail.Repaired,
                        RepairedFileSize = detail.RepairedFileSize,
                        Repairing = detail.Repairing,
                        ScanStarted = detail.ScanStarted,
                        ScanCancelled = detail.ScanCancelled,
                        ScanCompleted = detail.ScanCompleted
                    };
                    fillerDetails.Add(scanProgressDetail);

                    // The overall elapsed time is the largest per-file value, so 3s and 7s give
                    // 7s. With no entries it stays zero.
                    if (detail.ElapsedTime > maxElapsedTime)
                    {
                        maxElapsedTime = detail.ElapsedTime;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error($"ScanPstProgressMonitor.UpdateStatus(). Exception was thrown: {exception.ToLogMessage()}");
            }

            // Sits outside the try block, so a snapshot is always published. If the loop throws,
            // for instance on a null Details, the snapshot carries only the details gathered
            // before the error.
            Progress = new ScanPstProgress(maxElapsedTime, status.FilesCompleted, status.FilesRepaired, fillerDetails);
        }
    }
}
