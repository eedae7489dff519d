/*
 * Backs grouping. It lists document ids and their hash ids, creates an export from cluster and
 * family thresholds and an optional earlier result set, reads result sets and similars per hash,
 * stores export results, and reports whether grouping is required.
 */
using System.Collections.Generic;
using ZalsaRen.Analytics.NearDuplicate.Controller.Grouping;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IGroupingRepository
    {
        IEnumerable<string> GetDocIds();
        IEnumerable<int> GetHashesForDocIds(IEnumerable<string> docIds);

        ExportStat CreateNewExport(string name, byte clusterThreshold, byte familyThreshold,
            int? previousResultSetId);

        ResultSet GetResultSet(int id);
        ExportStat GetMostRecentResultSet();
        void InsertExportResult(ExportResult result);
        IList<Similar> GetSimilarsForHash1(int hashId);
        bool IsGroupingRequired();
    }
}
