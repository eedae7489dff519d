/*
 * Forwards audit calls unchanged to a single audit repository: adding an entry, queueing an entry,
 * saving all entries, and reading every entry back.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Audit;
using IXVARO.EdaRepository.CaseRepos;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    internal sealed class AuditModel : IAuditModel
    {
        private readonly IAuditRepository AuditRepo;

        internal AuditModel(IAuditRepository auditRepository)
        {
            this.AuditRepo = auditRepository;
        }

        /// <summary>
        /// Arguments are passed by name, and the two optional values default to empty strings.
        /// </summary>
        public void AddAudit(AuditAction action, string type, int affectedId, string affectedDescription, string value = "", string valueData = "")
        {
            AuditRepo.AddAudit(action: action, type: type, affectedId: affectedId, affectedDescription: affectedDescription, value: value, valueData: valueData);
        }

        public ICollection<AuditEntry> GetAllAuditEntries()
        {
            return AuditRepo.GetAllAuditEntries();
        }

        /// <summary>
        /// Takes the same arguments as AddAudit but goes through the repository's queue call;
        /// SaveAll is the separate call on the same repository.
        /// </summary>
        public void QueueAudit(AuditAction action, string type, int affectedId, string affectedDescription, string value = "", string valueData = "")
        {
            AuditRepo.QueueAudit(action: action, type: type, affectedId: affectedId, affectedDescription: affectedDescription, value: value, valueData: valueData);
        }

        public void SaveAll()
        {
            AuditRepo.SaveAll();
        }
    }
}
