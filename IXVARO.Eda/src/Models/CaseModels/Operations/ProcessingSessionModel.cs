/*
 * Creates, looks up and updates processing sessions for a case, and records which inventory items
 * each session covers. The main logic is in AddSession, which chooses one of three results. It can
 * return a blank, unsaved ProcessingSession, reuse an existing session that is not yet completed,
 * or ask the repository to create a new session in the InProcess state. The other methods pass
 * straight through to the session repository.
 */
using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Operations;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    sealed class ProcessingSessionModel : IProcessingSessionModel
    {
        readonly IEdaCase EdaCase;
        readonly IProcessingSessionRepository ProcessingSessionRepo;

        internal ProcessingSessionModel(IProcessingSessionRepository processingSessionRepository, IEdaCase edaCase)
        {
            ProcessingSessionRepo = processingSessionRepository;
            EdaCase = edaCase;
        }

        /// <summary>
        /// The result may be a new blank object rather than a stored row, depending on the workflow
        /// type, the case settings and procSessId.
        /// </summary>
        public ProcessingSession AddSession(DefinedWorkflowType workflowType, string description, int procSessId = 0)
        {
            switch (workflowType)
            {
                // These six workflow types always get a blank session, whatever the case settings
                // or procSessId.
                case DefinedWorkflowType.Deduplication:
                case DefinedWorkflowType.FileExtraction:
                case DefinedWorkflowType.ITextExtraction:
                case DefinedWorkflowType.Indexing:
                case DefinedWorkflowType.TextClassifier:
                case DefinedWorkflowType.NearDuplicateDetection:
                {
                    return new ProcessingSession();
                }
                default:
                    // A blank session is returned only when sessions are disabled, no id is given,
                    // and the type is not TurboImport. TurboImport therefore always gets a stored
                    // session, and a positive id still gets one even with sessions disabled.
                    if (!EdaCase.Properties.ProcessingSessionsEnabled && procSessId == 0 && workflowType != DefinedWorkflowType.TurboImport)
                    {
                        return new ProcessingSession();
                    }

                    if (procSessId > 0)
                    {
                        // Try to get and re-activate session
                        var existing = ProcessingSessionRepo.GetProcessingSession(procSessId);
                        // A completed session is not reused; control falls through and a new
                        // session is created in place of the requested id.
                        if (existing.SessionState != ProcessingSessionState.Completed)
                        {
                            return existing;
                        }
                    }
                    return ProcessingSessionRepo.AddSession(workflowType, description, ProcessingSessionState.InProcess);
            }
        }
        
        public ProcessingSession GetProcessingSession(int procSessId)
        {
            return ProcessingSessionRepo.GetProcessingSession(procSessId);
        }

        public void MarkComplete(int procSessId)
        {
            // Once a session is marked Completed, a later AddSession call with the same id creates
            // a new session instead of reusing it.
            ProcessingSessionRepo.UpdateSessionState(procSessId, ProcessingSessionState.Completed);
        }

        public void UpdateSessionState(int procSessId, ProcessingSessionState newState)
        {
            ProcessingSessionRepo.UpdateSessionState(procSessId, newState);
        }

        #region ProcSessItem Repository

        public void AddProcessingSessionItem(ProcessingSessionItem processingSessionItem)
        {
            ProcessingSessionRepo.AddProcessingSessionItem(processingSessionItem);
        }

        /// <summary>
        /// Adds a list of inventory ids to the processing session item list
        /// </summary>
        /// <param name="procSessId">The procssing session ID.</param>
        /// <param name="inventoryIds">The inventory ids.</param>
        public void AddProcessingSessionInventoryIds(int procSessId, IEnumerable<int> inventoryIds)
        {
            ProcessingSessionRepo.AddProcessingSessionInventoryIds(procSessId, inventoryIds);
        }

        public IList<ProcessingSessionItem> GetProcessingSessionItems(int procSessId)
        {
            return ProcessingSessionRepo.GetProcessingSessionItems(procSessId);
        }

        /// <summary>
        /// Returns a list of the inventory ids which this particular processing session applies to
        /// </summary>
        /// <param name="procSessId">The proc sess unique identifier.</param>
        public IList<int> GetProcessingSessionSourceIds(int procSessId)
        {
            return ProcessingSessionRepo.GetProcessingSessionSourceIds(procSessId);
        }
        #endregion
    }
}
