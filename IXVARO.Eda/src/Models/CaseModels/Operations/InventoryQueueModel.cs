using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models.ImportSets;
using IXVARO.EdaData;
using IXVARO.EdaData.Indexing;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Queues;
using IXVARO.EdaData.Sources;
using IXVARO.EdaRepository.CaseRepos.Operations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Business component to handle importing, processing, and indexing of a set of files
    /// </summary>
    internal sealed class InventoryQueueModel : IInventoryQueueModel
    {
        private readonly IEdaCase EdaCase;
        private readonly IInventoryQueueItemRepository InventoryQueueRepo;

        #region Constructors
        public InventoryQueueModel(IInventoryQueueItemRepository inventoryQueueRepository, IEdaCase edaCase)
        {
            this.InventoryQueueRepo = inventoryQueueRepository;
            this.EdaCase = edaCase;
        }

        #endregion Constructors

        public bool AnyAvailable(int procSessId = 0)
        {
            return this.InventoryQueueRepo.AnyAvailable(procSessId);
        }

        public bool AnyInQueue()
        {
            return this.InventoryQueueRepo.AnyItemsInQueue();
        }

        public int EnqueueSource(Source source, int procSessId, InventoryProcessState processState = InventoryProcessState.None)
        {
            return this.EnqueueSources(new Source[] { source }, procSessId, processState);
        }

        public int EnqueueSources(IImportSetBuilder builder, int procSessId = 0)
        {
            // The builder can be committed only once; a second call throws before any import set,
            // custodian or source is created.
            if (builder.IsCommitted)
            {
                throw new Exception("An import set cannot be committed more than once");
            }

            IEnumerable<Source> newSources;

            // Explore imports reuse sources that already exist and only attach them to the import
            // set. The populate settings are not applied and no custodians are created on this
            // path.
            if (builder.IsExploreAppImport)
            {
                // For Explore app, sources were pre-created by dynamicread. 
                // Just assign them to the import set for search grid display.
                if (builder.ImportSetId == 0)
                {
                    this.CreateImportSet(builder);
                }

                var sourceIds = builder.Sources().Select(x => x.Id);
                this.EdaCase.SourceModel.AssignSourcesToImportSet(sourceIds, builder.ImportSetId);
                // Sources are read back by id so the queued work uses their stored state rather
                // than the builder's copies.
                newSources = this.EdaCase.SourceModel.GetSourcesForIds(sourceIds);
            }
            else
            {
                this.ApplyPopulateIXVAROChanges(builder);
                newSources = this.ProcessBuilderSources(builder);
            }

            var numQueued = this.QueueWork(builder, newSources, procSessId);
            (builder as ImportSetBuilder).IsCommitted = true;
            if (numQueued > 0)
            {
                this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase);
            }
            return numQueued;
        }

        private void ApplyPopulateIXVAROChanges(IImportSetBuilder builder)
        {
            // Case properties change only when the builder's setting differs. Turning it on also
            // makes the first processing-type export the active one, if such an export exists.
            if (builder.PopulateIXVARO != this.EdaCase.Properties.TurboImportIntoIXVARO)
            {
                this.EdaCase.Properties.TurboImportIntoIXVARO = builder.PopulateIXVARO;
                if (builder.PopulateIXVARO)
                {
                    var pExport = this.EdaCase.ExportModel.GetAllExports(false).FirstOrDefault(e => e.Type == ExportType.Processing);
                    if (pExport != null)
                    {
                        this.EdaCase.Properties.ActiveExportId = pExport.ID.ToString();
                    }
                }
            }
        }

        public int EnqueueSources(IEnumerable<Source> sources, int procSessId, InventoryProcessState processState = InventoryProcessState.None)
        {
            // Get the IDs and enqueue
            var ids = sources.Select(x => x.Id);
            // The work-pending state is set only when at least one source was queued.
            var numQueued = this.InventoryQueueRepo.EnqueueSources(ids, procSessId, processState);
            if (numQueued > 0)
            {
                this.EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(this.EdaCase);
            }
            return numQueued;
        }

        public int GetCountOfQueuedItems()
        {
            return this.InventoryQueueRepo.GetCountOfQueuedItems();
        }

        public IImportSetBuilder GetNewBuilder()
        {
            return new ImportSetBuilder(this.EdaCase);
        }

        public IEnumerable<InventoryQueueItem> IterateQueueItems (string agentUid, int procSessId)
        {
            InventoryQueueItem item;
            while ((item = this.InventoryQueueRepo.GetNextQueueItem(agentUid, procSessId)) != null)
            {
                yield return item;
            }
        }

        public void LogFailedAttempt(int sourceId, string message)
        {
            this.InventoryQueueRepo.LogFailedAttempt(sourceId, message);
        }

        public void RemoveFromQueue(int sourceId)
        {
            this.InventoryQueueRepo.RemoveFromQueue(sourceId);
        }

        public void ResetAttempts(int sourceId, int toValue = 0)
        {
            this.InventoryQueueRepo.ResetAttempts(sourceId, toValue);
        }

        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            return this.InventoryQueueRepo.ValidateQueue(runningAgents);
        }

        // --- Private methods ---

        /// <summary>
        /// Create the import session for our builder if needed
        /// If the session label is generated by defualt, it will attempt to create a new session twice in the case of a duplicate.
        /// - There is always a possibility of race condition with high number of concurrent indexes doing this
        /// </summary>
        private void CreateImportSet(IImportSetBuilder builder)
        {
            // An import set is created at most once per builder; a positive id means it already
            // exists.
            if (builder.ImportSetId > 0)
                return;

            // Add the import session and associate them together
            int sessionId = 0;
            var label = builder.ImportSetLabel;
            var tries = 2;
            // The counter is incremented inside the condition, so the body runs at most twice (i =
            // 1, then 2) and stops early once a session id is obtained.
            for (int i = 0; (i += 1) <= tries && sessionId == 0;)
            {
                try
                {
                    sessionId = this.EdaCase.ImportSessionsModel.CreateSession(label);
                }
                catch (DbException ex)
                {
                    if (SqlExceptionHelper.IsDuplicateError(SqlExceptionHelper.Interpret(ex)))
                    {
                        if (i < tries && this.EdaCase.ImportSessionsModel.IsLabelAutoGenerated(label))
                        {
                            label = this.EdaCase.ImportSessionsModel.GenerateSessionName();
                            continue;
                        }
                        else
                        {
                            throw new DuplicateNameException("An import set with that label already exists");
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // Reached when both tries ended without a session id.
            if (sessionId == 0)
            { 
                throw new DuplicateNameException("An import set with that label already exists");
            }

            builder.ImportSetId = sessionId;
        }

        private string GetSettings()
        {
            var export = this.EdaCase.ExportModel.GetActiveExport();

            return "<Settings>" + Environment.NewLine +
                this.EdaCase.Properties.ToXml() + Environment.NewLine +
                (export != null ? ExportConfig.Serialize(export.GetExportConfig(), false) + Environment.NewLine : string.Empty) +
                  "</Settings>";
        }

        /// <summary>
        /// Create any new custodians and data sources from the builder's contents
        /// </summary>
        private IList<Source> ProcessBuilderSources(IImportSetBuilder builder)
        {
            // Create new custodians and data sources
            this.CreateImportSet(builder); // Need the import set id for this, if not already created

            // Pull the custodians into a dictionary
            var custodians = new Dictionary<string, Custodian>();
            // Existing custodians have positive ids and new ones negative ids; a custodian with id
            // 0 is neither loaded nor created, so a source that names it fails the lookup below.
            var ct = builder.Custodians();
            
            // Update the ufdrPhoneNumbers of the custodians before we move on to processing data sources
            // In case the update fails, we don't want to process sources
            var existingCustodianIds = ct.Where(x => x.Id > 0).Select(x => x.Id).ToList();
            // Existing custodians are loaded and their phone numbers updated before anything new
            // is inserted, so a failed update stops the import before any source is created.
            foreach (var custodian in this.EdaCase.CustodianModel.GetCustodiansByIds(existingCustodianIds))
            {
                // Add throws if two custodians share a name, so names must be unique within the
                // builder.
                custodians.Add(custodian.Name, custodian);
            }

            foreach (var custodian in ct.Where(x => x.Id > 0))
            {
                this.EdaCase.CustodianModel.UpdateCustodianUfdrPhoneNumbers(custodian.Id, custodian.UfdrPhoneNumbers);
            }

            // New custodians to add
            foreach (var custodian in ct.Where(x => x.Id < 0))
            {
                var newCustodian = Custodian.NewCustodian(custodian.Name, custodian.UfdrPhoneNumbers);

                try
                {
                    newCustodian = this.EdaCase.CustodianModel.InsertCustodianIfNotExists(newCustodian); 
                }
                catch (DbException ex)
                {
                    // A duplicate error means another process inserted the same name after the
                    // existence check, so the stored row is read by name instead.
                    if (SqlExceptionHelper.IsDuplicateError(SqlExceptionHelper.Interpret(ex)))
                    {
                        // Now this custodian has been created between the time we checked and the insert statement, so get it now
                        newCustodian = this.EdaCase.CustodianModel.GetCustodianByName(newCustodian.Name);
                    }
                    else
                    {
                        throw;
                    }
                }
                custodians.Add(newCustodian.Name, newCustodian);
            }

            // Apply to ids to all the custodians
            foreach (var custodian in builder.Custodians().Where(x => x.Id < 0))
            {
                // Gives the builder's new custodians their database ids in place, which changes
                // the caller's builder.
                var dbCustodian = custodians[custodian.Name];
                custodian.Id = dbCustodian.Id;
            }

            var sources = new List<Source>();

            // Iterate the sources and create all the new ones while associating with the obtained custodians
            foreach (var dataSource in builder.Sources())
            {
                // Each source's custodian must have been loaded or created above by name,
                // otherwise the lookup throws.
                var dbCustodian = custodians[dataSource.Custodian.Name];
                var source = Source.NewSource(dataSource.Name, dataSource.SourceType, dbCustodian.Id, dataSource.Input);
                source.ImportSessionId = builder.ImportSetId;
                source.Description = dataSource.Description;
                if ( dataSource.LooseFiles?.Count > 0)
                {
                    source.LooseFiles = dataSource.LooseFiles;
                    source.LooseFilesToInput();
                }

                source.UfdrPhoneNumbers = dataSource.UfdrPhoneNumbers;

                sources.Add(source);
            }

            sources = this.EdaCase.SourceModel.AddSources(sources).ToList();

            // Stash sources ids
            int i = 0; 
            // Ids are copied back by position, so AddSources must return the sources in the order
            // they were passed.
            foreach (var dataSource in builder.Sources())
            {
                dataSource.Id = sources[i].Id;
                i++;
            }

            return sources;
        }

        /// <summary>
        /// Push the new items to the inventory queue
        /// Start a processing session
        /// attach an activity to start tracking its execution, timing, errors and status
        /// </summary>
        private int QueueWork(IImportSetBuilder builder, IEnumerable<Source> newSources, int procSessId)
        {


            var newSourceIds = string.Join(",", newSources.Select(x => x.Id));

            // Create and optionally name our processing session
            var sessionName = "New import for source Ids {" + newSourceIds + "}";
            var workflowManager = new Models.Management.WorkflowManager(this.EdaCase);
            // PriviDor takes priority over TurboImport, and Eda is the fallback workflow type.
            var sessionModel = workflowManager.CreateWorkflow(this.EdaCase.Properties.IsPriviDorProcessing ? DefinedWorkflowType.PriviDor : this.EdaCase.Properties.IsTurboImportProcessing ? DefinedWorkflowType.TurboImport : DefinedWorkflowType.Eda, sessionName, procSessId);

            // Associate the session with this import
            if (sessionModel.ProcessingSessionId > 0)
            {
                this.EdaCase.ProcessingSessionModel.AddProcessingSessionItem(new ProcessingSessionItem
                {
                    ProcSessId = sessionModel.ProcessingSessionId,
                    ImportSessionId = builder.ImportSetId
                });
            }

            var numQueued = 0;

            // Sources are queued only for Eda processing or when workflow service control is
            // enabled. Otherwise zero is returned and the caller does not set the work-pending
            // state.
            if (this.EdaCase.Properties.IsEdaProcessing || this.EdaCase.EdaEnvironment.SharedProperties.WFEServiceControlEnabled)
            {
                // Add to queue with the procSessId == processSessionId
                numQueued = this.EdaCase.InventoryQueueModel.EnqueueSources(newSources, sessionModel.ProcessingSessionId);
            }

            // Start the work off
            workflowManager.QueueWorkflow(sessionModel, null);

            if (!this.EdaCase.Properties.IsEdaProcessing)
            {
                //Queue a job to model the workflow that we kick off.
                this.EdaCase.JobsModel.QueueJob(Activities.ModelingWorkflow, builder.ImportSetId, WorkType.None.ToString(), sessionModel.ProcessingSessionId);
            }

            var processingType = this.EdaCase.Properties.IsEdaProcessing ? "Explore" : this.EdaCase.Properties.ProcessingType.ToString();
            // The audit records the full case properties and the active export configuration as
            // the settings snapshot for this import.
            this.EdaCase.AuditModel.AddAudit(IXVARO.EdaData.Audit.AuditAction.ImportData, "Import", builder.ImportSetId, $"Import Type: {processingType}, ImportSet: {builder.ImportSetLabel}, Id: {builder.ImportSetId}", "Settings", this.GetSettings());

            return numQueued;
        }
    }
}
