/*
 * Turns events from the compression, container upload and PST wrangling stages into
 * JobUploadProgress messages on the message bus for one job. Process passes each file group
 * through unchanged while counting its non-manifest files into totalDocuments, the denominator for
 * the later percentages. Register attaches handlers to each event source and UnRegister detaches
 * them, and all handlers share the counters. For each container, HandleUploadStarted must run
 * before that container's progress or completion events, because only it adds the dictionary entry
 * they update.
 */
using DiscoveryPortal.DalveVan.Upload;
using DiscoveryPortal.DalveVan.Upload.Compression;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using VELMELIA.Communicator;
using VELMELIA.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.Domain.DataWrangling;

namespace DiscoveryPortal.Jobs.Review
{
    internal sealed class ProgressTracker : IDataProcessor<FileGroup, FileGroup>
    {
        private const string ManifestFileName = "export.manifest.json";
        /// <summary>
        /// Holds the byte count for each upload container; BytesUploaded sums these, and
        /// CalculateDocumentsUploaded weights each one by its container's files.
        /// </summary>
        private readonly ConcurrentDictionary<UploadContainer, DraftInt64> bytesUploaded = new ConcurrentDictionary<UploadContainer, DraftInt64>();
        private readonly JobDefinitionId jobDefinitionId;
        private readonly IMessageBus messageBus;
        private int completedPstMessages;
        private long totalCompressedBytes;
        private int totalCompressedFiles;
        private int totalDocuments;
        private int totalPstMessages;
        private long totalUncompressedBytes;
        /// <summary>
        /// Controls how often HandleFileCompressed reports; it stays 1 until more than 100
        /// documents have been counted.
        /// </summary>
        private int reportingBatchSize = 1;

        public ProgressTracker(JobDefinitionId jobDefinitionId, IMessageBus messageBus)
        {
            this.jobDefinitionId = jobDefinitionId;
            this.messageBus = messageBus;
        }

        /// <summary>
        /// ToArray takes a snapshot, so the sum does not run over entries that concurrent upload
        /// events are adding.
        /// </summary>
        private long BytesUploaded => bytesUploaded.ToArray().Sum(v => (Draft<long>)v.Value);

        public Task<FileGroup> Process(FileGroup input)
        {
            // Manifest files are excluded, so the document count reflects only content files.
            Interlocked.Add(ref totalDocuments, input.Files.Count(x => !((string)x).EndsWith(ManifestFileName, StringComparison.InvariantCultureIgnoreCase)));
            messageBus.JobProgress(jobDefinitionId, new JobUploadProgress { DocumentCount = totalDocuments });

            if (totalDocuments > 100)
            {
                // For example, 250 documents give a batch size of 2, so compression progress goes
                // out on every second file; 1,000 documents give 10.
                reportingBatchSize = totalDocuments / 100;
            }

            return Task.FromResult(input);
        }

        public void Register(ICompressionProcessor compressor)
        {
            compressor.FileGroupCompressionCompleted += HandleFileGroupCompressionCompleted;
            compressor.FileCompressed += HandleFileCompressed;
        }

        public void UnRegister(ICompressionProcessor compressor)
        {
            compressor.FileGroupCompressionCompleted -= HandleFileGroupCompressionCompleted;
            compressor.FileCompressed -= HandleFileCompressed;
        }

        internal void Register(IContainerWriter containerWriter)
        {
            containerWriter.UploadContainerWriteProgress += HandleFileUploadProgress;
            containerWriter.UploadContainerWriteStart += HandleUploadStarted;
            containerWriter.UploadContainerWriteComplete += HandleUploadCompleted;
        }

        internal void UnRegister(IContainerWriter containerWriter)
        {
            containerWriter.UploadContainerWriteProgress -= HandleFileUploadProgress;
            containerWriter.UploadContainerWriteStart -= HandleUploadStarted;
            containerWriter.UploadContainerWriteComplete -= HandleUploadCompleted;
        }

        internal void Register(IPstWranglerRepository pstWranglerRepository)
        {
            pstWranglerRepository.PstWranglingStarted += HandlePstWranglingStarted;
            pstWranglerRepository.PstWranglingProgress += HandlePstWranglingProgress;
        }

        internal void UnRegister(IPstWranglerRepository pstWranglerRepository)
        {
            pstWranglerRepository.PstWranglingStarted -= HandlePstWranglingStarted;
            pstWranglerRepository.PstWranglingProgress -= HandlePstWranglingProgress;
        }

        private int CalculateDocumentsUploaded()
        {
            if (totalDocuments <= 0)
            {
                return 0;
            }

            var retVal =
                bytesUploaded.ToArray()
                    .Select(kvp => (kvp.Key, kvp.Value))
                    .Sum(i =>
                    {
                        var (container, bytesWritten) = i;

                        if (container.Files.ToList().Count == 1 && IsManifestFile(container.Files.ElementAt(0)))
                        {
                            // Only upload one empty manifest for the job if there are no files - situations like deletion will result in
                            // a containing with 0 bytes - when historically there would have been a metadata file uploaded to really 
                            // denote the job as complete and fix count issues in the review tool.
                            return 0;
                        }

                        // Each container contributes a share of its files in proportion to the
                        // bytes written. For example, 500 of 2,000 compressed bytes for a 10-file
                        // container gives 0.25 × 10 = 2.5, which Math.Round rounds to even, giving
                        // 2.
                        var percentage = (double)bytesWritten.Value / container.CompressedBytes;
                        return (int)Math.Round(container.FileCount * percentage);
                    });

            return retVal > 0 ? retVal : 0; // Guard against a total that is not positive.
        }

