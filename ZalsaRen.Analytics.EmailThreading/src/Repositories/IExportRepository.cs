/*
 * Declares reading the latest completed result set and a document's index data within a result
 * set.
 */
namespace ZalsaRen.Analytics.EmailThreading.Repositories
{
    using ZalsaRen.Analytics.EmailThreading.Objects;

    public interface IExportRepository
    {
        int GetMostRecentCompletedResultSet();
        IndexInfo GetIndexDataForDocument(string docId, int resultSet);
    }
}
