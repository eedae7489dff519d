/*
 * Declares the contract for processing sessions: adding a session for a workflow type, reading it,
 * updating its state or marking it complete, and recording and listing its items, inventory ids
 * and source ids.
 */
using System.Collections.Generic;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IProcessingSessionModel
    {
        ProcessingSession AddSession(DefinedWorkflowType workflowType, string description, int procSessId = 0);
        ProcessingSession GetProcessingSession(int procSessId);
        void MarkComplete(int procSessId);
        void UpdateSessionState(int procSessId, ProcessingSessionState newState);

        void AddProcessingSessionItem(ProcessingSessionItem processingSessionItem);
        void AddProcessingSessionInventoryIds(int processingSessionId, IEnumerable<int> inventoryIds);

        IList<ProcessingSessionItem> GetProcessingSessionItems(int procSessId);
        IList<int> GetProcessingSessionSourceIds(int procSessId);
    }
}
