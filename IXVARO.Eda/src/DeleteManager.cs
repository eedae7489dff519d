/*
 * Deletes EDA documents, sources and custodians, and the IXVARO documents linked to them, either
 * at once or by queuing them for a later workflow. The public methods either delete at once under
 * a new or given processing session, or only write ids to the document delete queue and queue a
 * workflow. Every immediate delete reaches the private delete-id overload of DeleteDocuments. That
 * overload reads file and index data for a flagged batch, runs the DeleteDocumentsForJobId stored
 * procedure, and then queues cached files, index entries and IXVARO files and folders for removal
 * by that session. One IXVARO case is opened lazily, kept in ixvaroCase and shared by the
 * constructor and the IXVARO file lookups.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Models.Management;
using IXVARO.Eda.Repositories;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Document;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Linq;

namespace IXVARO.Eda
{
    /// <summary>
    /// Each instance is bound to one case. It holds one query executor on that case's connector and
    /// at most one opened IXVARO case, so repeated deletes through the same instance reuse both.
    /// </summary>
    public class DeleteManager
    {
        private readonly IEdaCase EdaCase;
        /// <summary>
        /// Built once in the constructor; only ExecuteDbDelete runs commands through it.
        /// </summary>
        private readonly QueryExecutor Qex;
        /// <summary>
        /// Null until GetIxvaroCase first succeeds. It is not readonly because it is filled lazily
        /// outside the constructor.
        /// </summary>
        private IxvaroCase ixvaroCase;

        public DeleteManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
            Qex = QueryStart.WithDatabase(EdaCase.Connector);
            // GetIxvaroCase runs in the constructor only when the turbo import into IXVARO flag is set.
            // In that mode, constructing a DeleteManager throws IxvaroIntegrationException if there
            // is no active IXVARO Direct export or its case INI is missing.
            ShouldUpdateIxvaroDedupStatus = EdaCase.Properties.IsTurboImportProcessingIntoIXVARO && GetIxvaroCase().UpdateDeduplicationStatus;
        }

        private bool ShouldUpdateIxvaroDedupStatus { get; }

        /// <summary>
        /// Deletes each custodian at once under one new DocumentDelete workflow. The workflow is
        /// created first so its ProcessingSessionId can tag the file and index queue entries made
        /// during the deletes. It is queued only when something was deleted.
        /// </summary>
        public void DeleteCustodians(IEnumerable<int> custodianIds)
        {
            try
            {
                // custodianIds is enumerated here and again by the loop, so a lazy sequence is
                // evaluated twice.
                var custodianIdList = string.Join(",", custodianIds);
                string description = $"Deleting custodians [{custodianIdList}]";

                WorkflowManager workflowManager = new WorkflowManager(EdaCase);
                WorkflowModel workflowModel = workflowManager.CreateWorkflow(DefinedWorkflowType.DocumentDelete, description);

                DeleteResult deleteResult = new DeleteResult();
                foreach (int custodianId in custodianIds)
                {
                    // DeleteResult values are summed with its + operator. For example, custodian 1
                    // whose two sources are both removed and custodian 2 with no sources give
                    // SourcesDeleted 2 and CustodiansDeleted 2. No agent instance is involved, so
                    // 0 is passed.
                    deleteResult += DeleteCustodian(custodianId, workflowModel.ProcessingSessionId, Environment.UserName, 0);
                }

                // Errors is not checked, so a run that only failed to delete some sources also
                // returns here, and the created workflow is never queued.
                if (deleteResult.DocumentsDeleted == 0 && deleteResult.SourcesDeleted == 0 && deleteResult.CustodiansDeleted == 0)
                {
                    return;
                }

                workflowManager.QueueWorkflow(workflowModel);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception in delete sources. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Deletes the given EDA documents at once under the caller's processing session. After the
        /// delete it always refreshes the inventory timestamp, and optionally adds duplicate sync
        /// jobs and recounts the affected sources.
        /// </summary>
        public void DeleteDocuments(IEnumerable<int> ids, bool synchronizeCounters, bool synchronizeDuplicates, bool isBeingReprocessed, int procSessId)
        {
            try
            {
                _ = $"Deleting [{ids.Count()}] documents";

                if (isBeingReprocessed)
                {
                    // Runs before the documents are flagged and deleted, while their inventory
                    // rows are still present.
                    EdaCase.InventoryItemModel.SaveIdentifierInfoForReprocessedDocs(ids);
                }

                var sourceIdsToSynchronize = new List<int>();
                // The IXVARO id list passed here is empty, so only EDA documents are flagged.
                // deleteResult.SourceIdsToSynchronize is used below, not this list.
                DeleteResult deleteResult = DeleteDocuments(ids, sourceIdsToSynchronize, procSessId, Environment.UserName, 0);

                // Set even when nothing was deleted.
                new TimeStampRepository(EdaCase).SetTimeStamp(TimeStampRepository.TimeStampKeys.HACK_Inventory_LastUpdated);

                // Both the caller's flag and the case setting are needed. The jobs are added in
                // order: duplicate sync first, then collection rebuild.
                if (synchronizeDuplicates && EdaCase.Properties.DeduplicationEnabled)
                {
                    var jobsModel = EdaCase.JobsModel;
                    jobsModel.AddJob(Activities.SynchronizeDuplicates, 0, string.Empty, procSessId);
                    jobsModel.AddJob(Activities.RebuildCollections, 0, string.Empty, procSessId);
                }

                if (synchronizeCounters)
                {
                    // These source ids come from the EDA flagging step, which runs only when ids
                    // is not empty.
                    Log.Info($"Synchronizing source counters. IDs: {string.Join(",", deleteResult.SourceIdsToSynchronize)}");
                    EdaCase.SourceModel.SynchronizeAnalysisCounters(deleteResult.SourceIdsToSynchronize);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception in delete documents. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Like DeleteCustodians, but the per-source results are discarded. The workflow is queued
        /// even when no source was deleted.
        /// </summary>
        public void DeleteSources(IEnumerable<int> sourceIds)
        {
            try
            {
                string sourceIdList = string.Join(",", sourceIds);
                string description = $"Deleting source Ids {{{sourceIdList}}}]";
                WorkflowManager workflowManager = new WorkflowManager(EdaCase);
                WorkflowModel workflowModel = workflowManager.CreateWorkflow(DefinedWorkflowType.DocumentDelete, description);
                foreach (int sourceId in sourceIds)
                {
                    DeleteSource(sourceId, workflowModel.ProcessingSessionId, Environment.UserName, 0);
                }

                workflowManager.QueueWorkflow(workflowModel);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception in delete sources. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Nothing is deleted here. The custodian ids are written to the delete queue, tagged with
        /// the new workflow's session id, and the workflow is then queued. A null or empty input
        /// returns before any workflow is created.
        /// </summary>
        public void QueueCustodiansForDelete(IEnumerable<int> custodianIdsToDelete)
        {
            if (custodianIdsToDelete.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var custodianIdList = string.Join(",", custodianIdsToDelete);
                string description = $"Deleting custodians [{custodianIdList}]";
                WorkflowManager workflowManager = new WorkflowManager(EdaCase);
                // The workflow type follows the turbo import setting, so queued deletes also clean
                // IXVARO data when documents go into IXVARO.
                DefinedWorkflowType workflowType = EdaCase.Properties.IsTurboImportProcessingIntoIXVARO ? DefinedWorkflowType.DocumentIxvaroDelete : DefinedWorkflowType.DocumentDelete;
                WorkflowModel workflowModel = workflowManager.CreateWorkflow(workflowType, description);

                // Queue rows are written before the workflow is queued, so they already carry its
                // session id when the workflow enters the queue.
                EdaCase.DocumentDeleteQueueModel.EnqueueCustodians(custodianIdsToDelete, Environment.UserName, workflowModel.ProcessingSessionId);
                workflowManager.QueueWorkflow(workflowModel);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception while queuing sources for delete. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Same queuing pattern as QueueCustodiansForDelete, but for inventory ids. The description
        /// holds only the count, not the ids.
        /// </summary>
        public void QueueDocumentsForDelete(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                string description = $"Deleting {inventoryIds.Count()} documents";
                WorkflowManager workflowManager = new WorkflowManager(EdaCase);
                DefinedWorkflowType workflowType = EdaCase.Properties.IsTurboImportProcessingIntoIXVARO ? DefinedWorkflowType.DocumentIxvaroDelete : DefinedWorkflowType.DocumentDelete;
                WorkflowModel workflowModel = workflowManager.CreateWorkflow(workflowType, description);

                EdaCase.DocumentDeleteQueueModel.EnqueueDocuments(inventoryIds, Environment.UserName, workflowModel.ProcessingSessionId);
                workflowManager.QueueWorkflow(workflowModel);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception while queuing sources for delete. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Same queuing pattern for IXVARO document identifiers. Unlike the other queue methods,
        /// the user name comes from the caller rather than Environment.UserName.
        /// </summary>
        public void QueueIxvaroDocumentsForDelete(IEnumerable<IxvaroDocumentIdentifier> ixvaroDocIdentifiers, string userName)
        {
            if (ixvaroDocIdentifiers.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                string description = $"Deleting {ixvaroDocIdentifiers.Count()} IXVARO documents";
                WorkflowManager workflowManager = new WorkflowManager(EdaCase);
                DefinedWorkflowType workflowType = EdaCase.Properties.IsTurboImportProcessingIntoIXVARO ? DefinedWorkflowType.DocumentIxvaroDelete : DefinedWorkflowType.DocumentDelete;
                WorkflowModel workflowModel = workflowManager.CreateWorkflow(workflowType, description);

                EdaCase.DocumentDeleteQueueModel.EnqueueIxvaroDocuments(ixvaroDocIdentifiers, userName, workflowModel.ProcessingSessionId);
                workflowManager.QueueWorkflow(workflowModel);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception while queuing sources for delete. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Same queuing pattern for source ids. The workflow type follows the turbo import setting
        /// as in the other queue methods.
        /// </summary>
        public void QueueSourcesForDelete(IEnumerable<int> sourceIdsToDelete)
        {
            if (sourceIdsToDelete.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var sourceIdList = string.Join(",", sourceIdsToDelete);
                string description = $"Deleting source Ids [{sourceIdList}]";
                WorkflowManager workflowManager = new WorkflowManager(EdaCase);
                DefinedWorkflowType workflowType = EdaCase.Properties.IsTurboImportProcessingIntoIXVARO ? DefinedWorkflowType.DocumentIxvaroDelete : DefinedWorkflowType.DocumentDelete;
                WorkflowModel workflowModel = workflowManager.CreateWorkflow(workflowType, description);

                EdaCase.DocumentDeleteQueueModel.EnqueueSources(sourceIdsToDelete, Environment.UserName, workflowModel.ProcessingSessionId);
                workflowManager.QueueWorkflow(workflowModel);
            }
            catch (Exception e)
            {
                Log.Error($"Fatal exception while queuing sources for delete. Details: {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Deletes every source of the custodian, and deletes the custodian only if all of them
        /// were removed. For example, three sources with one left pending give SourcesDeleted 2,
        /// which is not 3, so the custodian stays and Errors is 1. A custodian with no sources
        /// matches 0 to 0 and is deleted.
        /// </summary>
        internal DeleteResult DeleteCustodian(int custodianId, int procSessId, string userName, int agentInstanceId)
        {
            DeleteResult deleteResult = new DeleteResult();

            Log.Info($"Beginning delete of custodian [{custodianId}]");
            // The result is enumerated three times: by two Count calls and by the loop.
            var sourcesToDelete = EdaCase.SourceModel.GetSourceIdsForCustodian(custodianId);
            Log.Info($"Beginning delete of {sourcesToDelete.Count()} sources for this custodian");
            foreach (var source in sourcesToDelete)
            {
                deleteResult += DeleteSource(source, procSessId, userName, agentInstanceId);
            }

            if (deleteResult.SourcesDeleted != sourcesToDelete.Count())
            {
                Log.Info($"Delete of Custodian [{custodianId}] failed");
                return deleteResult;
            }

            Log.Info($"Deleting custodian");
            EdaCase.CustodianModel.DeleteCustodians(new List<int> { custodianId });
            ++deleteResult.CustodiansDeleted;
            Log.Info($"Custodian [{custodianId}] was deleted");
            return deleteResult;
        }

        /// <summary>
        /// Flags the EDA ids, with their descendants, and the IXVARO ids into one delete batch,
        /// then runs the batch delete. If both lists are empty, deleteId stays 0 and the batch
        /// delete still runs with 0.
        /// </summary>
        internal DeleteResult DeleteDocuments(IEnumerable<int> edaIds, IEnumerable<int> ixvaroIds, int procSessId, string userName, int agentInstanceId)
        {
            DeleteResult deleteResult = new DeleteResult();
            int deleteId = 0;
            if (edaIds.Any())
            {
                Log.Info($"Flagging documents to be deleted");
                // Descendants are flagged too, so DocumentsDeleted can exceed the number of ids
                // given.
                deleteId = EdaCase.InventoryItemModel.FlagDocumentsAndDescendantsForDelete(edaIds);
                Log.Info($"... documents were flagged with DeleteId [{deleteId}]");

                Log.Info("Accumulating sources to synchronize");

                // Read right after flagging, before the stored procedure removes the flagged rows.
                deleteResult.SourceIdsToSynchronize = EdaCase.InventoryItemModel.SourceIdsFromPendingDelete(deleteId);
            }

            if (ixvaroIds.Any())
            {
                Log.Info($"Flagging IXVARO documents to be deleted");
                // The deleteId from the EDA flagging is passed back in so EDA and IXVARO documents
                // share one delete batch. With no EDA ids it is passed as 0.
                deleteId = EdaCase.InventoryItemModel.FlagIxvaroDocumentsForDelete(ixvaroIds, deleteId);
                Log.Info($"... documents were flagged with DeleteId [{deleteId}]");
            }

            deleteResult += DeleteDocuments(deleteId, procSessId, userName, agentInstanceId);

            return deleteResult;
        }

        /// <summary>
        /// Deletes one source in a fixed order. It reads the cached paths, marks the source
        /// PendingDelete, flags and deletes its documents, and then removes the source only if no
        /// documents remain. On that failure path the source state is changed, Errors is
        /// incremented, and neither the source, its exceptions nor its cached files are touched.
        /// </summary>
        internal DeleteResult DeleteSource(int sourceId, int procSessId, string userName, int agentInstanceId)
        {
            DeleteResult deleteResult = new DeleteResult();

            Log.Info("Retrieving cached source files and folders");
            // Read at the start, before any of the source's data is removed. The paths are used
            // only after the source row is gone.
            ICollection<string> cachedSourceFiles = EdaCase.SourceModel.GetCachedSourceFiles(sourceId);

            Log.Info($"Beginning delete of source [{sourceId}]");
            EdaCase.SourceModel.ChangeSourceState(sourceId, SourceState.PendingDelete);

            Log.Info("Flagging source documents");
            int deleteId = EdaCase.SourceModel.FlagDocumentsForDelete(new[] { sourceId }, true);
            Log.Info($"... documents were flagged with DeleteId [{deleteId}]");

            // This inner delete queues its own cached document files, index deletes and IXVARO
            // files, independent of whether the source itself is later removed.
            deleteResult += DeleteDocuments(deleteId, procSessId, userName, agentInstanceId);

            if (EdaCase.SourceModel.HasDocuments(sourceId))
            {
                Log.Warning($"Some source documents were not deleted. Setting source state to {SourceState.DeletePending}");
                EdaCase.SourceModel.FailDeletePending(sourceId);
                ++deleteResult.Errors;
                return deleteResult;
            }

            Log.Info("Deleting source exceptions");
            // Exceptions are removed before the source itself, and only once no documents are
            // left.
            EdaCase.SourceModel.DeleteSourceExceptions(sourceId);

            Log.Info("Deleting source");
            EdaCase.SourceModel.DeleteSources(new[] { sourceId });
            ++deleteResult.SourcesDeleted;

            Log.Info($"Source [{sourceId}] was deleted");

            if (cachedSourceFiles.Any())
            {
                Log.Info("Queuing cached source files and folders for deletion");
                // The cached source paths are queued only on the success path, after the source
                // row was deleted.
                EdaCase.FileDeleteQueueModel.Enqueue(cachedSourceFiles, FileDeleteType.FilesAndDirectories, procSessId);
            }

            return deleteResult;
        }

        /// <summary>
        /// Core batch delete for one deleteId. It snapshots cached files, IXVARO files and index
        /// info for the batch, runs the stored procedure, and then queues removal only for what the
        /// procedure reports as deleted. The EDA follow-up runs only if at least one EDA id was
        /// deleted, and the IXVARO follow-up only if at least one IXVARO id was deleted.
        /// </summary>
        private DeleteResult DeleteDocuments(int deleteId, int procSessId, string userName, int agentInstanceId)
        {
            DeleteResult deleteResult = new DeleteResult();

            Log.Info("Retrieving cached files");
            // Cached files, IXVARO files and index info must be read before ExecuteDbDelete, because
            // they are looked up by deleteId from rows that the stored procedure removes.
            IEnumerable<string> cachedFiles = EdaCase.InventoryItemModel.GetCachedFilesForPendingDelete(deleteId);
            Log.Info($"... {cachedFiles.Count()} cached files found");
            
            Log.Info("Retrieving any IXVARO files");            
            // When the case does not process into IXVARO, this is empty without opening an IXVARO
            // case.
            IEnumerable<DocumentFiles> ixvaroDocFiles = GetIxvaroDocFiles(deleteId);
            Log.Info($"... {ixvaroDocFiles.Count()} IXVARO files found");

            ICollection<InventoryItemIndexInfo> indexInfo = EdaCase.InventoryItemModel.GetIndexInfoForPendingDelete(deleteId);

            Log.Info("Deleting documents");
            SPResult deleteResults = ExecuteDbDelete(deleteId, ShouldUpdateIxvaroDedupStatus, userName, agentInstanceId);
            // Counts result rows, so a row carrying both an EDA and an IXVARO id counts once here.
            deleteResult.DocumentsDeleted += deleteResults.deletedDocs.Count();
            // An id of zero or less means that side has no document, so one deleted row can count
            // toward EDA, IXVARO or both. DocumentsDeleted counts rows, not distinct ids.
            IEnumerable<int> deletedEdaIds = deleteResults.deletedDocs.Where(x => x.EdaId > 0).Select(x => x.EdaId);
            IEnumerable<int> deletedIxvaroIds = deleteResults.deletedDocs.Where(x => x.IxvaroId > 0).Select(x => x.IxvaroId);

            if (deletedEdaIds.Any())
            {
                if (indexInfo.Any())
                {
                    Log.Info("Queuing documents for removal from EDA Index");

                    // Index info is narrowed to the documents actually deleted. For example, info
                    // for inventory ids 10, 11 and 12 on storage ids 1, 1 and 2, with 10 and 12
                    // deleted, queues two items, and storage ids 1 and 2 each get one Delete
                    // operation.
                    var indexInfoToDelete = indexInfo.Where(x => deletedEdaIds.Contains(x.InventoryId)).ToList();
                    // DistinctBy keeps one entry per storage id, so each index storage gets one
                    // Delete operation regardless of how many of its documents were removed.
                    var indexStorageIdsToDelete = indexInfoToDelete.DistinctBy(x => x.IndexStorageId).Select(x => x.IndexStorageId);

                    EdaCase.IndexerQueueModel.QueueItemsForDelete(indexInfoToDelete, procSessId);
                    EdaCase.IndexerQueueModel.EnqueueOperation(IndexOperation.Delete, indexStorageIdsToDelete, procSessId);
                }

                Log.Info("Removing orphaned directories.");
                // Runs only when EDA documents were deleted in this batch.
                EdaCase.DirectoryEntryModel.RemoveOrphanEntries();

                if (cachedFiles.Any())
                {
                    Log.Info("Queuing cached EDA files to be removed");
                    // Unlike index info, cached files are not narrowed to deletedEdaIds; every
                    // cached file found for the deleteId is queued.
                    EdaCase.FileDeleteQueueModel.Enqueue(cachedFiles, FileDeleteType.FilesAndDirectories, procSessId);
                }
            }

            if (deletedIxvaroIds.Any())
            {
                // The join keeps only IXVARO files whose document was really deleted. A IXVARO id with
                // no DocumentFiles entry contributes no files.
                var ixvaroDocsToDelete = deleteResults.deletedDocs
                                        .Join(ixvaroDocFiles, deletedDoc => deletedDoc.IxvaroId, ixvaroFile => ixvaroFile.Id, (deletedDoc, ixvaroFile) => ixvaroFile)
                                        .ToList();

                Log.Info("Queuing IXVARO files and folders to be removed");
                // All folder paths returned by the stored procedure are passed on unfiltered.
                QueueIxvaroFilesForDelete(ixvaroDocsToDelete, deleteResults.ixvaroFolders, procSessId);
            }

            return deleteResult;
        }

        /// <summary>
        /// Runs DeleteDocumentsForJobId for one batch with the case's long command timeout, and
        /// turns its two result sets into an SPResult. The user name and agent instance id are
        /// passed through to the procedure unchanged.
        /// </summary>
        private SPResult ExecuteDbDelete(int deleteId, bool updateIxvaroDedup, string userName, int agentInstanceId)
        {
            // Parses the two result sets returned by DeleteDocumentsForJobId: the deleted document
            // id pairs, then the IXVARO folder paths.
            SPResult ParseSPResult(DbDataReader reader)
            {
                SPResult parsed = new SPResult();

                // With no rows in the first set, no DeletedDocument is added.
                if (reader.HasRows)
                {
                    // The reader is already on its first row when handed over here, so the first
                    // row is read before Read is called; a plain while(Read()) loop would skip it.
                    // Columns are IXVARO id then EDA id.
                    do
                    {
                        // GetInt32 is used for both columns, so the procedure must return integer
                        // values in column 0 (IXVARO id) and column 1 (EDA id).
                        parsed.deletedDocs.Add(new DeletedDocument { IxvaroId = reader.GetInt32(0), EdaId = reader.GetInt32(1) });
                    }
                    while (reader.Read());
                }

                // The second result set holds the IXVARO folders to remove. It is read even when the
                // first set had no rows.
                reader.NextResult();
                while (reader.Read())
                {
                    parsed.ixvaroFolders.Add(reader.GetString(0));
                }

                return parsed;
            }

            // The parse delegate is handed to the executor, which calls it with the procedure's
            // reader.
            var result = Qex.ReturnsScalar(ParseSPResult)
                        .WithText(@"[dbo].[DeleteDocumentsForJobId]")
                        .WithCommandType(CommandType.StoredProcedure)
                        .WithTimeout(EdaCase.Properties.LongCommandTimeout)
                        .AddIntParameter("@DeletedId", deleteId)
                        .AddBoolParameter("@UpdateDedup", updateIxvaroDedup)
                        .AddStringParameter("@UserName", userName)
                        .AddIntParameter("@AgentInstanceId", agentInstanceId)
                        .Execute();

            // A null result from the executor becomes an empty SPResult, so callers can always
            // enumerate deletedDocs and ixvaroFolders.
            return result ?? new SPResult();
        }

        /// <summary>
        /// Opens the IXVARO case from the active IXVARO Direct export's case INI and caches it. If
        /// either check throws, the field stays null, so the next call tries again.
        /// </summary>
        private IxvaroCase GetIxvaroCase()
        {
            // The IXVARO case is opened once and kept for the life of this instance.
            if (ixvaroCase == null)
            {
                var export = EdaCase.ExportModel.GetActiveExport();
                // The active export must exist and be of the IXVARODirect type; any other export
                // type fails the same way as having none.
                if (export == null || export.Type != ExportType.IXVARODirect)
                {
                    throw new IxvaroIntegrationException("Failed to get IXVARO Direct Export.");
                }

                string ixvaroCaseIni = export.GetExportConfig().IxvaroCaseIni;
                // A blank path and a path to a missing file both fail here, before any open is
                // attempted.
                if (string.IsNullOrWhiteSpace(ixvaroCaseIni) || !File.Exists(ixvaroCaseIni))
                {
                    throw new IxvaroIntegrationException($"IXVARO case INI does not exist at [{ixvaroCaseIni}].");
                }

                var ixvaroIntegration = new IxvaroIntegration();
                ixvaroCase = ixvaroIntegration.CaseManager.Open(ixvaroCaseIni, null);
            }

            return ixvaroCase;
        }

        /// <summary>
        /// Looks up the IXVARO ids flagged under deleteId and asks the IXVARO case for each
        /// document's files. It must run before the stored procedure removes the flagged rows.
        /// </summary>
        private IEnumerable<DocumentFiles> GetIxvaroDocFiles(int deleteId)
        {
            // Returns empty when the case does not process into IXVARO, so the IXVARO join below then
            // matches nothing.
            if (!EdaCase.Properties.IsTurboImportProcessingIntoIXVARO)
            {
                return new List<DocumentFiles>();
            }

            IxvaroCase ixvaroCase = GetIxvaroCase();

            IEnumerable<int> ixvaroIds = EdaCase.InventoryItemModel.IxvaroIdsFromPendingDelete(deleteId);
            return ixvaroCase.Documents.GetDocumentFiles(ixvaroIds);
        }

        /// <summary>
        /// Same as the deleteId overload, but takes the IXVARO ids directly instead of reading them
        /// from the pending delete batch.
        /// </summary>
        private IEnumerable<DocumentFiles> GetIxvaroDocFiles(IEnumerable<int> ixvaroIds)
        {
            if (!EdaCase.Properties.IsTurboImportProcessingIntoIXVARO)
            {
                return new List<DocumentFiles>();
            }

            IxvaroCase ixvaroCase = GetIxvaroCase();
            return ixvaroCase.Documents.GetDocumentFiles(ixvaroIds);
        }

        /// <summary>
        /// Flattens every document's files into one list and groups indexed files by index path.
        /// For example, three entries with IndexPath A, A and B, where the B entry has a blank
        /// IndexedFile, give the map A to two files, while all three entries add their files to the
        /// flat list.
        /// </summary>
        private void QueueIxvaroFilesForDelete(IEnumerable<DocumentFiles> filesToDelete, IEnumerable<string> foldersToDelete, int procSessId)
        {
            // Returns only when both are empty. If just one is empty, both Enqueue calls still
            // run, one with an empty list.
            if (!filesToDelete.Any() && !foldersToDelete.Any())
            {
                return;
            }

            var ixvaroIndexes = new Dictionary<string, List<string>>();
            var filesToDeleteList = new List<string>();
            foreach (var docFilesToDelete in filesToDelete)
            {
                filesToDeleteList.AddRange(docFilesToDelete.Files);
                if (!string.IsNullOrWhiteSpace(docFilesToDelete.IndexPath) && !string.IsNullOrWhiteSpace(docFilesToDelete.IndexedFile))
                {
                    if (!ixvaroIndexes.ContainsKey(docFilesToDelete.IndexPath))
                    {
                        ixvaroIndexes[docFilesToDelete.IndexPath] = new List<string>(new[] { docFilesToDelete.IndexedFile });
                    }
                    else
                    {
                        ixvaroIndexes[docFilesToDelete.IndexPath].Add(docFilesToDelete.IndexedFile);
                    }
                }
            }

            // The count logged is the number of DocumentFiles entries, not the number of file
            // paths queued.
            Log.Info($"Queuing delete for {filesToDelete.Count()} IXVARO files");
            EdaCase.FileDeleteQueueModel.Enqueue(filesToDeleteList, FileDeleteType.Files, procSessId);
            Log.Info($"Queuing delete for {foldersToDelete.Count()} IXVARO folders");
            // Folders are queued as the Files type with the extra true flag, unlike the IXVARO files
            // above.
            EdaCase.FileDeleteQueueModel.Enqueue(foldersToDelete, FileDeleteType.Files, procSessId, true);

            // Index deletes are queued last, after the file and folder entries.
            QueueIxvaroIndexDelete(ixvaroIndexes, procSessId);
        }

        /// <summary>
        /// Maps each IXVARO index path to an EDA index storage id, registering paths that are not
        /// yet known. It then queues the indexed files of each path for removal and finally marks
        /// indexes with pending work, once for the whole call.
        /// </summary>
        private void QueueIxvaroIndexDelete(IReadOnlyDictionary<string, List<string>> ixvaroIndexes, int procSessId)
        {
            if (ixvaroIndexes.Count == 0)
            {
                return;
            }

            IIndexerQueueModel indexerQueueModel = EdaCase.IndexerQueueModel;
            IIndexModel indexModel = EdaCase.IndexModel;

            var edaIndexes = EdaCase.IndexModel.GetAllIndexes().ToList();
            // Except uses the default string comparer, so paths that differ only in letter case
            // count as different indexes.
            var ixvaroIndexesToAdd = ixvaroIndexes.Keys.Except(edaIndexes.Select(i => i.Path));
            // New IXVARO indexes get storage ids after the highest existing id. For example, with
            // existing ids 0 and 3, the next two IXVARO indexes get 4 and 5. With no indexes,
            // numbering starts at 0.
            int nextStorageId = edaIndexes.Count == 0 ? 0 : edaIndexes.Max(i => i.StorageId) + 1;
            // AddIxvaroIndex runs for each new path during AddRange, so every path has an entry
            // before the lookups below.
            edaIndexes.AddRange(ixvaroIndexesToAdd.Select(indexPath => indexModel.AddIxvaroIndex(nextStorageId++, indexPath)));

            foreach (var indexPath in ixvaroIndexes.Keys)
            {
                var docsToDelete = ixvaroIndexes[indexPath];
                // Lists built by QueueIxvaroFilesForDelete always start with one file, so this
                // skip does not fire for them.
                if (docsToDelete.Count == 0)
                {
                    continue;
                }

                Log.Info($"Queuing {docsToDelete.Count} IXVARO index deletes from {indexPath}");
                // If several EDA indexes share this path, the first one's storage id is used.
                int storageId = edaIndexes.Where(i => i.Path == indexPath).Select(i => i.StorageId).First();
                indexerQueueModel.QueueForIxvaroDelete(storageId, docsToDelete, procSessId);
            }

            indexerQueueModel.QueueIndexesWithWork(procSessId);
        }

        /// <summary>
        /// One row of the procedure's first result set. An id of zero or less on one side means
        /// that side had no document.
        /// </summary>
        private class DeletedDocument
        {
            public int EdaId { get; set; }

            public int IxvaroId { get; set; }
        }

        /// <summary>
        /// Both lists start empty, so the parser appends directly, and an SPResult with no rows
        /// still enumerates safely.
        /// </summary>
        private class SPResult
        {
            public IList<DeletedDocument> deletedDocs = new List<DeletedDocument>();
            public IList<string> ixvaroFolders = new List<string>();
        }
    }
}
