/*
 * Routes data-wrangling requests to four repositories: source-file and PST jobs (retrieve sources,
 * retrieve PST folders, scan and repair PSTs), filter template files, and reports. Job operations
 * return a JobDefinitionId, and later result, cancel and delete calls take that ID. Cancel and
 * delete try the source-file repository first and then the PST repository. Before a report is
 * built, the file IDs in its configuration are turned into metadata read from the source-file
 * repository's stored retrieval results for the same job. Those stored results are the only state
 * read across calls here.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.DataWrangling.States;
using DiscoveryPortal.Domain.Jobs;
using VELMELIA.Logging;

namespace DiscoveryPortal.Domain.DataWrangling
{
    public sealed class WranglerManager
    {
        private readonly IDataFileWranglerRepository dataFileWranglerRepository;
        private readonly IPstWranglerRepository pstWranglerRepository;
        private readonly IReportWranglerRepository reportWranglerRepository;
        private readonly ISourceFileWranglerRepository sourceFileWranglerRepository;

        public WranglerManager(IPstWranglerRepository pstWranglerRepository,
                               ISourceFileWranglerRepository sourceFileWranglerRepository,
                               IReportWranglerRepository reportWranglerRepository,
                               IDataFileWranglerRepository dataFileWranglerRepository)
        {
            this.pstWranglerRepository        = pstWranglerRepository;
            this.sourceFileWranglerRepository = sourceFileWranglerRepository;
            this.reportWranglerRepository     = reportWranglerRepository;
            this.dataFileWranglerRepository   = dataFileWranglerRepository;
        }

        /// <summary>
        /// Because `||` short-circuits, the PST repository is asked only when the source-file
        /// repository returns false. A false result means neither repository accepted the ID, and
        /// that is the only case that logs a warning.
        /// </summary>
        public bool CancelRequest(JobDefinitionId jobId)
        {
            var result = sourceFileWranglerRepository.CancelRequest(jobId) || pstWranglerRepository.CancelRequest(jobId);
            if (result is false)
                Log.Warning("No CancelToken is associated with the job ID: {0}.", jobId);
            return result;   
        }

        public CreateWranglerReportResult CreateSourceSelectionFiletypeReport(
            SourceSelectionReportConfiguration reportConfig)
        {
            // A key present with a null value returns early with a failed report. Any other job ID
            // must already have a non-null entry, because GetMetadataByFiletypeFromIds reads that
            // entry by key without checking.
            if (sourceFileWranglerRepository.RetrieveSourcesResults.TryGetValue(reportConfig.JobId, out var retrieved) && retrieved == null)
                return CouldNotGetResults(reportConfig.JobId);
            // The metadata is written into the caller's configuration object, and the report
            // repository then reads it from there.
            reportConfig.FileMetadataByFiletype = GetMetadataByFiletypeFromIds(reportConfig.JobId,
                                                                               reportConfig.FileIdsByFiletype);
            return reportWranglerRepository.CreateSourceSelectionFiletypeReport(reportConfig);
        }

        public CreateWranglerReportResult CreateSourceSelectionMetadataReport(
            SourceSelectionReportConfiguration reportConfig)
        {
            // Same guard and ID-to-metadata step as the filetype report; only the report
            // repository call differs.
            if (sourceFileWranglerRepository.RetrieveSourcesResults.TryGetValue(reportConfig.JobId, out var retrieved) && retrieved == null)
                return CouldNotGetResults(reportConfig.JobId);
            reportConfig.FileMetadataByFiletype = GetMetadataByFiletypeFromIds(reportConfig.JobId,
                                                                               reportConfig.FileIdsByFiletype);
            return reportWranglerRepository.CreateSourceSelectionMetadataReport(reportConfig);
        }

        /// <summary>
        /// Short-circuits like CancelRequest, so the PST repository is tried only when the
        /// source-file repository returns false, but nothing is logged when both fail.
        /// </summary>
        public bool DeleteRequest(JobDefinitionId jobId)
        {
            return sourceFileWranglerRepository.DeleteRequest(jobId) || pstWranglerRepository.DeleteRequest(jobId);
        }

        /// <summary>
        /// Builds a new list on every call, with PST jobs first and source-file jobs after them.
        /// The list is empty when neither repository has jobs. Each repository's GetJobs is called
        /// twice, once to test for content and once to copy.
        /// </summary>
        public IList<WranglerBaseJobDefinition> GetAllJobs()
        {
            var result = new List<WranglerBaseJobDefinition>();
            if (pstWranglerRepository.GetJobs().Any())
                result.AddRange(pstWranglerRepository.GetJobs());
            if (sourceFileWranglerRepository.GetJobs().Any())
                result.AddRange(sourceFileWranglerRepository.GetJobs());
            return result;
        }

        /// <summary>
        /// This method and the public ones below it pass their arguments straight to one repository
        /// and return its values and out parameters unchanged.
        /// </summary>
        public bool GetPstFoldersRequestResult(JobDefinitionId                     jobId,
                                               out IEnumerable<WranglerPstFolder>? folders,
                                               out string?                         statusText)
        {
            return pstWranglerRepository.GetPstFoldersRequestResult(jobId, out folders, out statusText);
        }

        public PstState? GetPstState(string pstFilePath)
        {
            return pstWranglerRepository.GetPstState(pstFilePath);
        }

        public bool GetRetrievalRequestResults(JobDefinitionId             jobId,
                                               out IEnumerable<WranglerFile>? files,
                                               out string?                 statusText)
        {
            return sourceFileWranglerRepository.GetRetrievalRequestResults(jobId, out files, out statusText);
        }

        public bool GetScanAndRepairRequestResult(JobDefinitionId                          jobId, out
                                                  WranglerScanAndRepairPstsResult?         results,
                                                  out string?                              statusText)
        {
            return pstWranglerRepository.GetScanAndRepairRequestResult(jobId, out results, out statusText);
        }

        public ScanPstInstallationState GetScanPstInstallationState()
        {
            return pstWranglerRepository.GetScanPstInstallationState();
        }

        public JobDefinitionId RequestRetrievePstFolders(RetrievePstFoldersConfiguration retrieveConfig)
        {
            return pstWranglerRepository.RequestRetrievePstFolders(retrieveConfig);
        }

        public JobDefinitionId RequestRetrieveSources(RetrieveSourcesConfiguration retrieveConfig)
        {
            return sourceFileWranglerRepository.RequestRetrieveSources(retrieveConfig);
        }

        public JobDefinitionId RequestScanAndRepairPsts(ScanAndRepairPstsConfiguration scanAndRepairConfig)
        {
            return pstWranglerRepository.RequestScanAndRepairPsts(scanAndRepairConfig);
        }

        public RetrieveWranglerFilterTemplateResult RetrieveFilterTemplateFileContents(string filePath)
        {
            return dataFileWranglerRepository.RetrieveFilterTemplateFileContents(filePath);
        }

        public SaveWranglerDataFileResult SaveFilterTemplateFile(SaveFilterTemplateFileConfiguration templateFileConfig)
        {
            return dataFileWranglerRepository.SaveFilterTemplateFile(templateFileConfig);
        }

        public WranglerPstsValidationResult ValidateRequestedPsts(IList<string> pstFilePaths)
        {
            return pstWranglerRepository.ValidateRequestedPsts(pstFilePaths);
        }

        /// <summary>
        /// A cancelled retrieval stores no result, so there is nothing to report on; the
        /// repository gives (and logs) the status text.
        /// </summary>
        private CreateWranglerReportResult CouldNotGetResults(JobDefinitionId jobId)
        {
            // Only the status text is kept and the files are discarded. The report result is a
            // failure holding that text and two empty lists.
            sourceFileWranglerRepository.GetRetrievalRequestResults(jobId, out _, out var statusText);
            return new CreateWranglerReportResult(false, statusText, new List<string>(), new List<string>());
        }

        /// <summary>
        /// Maps each filetype's list of file IDs to the metadata stored for this job, keeping
        /// order; for example {"pdf": [3, 7]} gives {"pdf": [metadata of 3, metadata of 7]}. Every
        /// ID must exist in the job's FileMetadataByFileId, a repeated ID yields repeated metadata,
        /// and an empty input gives an empty dictionary.
        /// </summary>
        private IDictionary<string, IList<FileMetadata>> GetMetadataByFiletypeFromIds(
            JobDefinitionId                         jobId,
            IDictionary<string, IList<int>>         fileIdsByFiletype)
        {
            var result = new Dictionary<string, IList<FileMetadata>>();
            foreach (var filetype in fileIdsByFiletype.Keys)
            {
                // ToList forces the lookups to run now rather than lazily when the report
                // repository later enumerates the list.
                var fileMetadataForFiletype = fileIdsByFiletype[filetype]
                   .Select(fileId =>
                               sourceFileWranglerRepository.RetrieveSourcesResults[jobId].FileMetadataByFileId[fileId])
                   .ToList();
                // Add cannot meet a duplicate key, since the filetypes come from the keys of one
                // dictionary.
                result.Add(filetype, fileMetadataForFiletype);
            }

            return result;
        }
    }
}
