/*
 * Declares how case audit entries are read and recorded; AddAudit and QueueAudit share one
 * parameter list, and SaveAll takes no arguments.
 */
using IXVARO.EdaData.Audit;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos;

/// <summary>
/// Audit repository interface
/// </summary>
/// <seealso cref="IXVARO.EdaRepository.CaseRepos.IAuditRepository" />
public interface IAuditRepository
{
    ICollection<AuditEntry> GetAllAuditEntries();

    /// <summary>
    /// Callers may omit value and valueData; both then default to empty strings.
    /// </summary>
    void AddAudit(AuditAction action, string type, int affectedId, string affectedDescription, string value = "", string valueData = "");

    void QueueAudit(AuditAction action, string type, int affectedId, string affectedDescription, string value = "", string valueData = "");

    void SaveAll();
}
