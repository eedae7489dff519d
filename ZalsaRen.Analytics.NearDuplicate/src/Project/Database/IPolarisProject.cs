/*
 * Extends the base project with cluster and family thresholds, a maximum size for precise
 * comparison, and the hash method. It also exposes separate repositories for settings, indexing,
 * grouping, deletion and export. It creates a grouping engine from thresholds, a name and an
 * optional earlier result set, and updates any subset of thresholds through nullable arguments. It
 * also counts work units, resets indexing, reads export data, and reports whether reindexing or
 * grouping is needed.
 */
using System.Collections.Generic;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.NearDuplicate.Grouping;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface IPolarisProject : IProject
    {
        byte ClusterThreshold { get; }
        byte FamilyThreshold { get; }
        int MaximumSizeForPreciseComparison { get; }

        HashType HashMethod { get; }

        ISettingsRepository SettingsRepository { get; }
        IIndexingRepository IndexingRepository { get; }
        IGroupingRepository GroupingRepository { get; }
        IDeletionRepository DeletionRepository { get; }
        IExportRepository ExportRepository { get; }

        GroupingEngine CreateGroupingEngine(byte clusterThreshold, byte familyThreshold, string name, int? basedOn);
        bool SetThresholds(byte? clusterThreshold = null, byte? familyThreshold = null,
            int? maximumSizeForPreciseComparison = null);

        int CountWorkUnits();
        int CountCompletedWorkUnits();
        void ResetIndexing();
        int GetMostRecentResultSet();
        IEnumerable<Hash> GetHashesForExport(int statId);
        IEnumerable<KeyValuePair<string, ExportResult>> GetExportResultsByDocId(int exportId);
        bool NeedsReindex { get; }
        bool IsGroupingRequired();
    }
}
