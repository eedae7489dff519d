/*
 * Builds statistics for a case at three levels: per source, per import set and for the whole case.
 * Source figures come from the case's source model, ordered by import session id. Import-set
 * figures fold consecutive sources into one entry per set. Case figures add up the source totals,
 * export results, OCR queue counts and the filter exclusion counts. Every call reads the models
 * again, so each result is a fresh snapshot.
 */
using System.Collections.Generic;
using System.Linq;

using EdaIntegrationContract;
using EdaIntegrationContract.Exports;
using EdaIntegrationContract.Statistics;

using IXVARO.Eda.Models;
using IXVARO.EdaData.Import;
using IXVARO.EdaData.Sources;
using Ixvaro.EdaIntegration.Exports;
using Ixvaro.EdaIntegration.Filters;

namespace Ixvaro.EdaIntegration.Statistics
{
    public class StatisticsManager : IStatisticsManager
    {
        private readonly ApiEnvironment ApiEnvironment;
        private readonly IEdaCase EdaCase;

        internal StatisticsManager(ApiEnvironment apiEnvironment, IEdaCase theCase)
        {
            ApiEnvironment = apiEnvironment;
            EdaCase = theCase;
        }

        public ICaseStatistics CaseStatistics()
        {
            var caseStats = new CaseStatistics();

            // This is a materialised list, so the counts and the loop below do not query the model
            // again.
            var srcStats = GetSourceStats();
            caseStats.NumSources = srcStats.Count();
            // For example, sources in sets 3, 3 and 7 give NumSources 3 and NumImportSets 2.
            caseStats.NumImportSets = srcStats.Select(ss => ss.ImportSetId).Distinct().Count();

            foreach (var sourceStatistics in srcStats)
            {
                caseStats.AnalysisYield += sourceStatistics.AnalysisYield;
                caseStats.AnalysisYieldSize += sourceStatistics.AnalysisYieldSize;
                caseStats.Errors += sourceStatistics.Errors;
                caseStats.Failures += sourceStatistics.Failures;
                caseStats.Warnings += sourceStatistics.Warnings;
                caseStats.Inventoried += sourceStatistics.Inventoried;
                caseStats.InventoriedSize += sourceStatistics.InventoriedSize;
            }

            // Export results are read for the case on top of the per-source totals summed above.
            var exportManager = new ExportManager(ApiEnvironment, EdaCase);
            var exports = exportManager.All(false);
            foreach (var export in exports)
            {
                // Export errors are added to the source errors already summed, so Errors covers
                // both.
                caseStats.Errors    += export.NumErrors;
                caseStats.Exported  += export.NumExported;
                // Only native exports add to ExportedToIxvaro and ExtractedFiles; every export type
                // counts toward Exported.
                if (export.Type == ExportType.Native)
                {
                    caseStats.ExportedToIxvaro += export.NumExported;
                    caseStats.ExtractedFiles += export.NumExtracted;
                }
            }

            // The OCR counts come straight from the case's OCR item store rather than from the
            // sources.
            var ocrItemRepo = EdaCase.OcrItems;
            caseStats.FilesToOcr = ocrItemRepo.GetCountQueuedForOcr();
            caseStats.FilesWithOcr = ocrItemRepo.GetInventoryItemsCountWithOcrAttempted();

            var filterModel = EdaCase.FiltersModel;
            // Each filter is cast to the concrete type, and a filter that is not set yields 0
            // through ?. and ??.
            caseStats.ExcludedFtm      = ((IXVARO.Eda.Filters.Filter)filterModel.Filters.FileTypeFilter)?.ItemsExcludedFamilyCount ?? 0;
            caseStats.ExcludedFtmSize  = ((IXVARO.Eda.Filters.Filter)filterModel.Filters.FileTypeFilter)?.ItemsExcludedFamilySize ?? 0;
            caseStats.ExcludedNist     = ((IXVARO.Eda.Filters.Filter)filterModel.Filters.NistFilter)?.ItemsExcludedFamilyCount ?? 0;
            caseStats.ExcludedNistSize = ((IXVARO.Eda.Filters.Filter)filterModel.Filters.NistFilter)?.ItemsExcludedFamilySize ?? 0;
            caseStats.ExcludedDupe     = ((IXVARO.Eda.Filters.Filter)filterModel.Filters.DuplicatesFilter)?.ItemsExcludedFamilyCount ?? 0;
            caseStats.ExcludedDupeSize = ((IXVARO.Eda.Filters.Filter)filterModel.Filters.DuplicatesFilter)?.ItemsExcludedFamilySize ?? 0;
            
            return caseStats;
        }

        /// <summary>
        /// A null list means every import set, because GetSourceStats then returns all sources.
        /// </summary>
        public IEnumerable<IImportSetStatistics> ImportSetSetStatistics(IEnumerable<int> importSetIds = null)
        {
            var srcStats = GetSourceStats(importSetIds: importSetIds);

            return AccumulateImportSetStats(srcStats);
        }

        /// <summary>
        /// A null list returns statistics for every source.
        /// </summary>
        public IEnumerable<ISourceStatistics> SourceStatistics(IEnumerable<int> sourceIds = null)
        {
            return GetSourceStats(sourceIds);
        }

        private IEnumerable<ImportSetStatistics> AccumulateImportSetStats(IEnumerable<SourceStatistics> sourceStats)
        {
            var importSetIds = sourceStats.Select(x => x.ImportSetId).ToList();
            // Sessions are keyed by Id so that each group below can look up its label and creation
            // time.
            var importSets = EdaCase.ImportSessionsModel.GetImportSessions(importSetIds).ToDictionary(x => x.Id);
            var impSetStatsList = new List<ImportSetStatistics>();

            // Starts at -1 so that the first source opens a new entry, unless its set id is itself
            // -1.
            var currentImportSet = -1;
            foreach (var stats in sourceStats)
            {
                // Relies on the sources being ordered by ImportSetId, as GetSourceStats returns
                // them; in any other order a single set would be split into several entries.
                if (stats.ImportSetId != currentImportSet)
                {
                    var impSetStats = new ImportSetStatistics();
                    // The dictionary indexer throws KeyNotFoundException if the model returned no
                    // session for this id.
                    var imp = importSets[stats.ImportSetId];
                    impSetStats.ImportSet = new Import.ImportSet { Id = imp.Id, Label = imp.Label, Created = imp.Created };
                    impSetStatsList.Add(impSetStats);
                    currentImportSet = stats.ImportSetId;
                }

                // Adds this source's figures to the entry just opened or still open for its set.
                impSetStatsList.Last().Accumulate(stats);
            }

            return impSetStatsList;
        }

        private IEnumerable<SourceStatistics> GetSourceStats(IEnumerable<int> sourceIds = null, IEnumerable<int> importSetIds = null)
        {
            IEnumerable<IXVARO.EdaData.Sources.Source> sources;
            // Import set ids take precedence, so sourceIds is ignored when both are given.
            if (importSetIds != null)
            {
                sources = EdaCase.SourceModel.GetSourcesForImportSessionIds(importSetIds);
            }
            else if (sourceIds != null)
            {
                sources = EdaCase.SourceModel.GetSourcesForIds(sourceIds);
            }
            else
            {
                sources = EdaCase.SourceModel.GetAllSources();
            }

            // ToList builds the wrappers once, so callers can enumerate the result repeatedly
            // without fetching again.
            return sources.OrderBy(source => source.ImportSessionId).Select(source => new SourceStatistics(source)).ToList();
        }
    }
}
