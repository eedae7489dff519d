/*
 * Turns each folder-retrieval status into a RetrievePstFoldersProgress snapshot with per-file
 * details and totals. UpdateStatus rebuilds the snapshot from scratch on each call and
 * SetCompletedStatus reuses it, so the last status seen determines Progress. Started does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Progress;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    public class RetrievePstFoldersProgressMonitor : IRetrievePstFoldersProgressMonitor
    {
        public RetrievePstFoldersProgress Progress { get; private set; }

        public void SetCompletedStatus(GetFoldersStatus status)
        {
            UpdateStatus(status);
        }

        public void Started()
        {
        }

        public void UpdateStatus(GetFoldersStatus status)
        {
            TimeSpan maxElapsedTime = TimeSpan.Zero;
            var fillerDetails = new List<RetrievePstProgressDetail>();

            var details = status.Details;

            try
            {
                // Every entry counts as in progress, whether completed or not. For example, three
                // entries with two having FileCompleted set give filesInProgress 3 and
                // filesCompleted 2.
                var filesInProgress = details.Values.Count;
                var filesCompleted = details.Values.Count(d => d.FileCompleted);
                var foldersRetrieved = details.Values.Sum(d => d.FileFoldersCount);
                var filesRetrieved = details.Values.Sum(d => d.FileFoldersSize);

                foreach (var detail in details.Values)
                {
                    var retrievePstProgressDetail = new RetrievePstProgressDetail()
                    {
                        ElapsedTime = detail.ElapsedTime,
                        FileCancelled = detail.FileCancelled,
                        FileCompleted = detail.FileCompleted,
                        FileName = detail.CurrentFile,
                        FolderName = detail.CurrentFolder,
                        DocumentCount = detail.CurrentFolderMessages,
                        FileSize = detail.CurrentFolderSize
                    };
                    fillerDetails.Add(retrievePstProgressDetail);

                    // Keeps the longest per-file elapsed time as the overall one. For example, 5s,
                    // 12s and 8s give 12s.
                    if (detail.ElapsedTime > maxElapsedTime)
                    {
                        maxElapsedTime = detail.ElapsedTime;
                    }
                }
                // Assigned only after the whole loop succeeds. If anything throws, the error is
                // logged and the previous snapshot stays.
                Progress = new RetrievePstFoldersProgress(filesCompleted, filesInProgress, foldersRetrieved, filesRetrieved, maxElapsedTime, fillerDetails);
            }
            catch (Exception exception)
            {
                Log.Error($"RetrievePstFoldersProgressMonitor.UpdateStatus(). Exception was thrown: {exception.ToLogMessage()}");
            }
        }
    }
}