        private double CalculatePercentComplete()
        {
            // Math.Max(1, ...) keeps the denominator from being zero before any documents have
            // been counted.
            var compressionProgress = (double)totalCompressedFiles / Math.Max(1, totalDocuments);
            var dataUploadedProgress = (double)CalculateDocumentsUploaded() / Math.Max(1, totalDocuments);
            if (totalPstMessages == 0)
            {
                // Without PST wrangling, compression and upload each weigh half. For example, 10
                // documents with 10 compressed and 5 uploaded give 0.5 + 0.25 = 0.75, and the
                // result is capped at 1.
                return Math.Min(compressionProgress / 2 + dataUploadedProgress / 2, 1);
            }

            // Wrangling progress is only computed once a PST total has been reported.
            var wranglingProgress = (double)completedPstMessages / Math.Max(1, totalPstMessages);

            // With wrangling, each of the three stages weighs one third.
            return Math.Min(compressionProgress / 3 + dataUploadedProgress / 3 + wranglingProgress / 3, 1);
        }

        private string GetStatusMessage()
        {
            var statusMessage = new List<string>();

            // Wrangling is listed only after it has started and before it reaches the total.
            if (completedPstMessages > 0 && completedPstMessages != totalPstMessages)
            {
                Log.Debug("completedPstMessages: {0}", completedPstMessages);
                statusMessage.Add("Wrangling");
            }

            if (totalCompressedFiles > 0 && totalCompressedFiles != totalDocuments)
            {
                statusMessage.Add("Compressing");
            }

            if (BytesUploaded > 0)
            {
                statusMessage.Add("Uploading");
            }

            // The stages are joined by commas, and the result is an empty string when none
            // applies.
            return string.Join(", ", statusMessage);
        }

        private void HandleFileCompressed(DiscoveryPortal.Common.FilePath file, long fileSizeUncompressed, long fileSizeCompressed)
        {
            // Manifest files are skipped, so they count toward neither the byte totals nor the
            // compressed-file count.
            if (IsManifestFile(file))
            {
                return;
            }

            Interlocked.Add(ref totalCompressedBytes, fileSizeCompressed);
            Interlocked.Add(ref totalUncompressedBytes, fileSizeUncompressed);
            Interlocked.Add(ref totalCompressedFiles, 1);
            // A report is sent for every file in jobs of up to 100 documents, and for the first
            // file. Otherwise it is sent for every reportingBatchSize-th file, and for each file
            // once fewer than 10 remain.
            if (totalDocuments <= 100 || totalCompressedFiles == 1 || totalCompressedFiles % reportingBatchSize == 0 || totalDocuments - totalCompressedFiles < 10)
            {
                messageBus.JobProgress(jobDefinitionId, new JobUploadProgress { TotalSizeBytes = totalUncompressedBytes, Status = GetStatusMessage(), PercentComplete = CalculatePercentComplete() });
            }
        }

        private void HandleFileGroupCompressionCompleted(FileGroup input, UploadContainer container)
        {
            Log.Info($"{jobDefinitionId} Archive {container.ArchivePath.OriginalPath} completed with {container.FileCount} files with an" +
                     $" uncompressed size of {container.UncompressedBytes} and a compressed size of {container.CompressedBytes}");
        }

        private void HandleFileUploadProgress(UploadContainer uploadContainer, long uploaded)
        {
            // The indexer needs the entry created by HandleUploadStarted; a container without one
            // throws KeyNotFoundException.
            bytesUploaded[uploadContainer].Set(uploaded);
            UpdateProgress();
        }

        private void HandlePstWranglingProgress(int completedMessages)
        {
            // The event carries a running total, so the value replaces the count rather than
            // adding to it.
            Interlocked.Exchange(ref completedPstMessages, completedMessages);
            UpdateProgress();
            Log.Debug("{0} Wrangling creating output PST files - created {1:N0} of {2:N0} total messages.",
                      jobDefinitionId, completedMessages, totalPstMessages);
        }

        private void HandlePstWranglingStarted(int totalMessages)
        {
            // A non-zero total switches CalculatePercentComplete to three-stage weighting.
            Interlocked.Exchange(ref totalPstMessages, totalMessages);
        }

        private void HandleUploadCompleted(UploadContainer uploadContainer, long uploaded)
        {
            bytesUploaded[uploadContainer].Set(uploaded);
            // The final byte count is set first and then committed on the container's entry.
            bytesUploaded[uploadContainer].Commit();
            UpdateProgress();
        }

        private void HandleUploadStarted(UploadContainer uploadContainer)
        {
            // Create an empty entry so that the upload progress could increment
            bytesUploaded[uploadContainer] = new DraftInt64();

            UpdateProgress();
        }

        private bool IsManifestFile(DiscoveryPortal.Common.FilePath filePath)
        {
            return filePath.FileName.EndsWith(ManifestFileName, StringComparison.InvariantCultureIgnoreCase);
        }

        private void UpdateProgress()
        {
            // Every upload and wrangling event sends a full snapshot of bytes, documents uploaded,
            // percent complete and status.
            messageBus.JobProgress(jobDefinitionId, new JobUploadProgress
            {
                BytesUploaded = BytesUploaded,
                DocumentsUploaded = CalculateDocumentsUploaded(),
                PercentComplete = CalculatePercentComplete(),
                Status = GetStatusMessage()
            });
        }
    }
}
