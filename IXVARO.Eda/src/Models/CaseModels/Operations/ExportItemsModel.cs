/*
 * Export items in a case are handled here by passing calls through to the export items repository.
 * Most methods forward their arguments unchanged. A few add their own logic. The delete and
 * error-reset operations record an audit entry holding the affected count. GetExportables turns
 * sort choices into a comma-separated column list and derives flags before querying.
 * GetExportParentGuids resolves each item's nearest ordinal-bearing ancestor in memory. Retrying
 * errors creates a processing session, attaches inventory ids in chunks of 2000, then queues a job
 * for that session, and this order must be kept.
 */
using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Sources;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Operations;
using VELMELIA.Logging;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    internal sealed class ExportItemsModel : IExportItemsModel
    {
        private readonly IAuditRepository AuditRepo;
        /// <summary>
        /// Supplies the case properties (IsEdaProcessing, LegacyArchiveExport) and the
        /// processing-session, jobs and exceptions models used by the retry path.
        /// </summary>
        private readonly IEdaCase EdaCase;
        private readonly IExportItemsRepository ExportItemsRepo;

        /// <summary>
        /// The three dependencies are stored as given, and every public method relies on them.
        /// </summary>
        internal ExportItemsModel(IExportItemsRepository exportItemsRepository, IAuditRepository auditRepository, IEdaCase edaCase)
        {
            this.ExportItemsRepo = exportItemsRepository;
            this.AuditRepo = auditRepository;
            this.EdaCase = edaCase;
        }

        public void AddExportItems(IList<ExportItem> exportItemsToAdd)
        {
            this.ExportItemsRepo.AddExportItems(exportItemsToAdd);
        }

        public void AssignLocationValueIfNull(int exportId, int locationId)
        {
            this.ExportItemsRepo.AssignLocationValueIfNull(exportId, locationId);
        }

        public void AssignOrdinals(int exportId)
        {
            this.ExportItemsRepo.AssignOrdinals(exportId);
        }

        public int DeleteAll(int exportId)
        {
            // The audit entry is written only after the repository reports how many rows went, so
            // the count appears both in the description and as the audited value.
            int delCount = this.ExportItemsRepo.DeleteAll(exportId);

            this.AuditRepo.AddAudit(AuditAction.ExportItemsDeleteAll, type: "Export", affectedId: exportId, affectedDescription: string.Format("{0:N0} items were deleted from export (Id: {1})", delCount.ToString(), exportId.ToString()), value: delCount.ToString(), valueData: string.Empty);

            return delCount;
        }

        public int DeleteNew(int exportId)
        {
            // Same audit pattern as DeleteAll, recorded under a separate action so deleting only
            // unexported items can be told apart in the audit trail.
            int delCount = this.ExportItemsRepo.DeleteNew(exportId);

            this.AuditRepo.AddAudit(AuditAction.ExportItemsDeleteNew, type: "Export", affectedId: exportId, affectedDescription: string.Format("{0:N0} unexported items were deleted from export (Id: {1})", delCount.ToString(), exportId.ToString()), value: delCount.ToString(), valueData: string.Empty);

            return delCount;
        }

        public int GetCountOfItemsInExport(int exportId, bool withErrors = false, bool isExported = false, bool withoutErrors = false, bool isNotExported = false, bool isExtracted = false)
        {
            return this.ExportItemsRepo.GetCountOfItemsInExport(exportId, withErrors, isExported, withoutErrors, isNotExported, isExtracted);
        }

        public ICollection<string> GetCustodianNamesInExport(int exportId)
        {
            return this.ExportItemsRepo.GetCustodianNamesInExport(exportId);
        }

        public long GetExpandedCountActualSum(int exportId)
        {
            return this.ExportItemsRepo.GetExpandedCountActualSum(exportId);
        }

        public long GetExpandedCountExpectedSum(int exportId)
        {
            return this.ExportItemsRepo.GetExpandedCountExpectedSum(exportId);
        }

        public IList<Exportable> GetExportables(IDictionary<int, FamilyExportNumber> familyExports, Export export, IEnumerable<int> ids, IEnumerable<ExportConfig.ExportSetOrderBy> orderBys, ExportConfig.EmailItemOrderBy sentDateSortOrder, IEnumerable<int> nonArchiveContainerFileTypes, IEnumerable<int> archiveFileTypes)
        {
            // Each sort choice is mapped through OrderMapping to a column name, and the names are
            // joined with a trailing comma. For example, Custodian then Session gives
            // "CustodianId,ImportSessionId,". A null or empty list gives an empty string. A choice
            // missing from the mapping makes the dictionary indexer throw KeyNotFoundException.
            string orderByStr =
                orderBys != null && orderBys.Any() ?
                    string.Join(",", orderBys.Select
                    (o =>
                        {
                            return ExportItemsModel.OrderMapping[o];
                        }
                    )) + ","
                : string.Empty;

            // True only when Session is among the chosen orders. Null counts as false.
            bool requiresSessionOrder = orderBys != null ? orderBys.Any(o => o == ExportConfig.ExportSetOrderBy.Session) : false;

            // Attachments are considered only for types other than image load file and native log
            // file, and then only if the config enables them. Short-circuiting means
            // GetExportConfig is not called for those two types.
            bool includeAttachments = export.Type != ExportType.ImageLoadFile && export.Type != ExportType.NativeLogFile &&
                                      export.GetExportConfig().IncludeAttachments;

            // Are the attachements sort orders chosen for email export
			bool emailSentDateNewestSortOrder = sentDateSortOrder == ExportConfig.EmailItemOrderBy.SentOnNewestToOldest;

            return this.ExportItemsRepo.GetExportables(familyExports, export, ids, orderByStr, requiresSessionOrder, includeAttachments, emailSentDateNewestSortOrder, nonArchiveContainerFileTypes, archiveFileTypes);
        }

        public AttachmentData GetExportAttachmentData(int exportId, int familyPid)
        {
            return this.ExportItemsRepo.GetExportAttachmentData(exportId, familyPid);
        }

        public ICollection<int> GetExportedInventoryIds(int exportId, bool includeApiExportedDocs = true)
        {
            return this.ExportItemsRepo.GetExportedInventoryIds(exportId, includeApiExportedDocs);
        }

        public ICollection<ExportItem> GetExportItemsForExport(int exportId)
        {
            return this.ExportItemsRepo.GetExportItemsForExport(exportId);
        }

        public ICollection<ExportItem> GetExportItemsForExportAndInventoryItems(int exportId,
            IEnumerable<int> inventoryIds)
        {
            return this.ExportItemsRepo.GetExportItemsForExportAndInventoryItems(exportId, inventoryIds);
        }

        public IDictionary<int, string> GetExportNumbersForExport(int exportId, IEnumerable<int> inventoryIds)
        {
            return this.ExportItemsRepo.GetExportNumbersForExport(exportId, inventoryIds);
        }

        public IDictionary<int, System.Guid> GetExportParentGuids(IEnumerable<int> familyIds)
        {
            // A null or empty id list returns an empty dictionary without touching the repository.
            if (familyIds.IsNullOrEmpty())
            {
                return new Dictionary<int, System.Guid>(0);
            }

            // All family members are fetched once, so the ancestor walk below searches this
            // in-memory collection rather than querying per item.
            ICollection<ExportParent> allParents = this.ExportItemsRepo.GetAllExportFamilyMembers(familyIds);
            Dictionary<int, System.Guid> allParentGuids = new Dictionary<int, System.Guid>();
            foreach (ExportParent parent in allParents)
            {
                ExportParent currentParent = parent;
                System.Guid parentGuid = System.Guid.Empty;
                // The walk starts at the item's parent, not the item itself. It climbs by Pid
                // while that parent is present in the fetched set and stops at the first ancestor
                // with Ordinal >= 0, taking its GUID. Example: item 7 has Pid 5, item 5 has
                // Ordinal -1 and Pid 3, and item 3 has Ordinal 0, so item 7 gets item 3's GUID.
                // Reaching Pid <= 0 or leaving the set leaves Guid.Empty.
                while (currentParent.Pid > 0 && allParents.Any(x => x.Id == currentParent.Pid))
                {
                    ExportParent currentParentParent = allParents.FirstOrDefault(x => x.Id == currentParent.Pid);
                    if (currentParentParent == null)
                    {
                        break;
                    }

                    currentParent = currentParentParent;
                    if (currentParent.Ordinal >= 0)
                    {
                        parentGuid = currentParent.GUID;
                        break;
                    }
                }

                // Dictionary.Add throws ArgumentException if the repository returns two members
                // with the same Id.
                allParentGuids.Add(parent.Id, parentGuid);
            }

            return allParentGuids;
        }

        public ICollection<int> GetInventoryIdsForExport(int exportId, bool includeEntireFamily)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExport(exportId, includeEntireFamily);
        }

        public ICollection<int> GetInventoryIdsForExportExclusionLog(int exportId, bool includeAttachments)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExportExclusionLog(exportId, includeAttachments);
        }

        public ICollection<int> GetInventoryIdsForExportInclusionLog(int exportId, bool includeAttachments, IEnumerable<int> ignoredContainerFileTypes)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExportInclusionLog(exportId, includeAttachments, ignoredContainerFileTypes);
        }

        public ICollection<int> GetInventoryIdsForExportItemsWithErrors(int exportId)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExportItemsWithErrors(exportId);
        }

        public ICollection<int> GetInventoryIdsForExportLocations(int exportId, IEnumerable<int> locationIds,
            bool includeExportedDocs)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExportLocations(exportId, locationIds, includeExportedDocs);
        }

        public ICollection<int> GetInventoryIdsForExportLocationsForFamily(int exportId,
            IEnumerable<int> locationIds, IEnumerable<int> familyPids, bool includeExportedDocs)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExportLocationsForFamily(exportId, locationIds, familyPids, includeExportedDocs);
        }

        public ICollection<int> GetInventoryIdsForExportNumbers(int exportId, IEnumerable<string> exportNumbers)
        {
            return this.ExportItemsRepo.GetInventoryIdsForExportNumbers(exportId, exportNumbers);
        }

        public int GetItemsCount(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly,
            bool topLevelOnly)
        {
            return this.ExportItemsRepo.GetItemsCount(exportId, exportedStatus, exportedWithErrorsOnly, topLevelOnly);
        }

        public long GetItemsSize(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly)
        {
            return this.ExportItemsRepo.GetItemsSize(exportId, exportedStatus, exportedWithErrorsOnly, topLevelOnly);
        }

        public int GetLastOrdinal(int exportId)
        {
            return this.ExportItemsRepo.GetLastOrdinal(exportId);
        }        

        public int GetNumberOfItemsExportedBasedOnExportDate(int exportId)
        {
            return this.ExportItemsRepo.GetNumberOfItemsExportedBasedOnExportDate(exportId);
        }

        public ICollection<Source> GetSourcesInExport(int exportId, bool unexportedOnly = true)
        {
            return this.ExportItemsRepo.GetSourcesInExport(exportId, unexportedOnly);
        }

        public void ProcessPendingDeletes(int exportId)
        {
            this.ExportItemsRepo.ProcessPendingDeletes(exportId);
        }

        public ICollection<string> GetExportedDupHashes(int exportId)
        {
            return this.ExportItemsRepo.GetExportedDupHashes(exportId);
        }

        public void ResetExportDuplicates(ICollection<string> dupHashes, int exportId)
        {
            // The re-export duplicate data is built once and applied to every given hash for this
            // export.
            string updateData = DupeRecord.GetReExportDupData();
            this.ExportItemsRepo.ResetExportDuplicates(exportId, dupHashes, updateData);
        }

        public int ResetExportErrors(int exportId)
        {
            // Audited like the deletions, with the number of reset rows as the value.
            int resetCount = this.ExportItemsRepo.ResetExportErrors(exportId);
            // The reset count is audited the same way as deletions, with value holding the count.
            this.AuditRepo.AddAudit(AuditAction.ExportItemsResetErrors, type: "Export", affectedId: exportId, affectedDescription: string.Format("{0:N0} export errors were reset (Id: {1})", resetCount.ToString(), exportId.ToString()), value: resetCount.ToString(), valueData: string.Empty);

            return resetCount;
        }

        public void RetryExportErrors(int exportId, IEnumerable<ExportError> exportErrors)
        {
            // ToList materialises the sequence once, so the logged count and the chunking work
            // over the same items. A null sequence throws here, before logging.
            List<ExportError> errorList = exportErrors.ToList();
            Log.Info("Queueing retry for {0:N0} export errors", errorList.Count.ToString());
			try
            {
                // add workflow session and queue job to reprocess errors
                if (this.EdaCase.Properties.IsEdaProcessing)
                {
                    this.RetryEdaErrors(exportId, errorList);
                }
                else
                {
                    this.RetryExternalCaseErrors(exportId, errorList);
                }
            }
			catch (System.Exception ex)
			{
                // The failure is logged with full details, and the bare throw rethrows the same
                // exception with its original stack trace.
                Log.Error("Queue for re-processing failed. Details: " + ex.ToString());
                throw;
			}
        }

        public void SetExpandedCountExpected(int exportId, IEnumerable<int> archiveFileCategories, IEnumerable<int> containerCategories)
        {
            // The legacy archive flag comes from the case rather than the caller and is passed to
            // the repository's expected-count calculation.
            bool legacyArchiveExport = this.EdaCase.Properties.LegacyArchiveExport;
            this.ExportItemsRepo.SetExpandedCountExpected(exportId, archiveFileCategories, containerCategories, legacyArchiveExport);
        }

        public void UpdateIsApiExported(int exportId, IEnumerable<int> inventoryIds, bool isApiExported = true)
        {
            this.ExportItemsRepo.UpdateIsApiExported(exportId, inventoryIds, isApiExported);
        }

        /// <summary>
        /// Maps sort choices to the column names that GetExportables joins into its order-by
        /// string. Only these three choices are supported.
        /// </summary>
        private static readonly IDictionary<ExportConfig.ExportSetOrderBy, string> OrderMapping = new Dictionary<ExportConfig.ExportSetOrderBy, string>()
        {
            {ExportConfig.ExportSetOrderBy.Custodian, "CustodianId"},
            {ExportConfig.ExportSetOrderBy.Source, "SourceId"},
            {ExportConfig.ExportSetOrderBy.Session, "ImportSessionId"}
        };

        private void RetryEdaErrors(int exportId, List<ExportError> errorList)
        {
            // The session is created first so the chunking step can attach inventory ids to its
            // Id. The job is queued last, referencing that session. An empty list still yields a
            // session and a job.
            int procSessId = this.EdaCase.ProcessingSessionModel.AddSession(DefinedWorkflowType.Export, $"Retry errors for Export [{exportId}]", 0).Id;
            this.RetryErrorChunks(errorList, procSessId, true);
            this.EdaCase.JobsModel.AddJob(Activities.ExportRetryErrorsEda, exportId, string.Empty, procSessId);
        }

        private void RetryErrorChunks(List<ExportError> errorList, int procSessId, bool isEdaProcessing)
        {
            int chunkIndex = 0;
            // The first chunk is the whole list when it has 2000 or fewer items. An empty list
            // gives chunkSize 0, and the loop does not run.
            int chunkSize = errorList.Count > 2000 ? 2000 : errorList.Count;
            while (chunkIndex < errorList.Count)
            {
                List<ExportError> errChunks = errorList.GetRange(chunkIndex, chunkSize);
                IEnumerable<int> chunkInvIds = errChunks.Select(x => x.InventoryId);
                this.EdaCase.ProcessingSessionModel.AddProcessingSessionInventoryIds(procSessId, chunkInvIds);
                // Checks the case property rather than the isEdaProcessing argument. Only non-EDA
                // cases queue items with re-processable exceptions for re-analysis.
                if (!this.EdaCase.Properties.IsEdaProcessing)
                {
                    ICollection<int> reProcInventoryIds = this.EdaCase.ExceptionsModel.FindItemsWithReProcessableExceptions(chunkInvIds);
                    // A fresh ExceptionManager is created for each chunk and bound to this case.
                    ExceptionManager exceptionManager = new ExceptionManager(this.EdaCase);
                    foreach (int inventoryId in reProcInventoryIds)
                    {
                        exceptionManager.QueueForReAnalysis(inventoryId, procSessId);
                    }
                }
                // The repository receives the chunk after its inventory ids have been attached to
                // the session.
                this.ExportItemsRepo.RetryErrorChunks(errChunks, procSessId, isEdaProcessing);
                chunkIndex += chunkSize;
                // The next chunk is 2000 items, or whatever remains if fewer than 2000 are left.
                // For 4500 errors, the chunks are 2000, then 2000, then 500, after which
                // chunkIndex reaches 4500 and the loop ends.
                chunkSize = chunkIndex + 2000 > errorList.Count ? errorList.Count - chunkIndex : 2000;
            }
        }

        private void RetryExternalCaseErrors(int exportId, List<ExportError> errorList)
        {
            int procSessId = this.EdaCase.ProcessingSessionModel.AddSession(DefinedWorkflowType.Export, $"Retry errors for Export [{exportId}]", 0).Id;
        
            // Unlike the EDA path, an empty list skips chunking here. The job is still queued with
            // the ExportGeneration work type.
            if (!errorList.IsNullOrEmpty())
            {
                this.RetryErrorChunks(errorList, procSessId, false);
            }

            this.EdaCase.JobsModel.AddJob(Activities.ExportRetryErrorsExternal, exportId, WorkType.ExportGeneration.ToString(), procSessId);
        }
    }
}
