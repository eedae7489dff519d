/*
 * Manages the sources of a case: it adds files or a folder as new sources, looks sources up,
 * queues them for deletion and lists summary info. Lookups and adds go through the case's
 * SourceModel and CustodianModel. Source info listing runs its own SQL query over the case's
 * connector. Lookups by id or name throw EdaApiException when nothing matches.
 */
using System.Collections.Generic;
using System;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Sources;
using EdaIntegrationContract.Process;
using EdaIntegrationContract;
using System.Linq;
using System.Runtime.CompilerServices;
using EdaIntegrationContract.Import;
using IXVARO.Eda;
using IXVARO.Eda.Util;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Windows;
using VELMELIA.GenUtils.Extensions;
using System.Data.Common;
using DataSource = IXVARO.EdaData.Sources.Source;

namespace Ixvaro.EdaIntegration.Import
{
    public class SourceManager : ISourceManager
    {
        private readonly IEdaCase EdaCase;

        internal SourceManager(IEdaCase edaCase)
        {
            EdaCase = edaCase;
        }

        [Obsolete]
        public void AddFiles(IEnumerable<string> fileList, int custodianId, string sourceName = "")
        {
            // Files are grouped by their containing folder, and each folder becomes one Files-type
            // source holding those files as loose files.
            var sources = new Dictionary<string, DataSource>();
            var custodian = LookupCustodian(custodianId);
            // Despite its name, first becomes true once the first source has been labeled. After
            // that, every later folder is labeled from its own LastDirectoryName.
            bool first = false;

            foreach (var origFile in fileList)
            {
                // Network paths are converted to UNC form before the existence check, so folder
                // grouping keys use the converted path.
                string file = origFile.IsNetworkPath() ? origFile.ToUNCPath() : origFile;
                // A missing file, or a path that is a directory, throws before AddSources runs, so
                // one bad entry means no sources are added.
                if (!IXVARO.Eda.Util.Dps.ExtendedFileExists(file) || PathUtils.PathIsDirectory(file))
                    throw new EdaApiException(string.Format("Could not find file: {0}", file));

                var folder = file.GetDirectoryNameSafe();
                if (sources.ContainsKey(folder))
                {
                    sources[folder].LooseFiles.Add(file);
                    continue;
                }

                // For files C:\a\x, C:\b\y, C:\a\z with sourceName "Mail": C:\a's source is
                // labeled "Mail" and holds x and z, while C:\b's source takes its label from
                // C:\b's LastDirectoryName.
                var sourceLabel = !first
                    ? (string.IsNullOrWhiteSpace(sourceName) ? folder.LastDirectoryName() : sourceName)
                    : folder.LastDirectoryName();

                if (!first)
                {
                    first = true;
                }

                var source = DataSource.NewSource(sourceLabel, IXVARO.EdaData.SourceType.Files, custodian.Id, "");
                source.LooseFiles.Add(file);
                sources.Add(folder, source);
            }

            var sourceList = new List<DataSource>(sources.Values);

            foreach (var source in sourceList)
            {
                // The description uses the first loose file's folder and the count formatted with
                // N0, which adds the current culture's digit grouping, such as "C:\a (1,234
                // files)".
                source.Description = string.Format("{0} ({1:N0} files)", source.LooseFiles[0].GetDirectoryNameSafe(), source.LooseFiles.Count);
                source.LooseFilesToInput();
            }

            // All sources are handed to the model together, only after every file has passed the
            // checks.
            EdaCase.SourceModel.AddSources(sourceList);
        }

        [Obsolete]
        public void AddFolder(string folderPath, int custodianId, string sourceName = "")
        {
            // The custodian is looked up first, so an invalid id throws before the folder is
            // checked.
            var custodian = LookupCustodian(custodianId);
            string path = folderPath.IsNetworkPath() ? folderPath.ToUNCPath() : folderPath;

            if (!IXVARO.Eda.Util.Dps.ExtendedFileExists(path) || !PathUtils.PathIsDirectory(path))
                throw new EdaApiException(string.Format("Could not find folder: {0}", path));

            // The label and input use folderPath as given, while the existence check uses the
            // UNC-converted path.
            var source = DataSource.NewSource(string.IsNullOrWhiteSpace(sourceName) ? folderPath.LastDirectoryName() : sourceName, IXVARO.EdaData.SourceType.Folder, custodian.Id, folderPath);

            EdaCase.SourceModel.AddSource(source);
        }

        public IEnumerable<ISource> All()
        {
            return EdaCase.SourceModel.GetAllSources().Select(x => new Source(x));
        }

