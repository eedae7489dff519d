/*
 * Reads export data: the latest result set id, one export's hashes, and per-document export
 * results.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IExportRepository
    {
        int GetMostRecentResultSet();
        IList<Hash> GetHashesForExport(int exportId);
        IEnumerable<KeyValuePair<string, ExportResult>> GetExportResultsByDocId(int exportId);
    }
}
