/*
 * Converts file-retrieval status updates into two snapshots: one for retrieval and, once retrieval
 * has finished without cancellation, one for enhanced file identification. It keeps start times
 * and elapsed durations across calls and copies the durations onto the fresh snapshot built by
 * each UpdateStatus. The retrieval clock starts at construction and is reset by Started. The
 * identification clock starts at the first update seen after retrieval completes.
 */
using System;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Status;
using DiscoveryProgress = DiscoveryPortal.Domain.DataWrangling.Progress;

namespace DiscoveryPortal.Infrastructure.DataWrangling.Monitors
{
    internal class RetrieveSourcesProgressMonitor : IRetrieveSourcesProgressMonitor
    {
        public DiscoveryProgress.EnhancedFileIdentificationProgress IdentificationProgress { get; private set; }
        public DiscoveryProgress.RetrieveSourcesProgress RetrievalProgress { get; private set; }

        public RetrieveSourcesProgressMonitor()
        {
            retrievalStartTime = DateTime.Now;
        }

        private TimeSpan identificationElapsedTime = TimeSpan.Zero;

        /// <summary>
        /// MinValue marks that the identification clock has not started yet.
        /// </summary>
        private DateTime identificationStartTime = DateTime.MinValue;
        private TimeSpan retrievalElapsedTime = TimeSpan.Zero;
        private DateTime retrievalStartTime;

        /// <summary>
        /// Ignores the final status, so the snapshots reflect the last UpdateStatus call.
        /// </summary>
        public void SetCompletedStatus(RetrieveFilesStatus status)
        {
        }

        public void Started()
        {
            retrievalStartTime = DateTime.Now;
        }

        public void UpdateStatus(RetrieveFilesStatus status)
        {
            var utcNow = DateTime.Now;

            // Rebuilt on each update. When retrieval is cancelled, the file count and total size
            // are reported as 0.
            RetrievalProgress = new DiscoveryProgress.RetrieveSourcesProgress(
                                                                              status.CurrentDirectory,
                                                                              status.CurrentFile,
                                                                              status.CurrentFiletype.TypeString(),
                                                                              status.DirectoriesVisited,
                                                                              status.RetrievalCancelled ? 0 : status.FilesRetrieved,
                                                                              status.CurrentFileSize,
                                                                              status.RetrievalCancelled ? 0 : status.FilesSize,
                                                                              status.RetrievalCancelled,
                                                                              status.RetrievalComplete,
                                                                              status.EnhancedFileIdentification);

            // Identification progress exists only once retrieval has completed uncancelled with
            // enhanced identification on. Before that, IdentificationProgress stays null.
            if (status.EnhancedFileIdentification && status.RetrievalComplete && !status.RetrievalCancelled)
            {
                IdentificationProgress = new DiscoveryProgress.EnhancedFileIdentificationProgress(status.IdentificationCancelled ? 0 : status.FilesIdentified, status.IdentificationCancelled, status.IdentificationComplete);
            }

            if (RetrievalProgress.RetrievalComplete)
            {
                if (retrievalElapsedTime == TimeSpan.MinValue)
                {
                    retrievalElapsedTime = utcNow - retrievalStartTime;
                }

                // IdentificationProgress is non-null here because the same conditions caused it to
                // be created just above.
                if (RetrievalProgress.EnhancedFileIdentification && !RetrievalProgress.RetrievalCancelled && !IdentificationProgress.IdentificationCancelled)
                {
                    // The first qualifying update starts the clock and leaves the elapsed time at
                    // zero. Later updates measure from it, so an update 4 seconds after the start
                    // gives 4 seconds.
                    if (identificationStartTime == DateTime.MinValue)
                    {
                        identificationStartTime = utcNow;
                    }
                    else
                    {
                        identificationElapsedTime = utcNow - identificationStartTime;
                    }
                }
            }
            else
            {
                // While retrieval is still running, the elapsed time is recomputed from
                // retrievalStartTime on every update.
                retrievalElapsedTime = utcNow - retrievalStartTime;
            }

            // On cancellation, the newly built snapshot gets no elapsed time assigned.
            if (RetrievalProgress.RetrievalCancelled)
            {
                return;
            }

            RetrievalProgress.RetrievalElapsedTime = retrievalElapsedTime;

            // Null before identification starts, and a cancelled identification snapshot gets no
            // elapsed time.
            if (IdentificationProgress != null && !IdentificationProgress.IdentificationCancelled)
            {
                IdentificationProgress.IdentificationElapsedTime = identificationElapsedTime;
            }
        }
    }
}