        /// <summary>
        /// Empty filters add no WHERE conditions, and previous sources are included, so every
        /// joined source row is returned.
        /// </summary>
        public IEnumerable<ISourceInfo> AllSourceInfos()
        {
            return GetSourceInfoList(string.Empty, string.Empty, string.Empty, true);
        }

        public IEnumerable<ISource> ByCustodian(int custodianId)
        {
            return EdaCase.SourceModel.GetSourcesForCustodian(custodianId).Select(x => new Source(x));
        }

        public IEnumerable<ISource> ByImportSet(int importSetId, int custodianId = 0)
        {
            return EdaCase.SourceModel.GetSourcesForImportSet(importSetId, custodianId).Select(x => new Source(x));
        }

        public ISource ById(int id)
        {
            var source = EdaCase.SourceModel.GetSource(id);
            if (source == null)
            {
                throw new EdaApiException("A source with the specified Id does not exist - " + id);
            }
            return new Source(source);
        }

        public ISource ByName(string name)
        {
            var source = EdaCase.SourceModel.GetFirstSourceForLabel(name);
            if (source == null)
            {
                throw new EdaApiException("A source with the specified Name does not exist - " + name);
            }
            return new Source(source);
        }

        /// <summary>
        /// Each call hands the ids to a new DeleteManager for queueing.
        /// </summary>
        public void Delete(IEnumerable<int> sourceIdsToDelete)
        {
            var deleteManager = new DeleteManager(EdaCase);
            deleteManager.QueueSourcesForDelete(sourceIdsToDelete);
        }

        public IEnumerable<ISourceInfo> FilteredSourceInfos(string sourceName, string importSet, string custodian, bool includePreviousSources)
        {
            return GetSourceInfoList(sourceName, importSet, custodian, includePreviousSources);
        }

        /// <summary>
        /// This is an iterator, so the query runs only when the caller enumerates the result, and
        /// it runs again on each new enumeration.
        /// </summary>
        private IEnumerable<ISourceInfo> GetSourceInfoList(string sourceName, string importSet, string custodian, bool includePreviousSources)
        {
            var whereClauseList = new List<string>();
            if (!string.IsNullOrEmpty(sourceName))
            {
                // Values are embedded as SQL literals with single quotes doubled, so O'Brien
                // becomes 'O''Brien'. Null or empty filters are skipped.
                whereClauseList.Add($"s.[Label] = '{sourceName.Replace("'", "''")}'");
            }

            if (!string.IsNullOrEmpty(importSet))
            {
                whereClauseList.Add($"i.[Label] = '{importSet.Replace("'", "''")}'");
            }

            if (!string.IsNullOrEmpty(custodian))
            {
                whereClauseList.Add($"c.[Name] = '{custodian.Replace("'", "''")}'");
            }

            // When previous sources are excluded, only sources whose state is Final or
            // Updated are returned.
            if (!includePreviousSources)
            {
                whereClauseList.Add($"s.[SourceState] IN ('{SourceStates.Final}', '{SourceStates.Updated}')");
            }

            // Conditions are joined with AND. With none, the query has no WHERE clause.
            var whereClause = !whereClauseList.Any() ? string.Empty : $"WHERE {string.Join(" AND ", whereClauseList)}";

            // Inner joins drop sources that lack a matching custodian or import session. Rows come
            // back in source Id order.
            var sql = $@"
SELECT s.[AnalysisState], c.[Id] AS [CustodianId], c.[Name] AS [CustodianName], s.[Description], s.[Id], i.[ID] AS [ImportSetId], 
i.[Label] AS [ImportSetName], s.[Input], s.[InventoryState], s.[Label] AS [Name], s.[SourceState], s.[Type], s.[UfdrPhoneNumbers] 
FROM dbo.[Sources] s 
JOIN dbo.[Custodians] c ON s.[InventoryCstdnId] = c.[Id] 
JOIN dbo.[ImportSessions] i ON s.[ImportSessionId] = i.[ID] 
{whereClause}
ORDER BY s.[Id]";

            // Each row of the result is turned into a SourceInfo by its row constructor.
            var sourceInfos = QueryStart.WithDatabase(new SqlDatabase(EdaCase.Connector)).ReturnsCollection(r => new SourceInfo(r)).WithText(sql).Execute();
            foreach (var sourceInfo in sourceInfos)
            {
                yield return sourceInfo;
            }
        }

        /// <summary>
        /// Throws EdaApiException when the custodian model returns null for the id.
        /// </summary>
        private IXVARO.EdaData.Custodian LookupCustodian(int custodianId)
        {
            var custodian = EdaCase.CustodianModel.GetCustodianById(custodianId);
            if (custodian == null)
            {
                throw new EdaApiException("Invalid custodian id: " + custodianId);
            }
            return custodian;
        }
    }
}
