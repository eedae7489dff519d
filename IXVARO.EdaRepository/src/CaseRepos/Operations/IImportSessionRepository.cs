using System.Collections.Generic;
using IXVARO.EdaData.Import;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Data access for import sessions and their labels.
    /// </summary>
    public interface IImportSessionRepository
    {
        /// <summary>
        /// Creates a new import session and returns the PID of that session
        /// </summary>
        /// <returns>The PID of the import session that was created</returns>
        int CreateSession(string newSessionLabel);
        ICollection<ImportSession> GetAllImportSessions();
        ICollection<string> GetAllLabels();
        int GetCountOfSessions();
        ImportSession GetImportSessionById(int importSetId);
        ImportSession GetImportSessionByLabel(string importSetLabel);
        ICollection<ImportSessionExportData> GetImportSessionDataForExport();
        ImportSession GetImportSessionForSourceId(int sourceId);
        /// <summary>
        /// Maps a custodian or a source label to the id of its import session.
        /// </summary>
        int GetImportSessionIdByCustodianId(int custodianId);
        int GetImportSessionIdForSourceLabel(string sourceLabel);
        ICollection<ImportSession> GetImportSessions(IEnumerable<int> sessionIds);
        /// <summary>
        /// Keys are ints and values are session labels; a SortedList keeps the keys in ascending
        /// order.
        /// </summary>
        SortedList<int, string> GetSessionLabelsBySource();
        /// <summary>
        /// Counts the sessions whose creation date is the current day.
        /// </summary>
        int NumberOfSessionsCreatedToday();
    }
}
