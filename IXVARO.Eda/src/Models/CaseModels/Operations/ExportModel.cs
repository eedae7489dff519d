using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using IXVARO.Eda.Util;

using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Exceptions;
using IXVARO.EdaData.Exports;

using IXVARO.EdaRepository;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Operations;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Exports / Load File generation
    /// </summary>
    internal sealed class ExportModel : IExportModel, IExportLegacyUpdate
    {
        /// <summary>
        /// Repositories are taken once from the case repository at construction, so this model
        /// works against the repositories current at that moment and never re-reads them.
        /// </summary>
        private readonly IAuditRepository AuditRepo;
        private readonly IEdaCase EdaCase;
        private readonly IExportErrorsRepository ExportErrors;
        private readonly IExportLocationRepository ExportLocations;
        private readonly IExportRepository ExportRepo;
        private readonly ITagRepository TagRepo;

        internal ExportModel(IEdaCaseRepository caseRepository, IEdaCase edaCase)
        {
            this.ExportRepo = caseRepository.Exports;
            this.ExportLocations = caseRepository.ExportLocations;
            this.ExportErrors = caseRepository.ExportErrors;
            this.AuditRepo = caseRepository.Audit;
            this.TagRepo = caseRepository.Tags;
            this.EdaCase = edaCase;
        }

        /// <summary>
        /// Adds a <see cref="ExportLocation"/> to the database.
        /// Path parameter length will be trimmed to 255 characters maximum.
        /// </summary>
        /// <param name="newLocation">The <see cref="ExportLocation"/> to add.</param>
        /// <returns>The number of affected rows from the database.</returns>
        public int AddExportLocation(ExportLocation newLocation)
        {
            return this.ExportLocations.AddExportLocation(newLocation);
        }

        /// <summary>
        /// Determines whether any of the export errors were excluded
        /// </summary>
        /// <returns>True if any of the export errors were excluded, false otherwise.</returns>
        public bool AnyExcludedItems()
        {
            return this.ExportErrors.AnyExcludedItems();
        }

        /// <summary>
        ///  Determines whether or not there are any export errors for any of the exceptions
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="exceptionFilters">The exception filters.</param>
        /// <param name="includeFilteredDocuments">if set to <c>true</c> [include filtered documents].</param>
        /// <param name="excludeItems">if set to <c>true</c>, then rows that have been excluded are excluded</param>
        /// <returns></returns>
        public bool AnyFilteredExportErrors(int exportId, IEnumerable<ExceptionFilter> exceptionFilters, bool includeFilteredDocuments, bool excludeItems = false)
        {
            return this.ExportErrors.AnyFilteredExportErrors(exportId, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        /// <summary>
        /// Order matters: location ids are assigned to export items before the config flag is set,
        /// so ExportLocationsAssigned is only persisted as true after the assignment call has
        /// returned without throwing.
        /// </summary>
        public void AssignExportLocationIds(Export export)
        {
            int locId = this.GetExportLocationId(export);
            // Only items with no location value get this id; items already carrying a location
            // keep it, so calling this twice does not overwrite earlier assignments.
            this.EdaCase.ExportItemsModel.AssignLocationValueIfNull(export.ID, locId);

            ExportConfig config = export.GetExportConfig();
            config.ExportLocationsAssigned = true;
            export.SetExportConfig(config);

            // The config is written back both on the in-memory export and in the database, so
            // callers holding this Export instance see the flag without reloading.
            this.UpdateConfig(export.ID, config);
        }

        public void ClearExtractedNativeFilePaths(IEnumerable<int> inventoryIds)
        {
            this.ExportRepo.ClearExtractedNativeFilePaths(inventoryIds);
        }

        public Export CreateExport(string name, ExportType type, bool isApiExport = false)
        {
            return this.CreateExport(name, type, 0, isApiExport);
        }

        /// <summary>
        /// Creates a Subset export as a child of the subset's parent export; if any step after the
        /// record is created fails, the new export is deleted and the exception is rethrown, so no
        /// half-built subset export is left behind.
        /// </summary>
        public Export CreateSubSetExport(string name, IXVARO.Eda.Processes.Export.SubsetGenerator subSet)
        {
            // Staging must happen before the export is created, because the subset file it
            // produces is copied into the new export's config below.
            if (!subSet.IsStaged)
                subSet.Stage();

            // Staging runs outside the try block, so a staging failure throws before any export
            // record exists and nothing needs deleting.
            Export newExport = this.CreateExport(name, ExportType.Subset, subSet.ParentExport.ID);

            try
            {
                // The parent's config is copied first and only then is SubsetFile set; reversing
                // these two steps would let the copied parent config overwrite the subset file.
                subSet.ParentExport.CopyConfigTo(newExport);

                ExportConfig config = newExport.GetExportConfig();
                config.SubsetFile = subSet.SubsetFile;
                newExport.SetExportConfig(config);

                this.UpdateConfig(newExport);

                // Fill runs last so the items are attached to an export whose config is already
                // saved.
                subSet.Fill(newExport.ID);

                return newExport;
            }
            catch
            {
                //We failed to set up the export, 
                //so delete the export record 
                //and re-throw the exception
                this.DeleteExport(newExport.ID);

                throw;
            }
        }

        public int DeleteExport(int exportId)
        {
            int rows = this.ExportRepo.DeleteExport(exportId);

            // The audit is written only when a row was actually affected, so deleting an unknown
            // or already deleted id leaves no audit trail.
            if (rows > 0)
            {
                this.AuditRepo.AddAudit(AuditAction.ExportDeleted, "Export", exportId, $"Export (Id: {exportId}) was deleted", "", "");
            }

            return rows;
        }

        public void DeleteExportPermanently(int exportId)
        {
            // Unlike DeleteExport, the audit here is written regardless of how many rows the
            // repository removed.
            this.ExportRepo.DeleteExportPermanently(exportId);

            string detail = $"Export (Id: {exportId}) was permanently deleted";
            this.AuditRepo.AddAudit(AuditAction.ExportDeleted, "Export", exportId, detail, "", "");
        }


        /// <summary>
        /// Excludes a set of export errors from export
        /// </summary>
        /// <param name="inventoryIds">The inventory identifiers.</param>
        public void ExcludeItems(IEnumerable<int> inventoryIds)
        {
            this.ExportErrors.ExcludeItems(inventoryIds);
        }

        /// <summary>
        /// Populates the Export's error detail and sets it's state to ExportState.Failed
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="ex">The exception.</param>
        public void ExportFailed(int exportId, Exception ex)
        {
            /*Append the base 64 encoded serialized exception to the error detail*/
            string detail = $"{SerializationHelper.SerializeExceptionToBase64(ex)}";

            this.ExportRepo.ExportFailed(exportId, detail);
        }

        /// <summary>
        /// Gets the Export associated with the key stored with ActiveExportId property
        /// </summary>
        /// <returns>The Export</returns>
        public Export GetActiveExport()
        {
            // If ActiveExportId is missing or not a number, TryParse leaves activeExportId at 0
            // and the lookup for id 0 is expected to find nothing, falling through to the first
            // export.
            int.TryParse(this.EdaCase.Properties.ActiveExportId, out int activeExportId);

            Export curExport = this.GetExport(activeExportId);

            // A deleted active export is treated like a missing one, and the case property is
            // repointed to the first export so later calls do not repeat the fallback.
            if (curExport == null || curExport.IsDeleted)
            {
                curExport = this.ExportRepo.GetFirstExport();

                // When the case has no exports at all, null is returned and ActiveExportId is left
                // unchanged.
                if (curExport != null)
                {
                    this.EdaCase.Properties.ActiveExportId = curExport.ID.ToString();
                }
            }

            return curExport;
        }

        /// <summary>
        /// Gets all of the export errors
        /// </summary>
        /// <returns>All of the export errors</returns>
        public ICollection<ExportError> GetAllExportErrors()
        {
            return this.ExportErrors.GetAllExportErrors();
        }

        /// <summary>
        /// Retrieves a dictionairy of all export names and their id's
        /// </summary>
        /// <returns></returns>
        public IDictionary<int, string> GetAllExportNamesById()
        {
            return this.ExportRepo.GetAllExportNamesById();
        }

        public ICollection<Export> GetAllExports(bool includeDeletedExports = false)
        {
            return this.ExportRepo.GetAllExports(includeDeletedExports);
        }

        public ICollection<Export> GetExports(IEnumerable<int> exportIds)
        {
            return this.ExportRepo.GetExports(exportIds);
        }

        /// <summary>
        /// Gets the count of filtered export errors.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="excludeItems">if set to <c>true</c>, then rows that have been excluded are excluded</param>
        /// <returns>The count of export errors filtered by the exception filters</returns>
        public int GetCountOfExportErrors(int exportId, bool excludeItems = false)
        {
            return this.ExportErrors.GetCountOfExportErrors(exportId, excludeItems);
        }

        /// <summary>
        /// Retrieves the default export name based on format 'Export-###'
        /// </summary>
        /// <returns>
        /// String of new export name
        /// </returns>
        public string GetDefaultExportName()
        {
            HashSet<string> exportNames = new HashSet<string>(this.ExportRepo.GetAllExportNames());

            // Counting starts from the number of existing names, so the first candidate is one
            // past that count; with 4 exports the first try is "Export-005".
            int curNumber = exportNames.Count;
            string proposedExportName;

            //Only if we find a name collision will we increment curNumber
            do
            {
                // PadLeft pads to at least three digits only, so 7 gives "Export-007" while 1000
                // gives "Export-1000" without truncation.
                proposedExportName = string.Format("Export-{0}", (++curNumber).ToString().PadLeft(3, '0'));
            } while (exportNames.Contains(proposedExportName));

            return proposedExportName;
        }

        public IEnumerable<ExceptionFilterValue> GetExceptionFilterValues(int exportId, ExceptionFilterType filterType,
            bool excludeItems = false)
        {
            return this.ExportErrors.GetExceptionFilterValues(exportId, filterType, excludeItems);
        }


        /// <summary>
        /// Retrieves the export for the given id
        /// </summary>
        /// <param name="exportId">The export's identifier.</param>
        /// <returns>
        ///  The export, else null if the identifier cannot be found
        /// </returns>
        public Export GetExport(int exportId)
        {
            return this.ExportRepo.GetExport(exportId);
        }

        /// <summary>
        /// Gets the export with the specified name
        /// </summary>
        /// <param name="exportName">The name of the exports to find</param>
        /// <returns>
        /// Export with the specified name, null if not found
        /// </returns>
        public Export GetExportByName(string exportName)
        {
            return this.ExportRepo.GetExportByName(exportName);
        }

        public ExportError GetExportErrorById(int exportErrorId, int exportId)
        {
            return this.ExportErrors.GetExportErrorById(exportErrorId, exportId);
        }

        /// <summary>
        /// Gets the export error checksum.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="excludeItems">if set to <c>true</c> [exclude items].</param>
        /// <returns></returns>
        public long GetExportErrorChecksum(int exportId, bool excludeItems = false)
        {
            return this.ExportErrors.GetExportErrorChecksum(exportId, excludeItems);
        }

        public int GetExportLocationId(Export export)
        {
            // The location path is the export directory joined with the export name, so renaming
            // an export or changing its directory yields a different path for later lookups.
            string exportPath = Path.Combine(export.GetExportConfig().ExportDirectory, export.Name);

            return this.ExportLocations.GetExportLocationId(export, exportPath);
        }

        /// <summary>
        ///  Gets the state (ExportState) of the export with the specified id
        /// </summary>
        /// <returns>
        ///  An <see cref="ExportState"/> indicating the export state
        /// </returns>
        public ExportState GetExportState(int exportId)
        {
            return this.ExportRepo.GetExportState(exportId);
        }

        /// <summary>
        /// Gets the export status checksum.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <returns></returns>
        public string GetExportStatusChecksum(int exportId)
        {
            return this.ExportRepo.GetExportStatusChecksum(exportId);
        }

        /// <summary>
        /// Gets the file names for the specified export errors.
        /// </summary>
        /// <param name="exportErrorIds">The export error identifiers.</param>
        /// <returns></returns>
        public IDictionary<int, string> GetFileNamesForErrors(IEnumerable<int> exportErrorIds)
        {
            return this.ExportErrors.GetFileNamesForErrors(exportErrorIds);
        }

        /// <summary>
        /// Gets a paged collection of export errors that match the given filters and id range 
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="lastReturnedId">The last id returned by the previous page, 0 if no previous results</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="excludeItems">if set to <c>true</c>, then rows that have been excluded are excluded</param>
        /// <param name="exceptionFilters">The exception filters.</param>
        /// <param name="includeFilteredDocuments">if set to <c>true</c> [include filtered documents].</param>
        /// <returns>
        /// A collection of export errors
        /// </returns>
        public IEnumerable<ExportError> GetFilteredErrors(int exportId, int lastReturnedId, int pageSize,
            IEnumerable<ExceptionFilter> exceptionFilters = null, bool includeFilteredDocuments = true, bool excludeItems = false)
        {
            return this.ExportErrors.GetFilteredErrors(exportId, lastReturnedId, pageSize, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        /// <summary>
        /// Gets a count of filtered export errors that match the given filters
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="excludeItems">if set to <c>true</c>, then rows that have been excluded are excluded</param>
        /// <param name="exceptionFilters">The exception filters.</param>
        /// <param name="includeFilteredDocuments">if set to <c>true</c> [include filtered documents].</param>
        /// <returns>
        /// A count of export errors 
        /// </returns>
        public int GetFilteredErrorsCount(int exportId, IEnumerable<ExceptionFilter> exceptionFilters = null, 
            bool includeFilteredDocuments = true, bool excludeItems = false)
        {
            return this.ExportErrors.GetFilteredErrorsCount(exportId, exceptionFilters, includeFilteredDocuments, excludeItems);
        }

        /// <summary>
        /// Gets the last IXVARO Direct export (IXVARO export to IXVARO DocRep).
        /// </summary>
        /// <returns>
        /// A IXVARO Direct export, if exists, null otherwise
        /// </returns>
        public Export GetLastIxvaroDirectExport()
        {
            return this.ExportRepo.GetLastIxvaroDirectExport();
        }

        /// <summary>
        /// Gets the id of the last export error.  This is useful when returning a paged list of exceptions
        /// and we want to know the range of the exception's id's.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="excludeItems">if set to <c>true</c>, rows that have been excluded are excluded</param>
        /// <returns>The id of the last export error</returns>
        public int GetLastExportErrorId(int exportId, bool excludeItems = false)
        {
            return this.ExportErrors.GetLastExportErrorId(exportId, excludeItems);
        }

        /// <summary>
        /// Gets the <see cref="ExportLocation"/>s for export.
        /// </summary>
        /// <param name="exportId"></param>
        /// <returns></returns>
        public ICollection<ExportLocation> GetLocationsForExport(int exportId)
        {
            return this.ExportLocations.GetLocationsForExport(exportId);
        }

        public ICollection<ExportErrorDisplayData> GetPagedExportErrorsByExportId(int pageNumber, int numberOfItemsPerPage, int exportId, bool excludeItems = false)
        {
            return this.ExportErrors.GetPagedExportErrorsByExportId(pageNumber, numberOfItemsPerPage, exportId, excludeItems);
        }

        /// <summary>
        /// Gets the name of the parent export.
        /// </summary>
        /// <param name="pid">The parent id.</param>
        /// <returns>The parent export name</returns>
        public string GetParentExportName(int pid)
        {
            return this.ExportRepo.GetParentExportName(pid);
        }

        /// <summary>
        /// Gets the pending locations.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <returns>The pending locations.</returns>
        public ICollection<ExportLocation> GetPendingLocations(int exportId)
        {
            return this.ExportLocations.GetPendingLocations(exportId);
        }

        public bool IsExportCancelled(int exportId)
        {
            return this.ExportRepo.IsExportCancelled(exportId);
        }

        public bool IsExportCancelledOrFailed(int exportId)
        {
            return this.ExportRepo.IsExportCancelledOrFailed(exportId);
        }

        public bool IsExportRunning()
        {
            return this.ExportRepo.IsExportRunning();
        }

        /// <summary>
        /// Determines if the export locations have all been marked completed
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <returns></returns>
        public int LocationSyncIsComplete(int exportId)
        {
            return this.ExportLocations.LocationSyncIsComplete(exportId);
        }

        /// <summary>
        /// Logs the export error.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="inventoryId">The inventory identifier.</param>
        /// <param name="category">The category.</param>
        /// <param name="message">The message.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="data">String representation of Filename</param>
        public void LogExportError(int exportId, int inventoryId, ExportErrorCategory category, string message, string detail = "", string data = "")
        {
            this.ExportErrors.LogExportError(exportId, inventoryId, category, message, detail, data);
        }

        /// <summary>
        /// Logs the export errors
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="inventoryIds">The inventory identifiers.</param>
        /// <param name="category">The category.</param>
        /// <param name="message">The message.</param>
        /// <param name="detail">The detail.</param>
        /// <param name="data">String representation of Filename</param>
        public void LogExportErrors(int exportId, IEnumerable<int> inventoryIds, ExportErrorCategory category, string message, string detail = "", string data = "")
        {
            this.ExportErrors.LogExportErrors(exportId, inventoryIds, category, message, detail, data);
        }

        /// <summary>
        /// Queues the export for export.
        /// </summary>
        /// <param name="export">The export.</param>
        /// <param name="checkCaseProcessingForDirectExports">Determines whether or not we need to check for NRE / LTI (case processing) jobs, 
        /// if set to True, all exports will queue normally, if false export queueing will look at the state of work "StandardExportOnly" property, not queuing IXVARO Direct and Image Exports
        /// </param>
        /// <param name="procSessId">if 0, create a new procsess, otherwise, pass this procsess to the export job.</param>
        public void QueueExportJob(Export export, bool checkCaseProcessingForDirectExports = true, int procSessId = 0)
        {
            // When workflow engine service control is on and this check is requested, the export
            // goes through the workflow path instead and none of the job queueing below runs.
            if (checkCaseProcessingForDirectExports && this.EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled)
            {
                this.QueueExportWorkflow(export);
                return;
            }

            // A procSessId of 0 means no session was supplied, so a new queueing session is
            // created and named after the export; any other id is reused and set back to Running.
            if (procSessId == 0)
            {
                procSessId = this.EdaCase.ProcessingSessionModel.AddSession(
                    DefinedWorkflowType.Export_ExportQueueing,
                    $"{export.Name} [{export.ID}]").Id;
            }
            else
            {
                this.EdaCase.ProcessingSessionModel.UpdateSessionState(procSessId, ProcessingSessionState.Running);
            }

            switch (export.Type)
            {
                // Subset exports skip generation: location ids are assigned first, items are queued,
                // then a job is added and the state goes straight to Exporting.
                case ExportType.Subset:

                    this.AssignExportLocationIds(export);

                    this.EdaCase.ExportQueue.QueueForExport(export.ID, 0);

                    this.EdaCase.JobsModel.AddJob(Activities.Export, export.ID, "", procSessId);
                    this.ExportRepo.SetExportState(export.ID, ExportState.Exporting);
                    break;
                case ExportType.IXVARODirect:
                case ExportType.GARSAVIK:
                    Activities activityType = Activities.GenerateExport;
                    string config = string.Empty;

                    // IXVARO Direct and GARSAVIK exports normally queue a generate job, but while case
                    // processing is running and checks are requested they become a HoldExport job
                    // carrying ExportAfterProcessing as config.
                    if (checkCaseProcessingForDirectExports)
                    {
                        if (this.EdaCase.Properties.IsPriviDorProcessing || this.EdaCase.Properties.IsTurboImportProcessing)
                        {
                            activityType = Activities.HoldExport;
                            config = WorkType.ExportAfterProcessing.ToString();
                        }
                    }

                    this.QueueJobAndResetExportIfNotExists(activityType, export.ID, config, procSessId);
                    break;
                default:
                    // Any other export type, including LoadFile and Unknown, falls back to a plain
                    // generate job with no config.
                    this.QueueJobAndResetExportIfNotExists(Activities.GenerateExport, export.ID, string.Empty, procSessId);
                    break;
            }

            // The start audit is written for every type on this path, even when no job was
            // actually created.
            this.AuditExportStart(export.ID);
        }

        public void QueueExportWorkflow(Export export)
        {
            var wf = new IXVARO.Eda.Models.Management.WorkflowManager(EdaCase);

            Management.WorkflowModel workflow = null;

            // Only IxvaroDirect and LoadFile have workflows here; Unknown, Subset and GARSAVIK throw
            // before anything is queued or any state changes.
            switch (export.Type)
            {
                case ExportType.Unknown:
                case ExportType.Subset:
                case ExportType.GARSAVIK:
                    throw new Exception("WFE does not currently support this export type [" + export.Type.ToString() + "]");

                case ExportType.IXVARODirect:
                    workflow = wf.CreateWorkflow(DefinedWorkflowType.Export_IXVARO, $"{export.Name} [{export.ID}]", 0);
                    break;
                case ExportType.LoadFile:
                    workflow = wf.CreateWorkflow(DefinedWorkflowType.Export_LoadFile, $"{export.Name} [{export.ID}]", 0);
                    break;
            }

            List<KeyValuePair<string, string>> initialVariables = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("ExportId", export.ID.ToString())
                 };

            // The export id is the only variable handed to the workflow, passed as a string under
            // the key ExportId.
            wf.QueueWorkflow(workflow, initialVariables);

            // The state is set to Pending only after the workflow was queued, so a failure while
            // queueing leaves the previous state.
            this.ExportRepo.SetExportState(export.ID, ExportState.Pending);
            this.AuditExportStart(export.ID);
        }

        public void QueueLoadFileGeneration(Export export)
        {
            ExportDetail detail = export.GetExportDetail();
            // The progress counter is reset to 0 so load file generation reports progress from the
            // start rather than from a previous operation.
            detail.Processed = 0;
            detail.Operation = ExportOperations.GenerateLoadFiles;
            detail.Message = ExportOperations.GenerateLoadFiles.GetDescription();

            string tmpDetail = ExportDetail.Serialize(detail);

            this.ExportRepo.QueueLoadFileGeneration(export, tmpDetail);
            // The job is added with session 0, meaning it is not tied to any processing session.
            this.EdaCase.JobsModel.AddJob(Activities.Export, export.ID, "", 0);
        }

        /// <summary>
        /// Renames the export.
        /// </summary>
        /// <param name="exportId">The export's identifier.</param>
        /// <param name="newName">The new export's name.</param>
        public void RenameExport(int exportId, string newName)
        {
            this.ExportRepo.RenameExport(exportId, newName);
        }

        /// <summary>
        /// Sets the Export's CancellationRequested flag and changes the Export's
        /// State to Cancelled.
        /// </summary>
        /// <param name="exportId"></param>
        public void RequestCancellation(int exportId)
        {
            // The cancellation flag is set before the jobs are removed, so the export is already
            // marked cancelled when its jobs move to the completed list.
            this.ExportRepo.RequestCancellation(exportId);

            /* Remove jobs, add them to the completed list */
            IJobsModel jobsModel = this.EdaCase.JobsModel;

            // Every export-related job is marked completed rather than deleted, so those jobs show
            // up as finished instead of disappearing.
            foreach (Job job in jobsModel.GetAllExportRelatedJobs(exportId))
            {
                jobsModel.JobCompleted(job);
            }
        }

        /// <summary>
        /// Saves to file all the excluded export errors in the parameter specified file name.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        public void SaveExcludedExportErrorsToFile(string filename, bool append)
        {
            ICollection<ExportErrorJoin> data = ExportErrors.GetExcludedExportErrors();
            this.SaveToFile(filename, data, append);
        }

        /// <summary>
        /// Saves to file all the export errors in the parameter specified file name.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="exportId"></param>
        public void SaveExportErrorsToFile(string filename, int exportId)
        {
            ICollection<ExportErrorJoin> data = this.ExportErrors.GetExportErrorDataForReport(exportId);

            // Unlike the other save methods, this one always overwrites the file because append
            // defaults to false.
            this.SaveToFile(filename, data);
        }

        /// <summary>
        /// Saves to file filtered.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="exceptionFilters">The exception filters.</param>
        /// <param name="errorIdsToSkip">The error ids to skip.</param>
        /// <param name="includeFilteredDocuments">if set to <c>true</c> [include filtered documents].</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        /// <param name="excludeItems">if set to <c>true</c>, then rows that have been excluded are excluded from the output</param>
        public void SaveToFileFiltered(string filename, int exportId,
            IEnumerable<ExceptionFilter> exceptionFilters = null, IEnumerable<int> errorIdsToSkip = null,
            bool includeFilteredDocuments = true, bool append = true, bool excludeItems = false)
        {
            ICollection<ExportErrorJoin> data = this.ExportErrors.GetFilteredExportErrorDataForReport(exportId, exceptionFilters, errorIdsToSkip, includeFilteredDocuments,
                excludeItems);

            this.SaveToFile(filename, data, append);
        }

        /// <summary>
        /// Saves to file selected.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="errorIdsToSave">The error ids to save.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        public void SaveToFileSelected(string filename, int exportId, IEnumerable<int> errorIdsToSave,
            bool append = true)
        {
            ICollection<ExportErrorJoin> data = this.ExportErrors.GetSelectedErrors(exportId, errorIdsToSave);

            this.SaveToFile(filename, data, append);
        }

        public int SetLocationIsComplete(int locationId, bool isComplete)
        {
            return this.ExportLocations.SetLocationIsComplete(locationId, isComplete);
        }

        /// <summary>
        /// Saves the configuration for the export.
        /// </summary>
        /// <param name="export">The export.</param>
        public void UpdateConfig(Export export)
        {
            this.UpdateConfig(export.ID, export.GetExportConfig());
        }

        /// <summary>
        /// Updates the configuration of the specified export.
        /// </summary>
        /// <param name="exportId">The export's identifier.</param>
        /// <param name="config">The config.</param>
        public void UpdateConfig(int exportId, ExportConfig config)
        {
            string exportConfig = ExportConfig.Serialize(config, true);

            this.ExportRepo.UpdateConfig(exportId, exportConfig);
        }

        /// <summary>
        /// Updates the detail.
        /// </summary>
        /// <param name="exportId">The export's identifier.</param>
        /// <param name="exportDetail">The new detail.</param>
        public void UpdateDetail(int exportId, string exportDetail)
        {
            this.ExportRepo.UpdateDetail(exportId, exportDetail);
        }

        public void UpdateDetail(int exportId, ExportDetail exportDetail)
        {
            string exportDetailBase64 = ExportDetail.Serialize(exportDetail);

            this.UpdateDetail(exportId, exportDetailBase64);
        }

        /// <summary>
        /// Updates the last export date-time
        /// </summary>
        /// <param name="export">The export.</param>
        public void UpdateLastExport(Export export, DateTime? lastExport)
        {
            export.LastExport = lastExport;
            this.ExportRepo.UpdateLastExport(export);
        }

        /// <summary>
        /// Updates the IXVARO case session id.
        /// </summary>
        /// <param name="exportId">The export identifier.</param>
        /// <param name="ixvaroSessionId">The ixvaro session identifier.</param>
        public void UpdateIxvaroSessionId(int exportId, int ixvaroSessionId)
        {
            this.ExportRepo.UpdateIxvaroSessionId(exportId, ixvaroSessionId);
        }

        /// <summary>
        /// Updates the current state of an export with the input parameters
        /// </summary>
        /// <param name="exportId">The id of the export</param>
        /// <param name="state">The state of the export to update to</param>
        /// <param name="preserveError">
        /// If true, do not modify the error bit of the export. Else, clear or set the error bit based on the state.
        /// </param>
        public void UpdateState(int exportId, ExportState state, bool preserveError = false)
        {
            this.ExportRepo.UpdateState(exportId, state, preserveError);
        }

        private void AuditExportStart(int exportId)
        {
            var export = this.GetExport(exportId);

            if (null == export)
                return;

            this.AuditRepo.AddAudit(AuditAction.ExportStarted,
                    "Export", exportId, $"Export: {export.Type}\\{export.Name} (Id: {export.ID}) was started", "", export.GetExportConfig().ExportDirectory);
        }

        private Export CreateExport(string name, ExportType type, int parentExportId, bool isApiExport = false)
        {
            Export newExport = new Export
            {
                Name = name,
                Type = type,
                Pid = parentExportId,
                IsApiExport = isApiExport,
                Created = DateTime.UtcNow
            };

            // Initialize the default export settings
            newExport
                .GetExportConfig()
                .SetDefaults(
                    this.EdaCase,
                    newExport,
                    isApiExport);

            // Add export to database
            // Retrieve a copy with the new id
            Export createdExport = this.ExportRepo.AddExport(newExport);

            // Create Audit
            this.AuditRepo.AddAudit(AuditAction.ExportAdded,
                "Export", createdExport.ID, $"Export: {createdExport.Type.ToString()}\\{createdExport.Name} (Id: {createdExport.ID}) was created", "", "");

            return createdExport;
        }

        /// <summary>
        /// Queues the export job and resets the export to a pending state
        /// </summary>
        /// <param name="jobType"></param>
        /// <param name="exportId"></param>
        /// <returns>Number of jobs created</returns>
        private int QueueJobAndResetExportIfNotExists(Activities jobType, int exportId, string config, int procSessId)
        {
            int count = EdaCase.JobsModel.AddJob(jobType, exportId, config, procSessId);
            if (count > 0)
            {
                ExportRepo.SetExportState(exportId, ExportState.Pending);
            }
            return count;
        }

        /// <summary>
        /// Logic behind save to file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="items">The items.</param>
        /// <param name="append">if set to <c>true</c> [append].</param>
        private void SaveToFile(string filename, IEnumerable<ExportErrorJoin> items, bool append = false)
        {
            int itemNumber = 0;
            string header = string.Join(",", "Number", "Created", "ExportNumber", "InventoryId", "SourceId", "Category", "FileRef", "Message", "Detail");
            StringBuilder lineBuilder = new StringBuilder();
            StringBuilder chunkedBuilder = new StringBuilder();

            using (TextWriter output = new StreamWriter(filename, append, Encoding.UTF8))
            {
                output.WriteLine(header);

                foreach (ExportErrorJoin item in items)
                {
                    string filenameAndPath = item.Path;

                    // Composite name wins over the plain file name when present; both are joined
                    // to the path with a backslash.
                    if (string.IsNullOrEmpty(item.CompositeName) == true)
                    {
                        filenameAndPath = $"{filenameAndPath}\\{item.Filename}";
                    }
                    else
                    {
                        filenameAndPath = $"{filenameAndPath}\\{item.CompositeName}";
                    }

                    itemNumber++;
                    lineBuilder.Append(itemNumber).Append(',');
                    // Created is converted to local time and printed with the short "g" pattern,
                    // so the text depends on the machine's time zone and culture.
                    lineBuilder.Append(item.Created.ToLocalTime().ToString("g")).Append(',');
                    lineBuilder.Append(item.ExportNumber).Append(',');
                    lineBuilder.Append(item.InventoryId).Append(',');
                    lineBuilder.Append(item.SourceId).Append(',');
                    // Text columns are wrapped in double quotes so embedded commas stay in one
                    // field; quotes inside the values are written unchanged.
                    lineBuilder.Append('"').Append(item.Category.ToString()).Append('"').Append(',');
                    lineBuilder.Append('"').Append(filenameAndPath).Append('"').Append(',');
                    lineBuilder.Append('"').Append(item.Message).Append('"').Append(',');
                    lineBuilder.Append('"').Append(item.Detail).Append('"');

                    chunkedBuilder.AppendLine(lineBuilder.ToString());
                    lineBuilder.Clear();

                    // Rows are flushed to the writer every 100 items, so at most 100 built rows
                    // are held in memory; with 250 items the writes happen at 100, 200 and then
                    // the final 50.
                    if (itemNumber % 100 == 0)
                    {
                        output.Write(chunkedBuilder.ToString());
                        chunkedBuilder.Clear();
                    }
                }

                // Writes the remaining rows of the last partial chunk; with an empty item list
                // only the header is written.
                if (chunkedBuilder.Length > 0)
                {
                    output.Write(chunkedBuilder.ToString());
                }
            }
        }

        void IExportLegacyUpdate.UpdateLegacyExport()
        {
            // Only cases created with schema version 14 or lower are upgraded; newer cases return
            // without any change.
            if (this.EdaCase.Properties.InitialSchemaVersion > 14)
                return; // don't bother checking on load file settings
                
            Export export = this.ExportRepo.GetFirstExport();
                
            if (null == export)
                return; // no exports to update

            // The export repository must also implement ILegacyUpdateExportRepository, otherwise
            // this cast throws.
            LegacyExportConfiguration legacyConfig = ExportRepo.GetLegacyExportConfiguration(export.ID);
            ExportConfig config = export.GetExportConfig();

            // A table named 'LoadFileOptions' represents configuration that was removed from Release 2
            // We carry the configuration into the configuration blob.
            if (null != legacyConfig)
            {
                config.IncludeEmailsInThread = legacyConfig.IncludeEntireEmailThread;
                config.IxvaroCaseName = legacyConfig.TargetIxvaroCaseName;
                config.IxvaroCaseIni = legacyConfig.TargetIxvaroCaseProjectIni;

                // Overrides the default 'ExportScopes.Tagged' for derived work completed in R2 (but exported in R1)
                if (legacyConfig.IncludeAllFilteredItems)
                {
                    // Legacy settings that included all filtered items map to the Filtered scope;
                    // otherwise the Tagged scope is set explicitly.
                    config.ExportScope = ExportScopes.Filtered;
                }
                else
                {
                    config.ExportScope = ExportScopes.Tagged;
                }
            }
            // Included and excluded tag lists are rebuilt from current tags even when no legacy
            // configuration row exists.
            config.IncludedTagIds = TagRepo.GetAllTagIdsWithExport().ToList();
            config.ExcludedTagIds = TagRepo.GetAllExcludedTagIds().ToList();

            export.SetExportConfig(config);
                
            // Changes the existing base export name for legacy upgraded cases
            this.RenameExport(export.ID, "Legacy Export (R1,R2)");

            this.UpdateConfig(export.ID, config);
        }
    }
}
