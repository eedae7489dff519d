using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using IXVARO.EdaData.Audit;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Interface for Audit Model
    /// </summary>
    public interface IAuditModel
    {
        /// <summary>
        /// Adds the optimal version of Audit Trail log (all new persistent audit logging should use this)
        /// </summary>
        void AddAudit(AuditAction action, string type, int affectedId, string affectedDescription, string value = "", string valueData = "");

        /// <summary>
        /// Adds Audit Trail Log information to in-memory cache (used when multiple logs can be queued)
        /// </summary>
        void QueueAudit(AuditAction action, string type, int affectedId, string affectedDescription, string value = "", string valueData = "");

        /// <summary>
        /// Save All Pending In-Memory Audit Trail Logs
        /// </summary>
        void SaveAll();

        /// <summary>
        /// Returns all Audit Trail entries
        /// </summary>
        ICollection<AuditEntry> GetAllAuditEntries();
    }
}
