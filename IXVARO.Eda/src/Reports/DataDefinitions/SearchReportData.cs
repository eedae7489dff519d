/*
 * Builds the DataSet behind a search report: hit counts and sizes for saved searches, summarized
 * per search, per custodian, and per custodian for each search. GetData picks the custodians and
 * saved searches to report on (the selected ones or every one in the case) and loads family counts
 * and sizes keyed by inventory id. It then fills custodian totals in parallel, and walks the
 * searches in order to build per-search stats, with an optional parallel per-custodian split for
 * each search. The Show flags decide which of three named tables are built from these stats. Each
 * builder sorts its rows, can drop zero-hit rows, and adds a placeholder row when nothing is left.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using IXVARO.Eda.Models;
using IXVARO.Eda.SavedSearches;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using IXVARO.EdaData.Search;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    //--------------------------------------------------------------------------------
    /// <summary>
    /// Provides the data for the search report.
    /// </summary>
    //--------------------------------------------------------------------------------
    public sealed class SearchReportData : Report
    {
        #region Constructors

        //--------------------------------------------------------------------------------
        /// <summary>
        /// Initializes an instance of the <see cref="DataDefinitions.SearchReportData"/> class.
        /// </summary>
        /// <param name="parentCase">Identifies the case for the report.</param>
        //--------------------------------------------------------------------------------
        public SearchReportData( IEdaCase parentCase )
            : base()
        {
            ReportID = ReportIDs.SearchReport;

            Name = "Search Report";

            Description =
                $"Summarize the results of search terms defined in the current case. Use the report settings to view results by term or by custodian.";

            Category = ReportCategories.Filters;

            Icon = ReportIconNames.filters;

            IsFooterVisible = false;

            // Every model query in GetData and the label helpers goes through ParentCase, so it
            // must be set before GetData is called.
            ParentCase = parentCase;
        }
        #endregion

        #region Class Properties

        /// <summary>
        /// Holds one custodian's totals across all reported searches, plus its per-search breakdown
        /// in SearchTermStats, which is filled only when ShowCustodianPerTermSection is true.
        /// </summary>
        private class CustodianTermStat
        {
            public int CustodianID { get; set; }
            public string CustodianName { get; set; }
            public int Count { get; set; }
            public long Size { get; set; }
            public int FamilyCount { get; set; }
            public long FamilySize { get; set; }
            /// <summary>
            /// Entries are added from inside Parallel.ForEach bodies in GetData, one per reported
            /// search, in whatever order the searches are walked.
            /// </summary>
            public BlockingCollection<SearchTermStat> SearchTermStats { get; set; }

            public CustodianTermStat()
            {
                // Created here so Add in GetData never meets a null collection, even for a
                // custodian that ends up with no entries.
                SearchTermStats = new BlockingCollection<SearchTermStat>();
            }
        }

        /// <summary>
        /// One row of stats for a saved search. The term-level rows fill every field; the
        /// per-custodian copies leave ParentCount, AttachmentCount and the UniqueItem fields at 0.
        /// </summary>
        private class SearchTermStat
        {
            public int SearchTermID { get; set; }
            public string SearchTerm { get; set; }
            public int Count { get; set; }
            public int ParentCount { get; set; }
            public int AttachmentCount { get; set; }
            public long Size { get; set; }
            public int FamilyCount { get; set; }
            public long FamilySize { get; set; }
            public int UniqueItemCount { get; set; }
            public long UniqueItemsSize { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? EndDate { get; set; }
            public string SearchFilterLabels { get; set; }
            public string SearchName { get; set; }
            public string SearchGroup { get; set; }
        }
        #endregion
        /// <summary>
        /// Count and size figures for one family, stored in GetData under the inventory id of its
        /// record and looked up there by FamilyPid values.
        /// </summary>
        public sealed class FamilyInfo
        {
            public int FamilyCount { get; set; }
            public long Size { get; set; }
            public long FamilySize { get; set; }
        }

        #region Class Methods
        /// <summary>
        /// A boolean property to determine if results should be filtered by custodian
        /// </summary>
        public bool FilterByCustodian;

        /// <summary>
        /// A boolean property to determine if results should be filtered by search term
        /// </summary>
        public bool FilterBySearchTerm;

        /// <summary>
        /// A boolean property to determine if results identified by a term should be shown.
        /// </summary>
        public bool ShowTermSection = true;

        /// <summary>
        /// A boolean property to determine if results identified by a custodian should be shown
        /// </summary>
        public bool ShowCustodianSection = true;

        /// <summary>
        /// A boolean property to determine if results identified by custodian per term should be shown
        /// </summary>
        public bool ShowCustodianPerTermSection = true;

        /// <summary>
        /// A boolean property to determine if items with zero hits should be shown
        /// </summary>
        public bool CanIncludeItemsWithZeroResults = true;

        /// <summary>
        /// A list of selected search terms
        /// </summary>
        public List<SavedSearch> SelectedSearches = new List<SavedSearch>();

        /// <summary>
        /// A list of selected custodians
        /// </summary>
        public List<Custodian> SelectedCustodians = new List<Custodian>();

        /// <summary>
        /// A unit of measurement (ex MB) where file sizes are displayed whenever viewable size is displayed on report
        /// </summary>
        public FileSizeUnitsForReporting FileSizeUnits = FileSizeUnitsForReporting.Gigabytes;


        public override DataSet GetData()
        {
            // sw times the whole build and swPart each step; both are passed by reference to
            // ReportProgress along with a step label.
            var sw = Stopwatch.StartNew();
            var swPart = Stopwatch.StartNew();

            ParentCase.SavedSearches.GetAllSavedSearches();

            // Maps search group id to its name so GetSearchGroupName can label rows without
            // another query; ToDictionary throws if two groups share an ID.
            var searchGroupNames = ParentCase
                .SearchGroupModel
                .GetAllSearchGroups(false)
                .ToDictionary(x => x.ID, x => x.Name);

            IEnumerable<Custodian> allCustodians = null;

            // An empty selection falls back to every custodian in the case, so turning on
            // FilterByCustodian with nothing picked reports on all custodians rather than none.
            if (FilterByCustodian && SelectedCustodians.Count > 0)
            {
                // ToArray takes a snapshot, so later changes to SelectedCustodians do not alter
                // the custodians of a report already being built.
                allCustodians = SelectedCustodians.ToArray();
            }
            else
            {
                allCustodians = ParentCase.CustodianModel.GetAllCustodians();
            }

            ReportProgress($"allCustodians elapsed", ref swPart);

            // One stat object per custodian, with only ID and name set; the totals and the
            // per-search entries are filled in later. A custodian listed twice gets two objects.
            var custodianTermStats = allCustodians
                .Select(x => new CustodianTermStat
                {
                    CustodianID = x.Id,
                    CustodianName = x.Name
                })
                .ToList();

            ReportProgress($"custodianTermStats elapsed", ref swPart);

            var sizesAndCountsForFamilies = ParentCase
                .InventoryItemReportsModel
                .GetCountsAndSizesForAllFamilies();

            // Keyed by InventoryId, so a duplicate id from the model would make ToDictionary
            // throw; the lookups below pass FamilyPid values as keys.
            var allFamilyInfos = sizesAndCountsForFamilies.ToDictionary(
                k => k.InventoryId, v => new FamilyInfo
                {
                    FamilyCount = v.FamilyCount,
                    Size = v.Size,
                    FamilySize = v.FamilySize
                });

            ReportProgress($"AllFamilyInfo elapsed", ref swPart);

            int[] searchIds = null;

            ICollection<SavedSearch> activeSavedSearches;

            // Same rule as for custodians: an empty selection or a cleared flag means every saved
            // search in the case is reported.
            if (FilterBySearchTerm && SelectedSearches.Count > 0)
            {
                activeSavedSearches = SelectedSearches.ToArray();
            }
            else
            {
                activeSavedSearches = ParentCase.SavedSearches.GetAllSavedSearches();
            }

            // These IDs are the full set of reported searches, used for the per-custodian item
            // query, the unique-item figures and the grand totals.
            searchIds = activeSavedSearches.Select(ss => ss.ID).ToArray();

            ReportProgress($"Get Searches to report on: {activeSavedSearches.Count}", ref swPart);

            //Compute the stats of the reported searches for each custodian
            Parallel.ForEach(
                custodianTermStats,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = Environment.ProcessorCount
                },
                (currentCustodianTermStat) =>
                {
                    // Each iteration writes only to its own custodian's object, so the parallel
                    // body shares nothing mutable; the query takes this custodian's ID together
                    // with every reported search ID at once.
                    var custodianInventoryItems = ParentCase.SavedSearchModel.GetInventoryItemCountsForSearches(currentCustodianTermStat.CustodianID, searchIds);

                    // Family totals come from allFamilyInfos per distinct family, not per hit, so
                    // a family is counted once however many of its items hit. For example, three
                    // hits inside family 10 whose FamilyCount is 5 add 5, not 15.
                    var distinctFamilyHits = new HashSet<int>(
                        custodianInventoryItems.Select(x => x.FamilyPid).Distinct());

                    // A lazy query over the whole dictionary, run again by each of the two Sum
                    // calls below; families missing from allFamilyInfos add nothing.
                    var familyInfosForCustodian = allFamilyInfos.Where(x => distinctFamilyHits.Contains(x.Key));

                    currentCustodianTermStat.Count = custodianInventoryItems.Count;
                    currentCustodianTermStat.Size = custodianInventoryItems.Sum(x => x.Size);
                    currentCustodianTermStat.FamilyCount = familyInfosForCustodian.Sum(x => x.Value.FamilyCount);
                    currentCustodianTermStat.FamilySize = familyInfosForCustodian.Sum(x => x.Value.FamilySize);
                });

            ReportProgress($"End CustodianTerm Stats Updates", ref swPart);

            ParentCase.SavedSearches.ResolveSavedSearchFilterLabels(activeSavedSearches);

            var searchTermStats = new List<SearchTermStat>();

            // Runs sequentially, so searchTermStats, a plain List, is only appended from this
            // thread.
            foreach (var currentSavedSearch in activeSavedSearches)
            {
                //Create stats for each term
                ReportProgress($"Active Search: {currentSavedSearch.SearchTerm}", ref swPart);

                // Unique count and size are computed for this search against the whole searchIds
                // set.
                var uniqueItemsCount = ParentCase.SavedSearches.GetUniqueItemsCount(currentSavedSearch, searchIds, 0);
                ReportProgress($"  Get Unique Item count", ref swPart);

                var uniqueItemsSize = ParentCase.SavedSearches.GetUniqueItemsSize(currentSavedSearch, searchIds, 0);
                ReportProgress($"  Get Unique Item infos", ref swPart);

                // This call takes no custodian ID, so the term-level figures built from it are not
                // narrowed by the custodian selection in this method; the same records are split
                // per custodian below.
                var searchResult = ParentCase.SavedSearchModel.GetInventoryItemCountsForSearch(currentSavedSearch.ID);
                ReportProgress($"  Get searchResult array", ref swPart);

                var searchFilterLabels = GetReportableSearchFilterLabels(currentSavedSearch);
                ReportProgress($"  Get search filter labels", ref swPart);

                // A record whose InventoryId equals its FamilyPid counts as a parent and every
                // other one as an attachment, so ParentCount plus AttachmentCount always equals
                // Count. For example, records (5,5), (6,5) and (7,5) give 1 parent and 2
                // attachments. FamilyCount and FamilySize come from the saved search itself, not
                // from allFamilyInfos.
                searchTermStats.Add(new SearchTermStat
                {
                    SearchTermID = currentSavedSearch.ID,
                    SearchTerm = currentSavedSearch.SearchTerm,
                    Count = searchResult.Count,
                    ParentCount = searchResult.Count(p => p.InventoryId == p.FamilyPid),
                    AttachmentCount = searchResult.Count(p => p.InventoryId != p.FamilyPid),
                    Size = searchResult.Sum(x => x.Size),
                    FamilyCount = currentSavedSearch.UniqueFamilyResultCount,
                    FamilySize = currentSavedSearch.FamilySize,
                    UniqueItemCount = uniqueItemsCount,
                    UniqueItemsSize = uniqueItemsSize,
                    StartDate = currentSavedSearch.StartDate,
                    EndDate = currentSavedSearch.EndDate,
                    SearchFilterLabels = searchFilterLabels,
                    SearchName = currentSavedSearch.Name,
                    SearchGroup = GetSearchGroupName(currentSavedSearch, searchGroupNames)
                });
                ReportProgress($"  Term stats complete", ref swPart);

                // When this section is off, every custodian's SearchTermStats stays empty and
                // GetSearchTermByCustodian is not called.
                if (ShowCustodianPerTermSection)
                {
                    //Add custodian stats per term
                    swPart.Restart();

                    // Families hit by this search across all custodians, used to narrow the family
                    // lookup once before the per-custodian loop.
                    var distinctFamilyHits = new HashSet<int>(searchResult.Select(x => x.FamilyPid).Distinct());
                    ReportProgress($"  CustPerTerm: Distinct family hits", ref swPart);

                    // Copying only this search's families into a dictionary lets each custodian
                    // iteration scan a smaller set than allFamilyInfos.
                    var termFamilyInfos = allFamilyInfos
                                          .Where(x => distinctFamilyHits.Contains(x.Key))
                                          .ToDictionary(x => x.Key, x => x.Value);
                    ReportProgress($"  CustPerTerm: Build family info dictionary", ref swPart);

                    Parallel.ForEach(
                        custodianTermStats,
                        new ParallelOptions
                        {
                            MaxDegreeOfParallelism = Environment.ProcessorCount
                        },
                        (currentCustodianTermStat) =>
                        {
                            // Lazy filter over this search's full result, enumerated separately by
                            // the HashSet, Count and Sum. Every custodian gets an entry for every
                            // search, even one with Count 0.
                            var searchResultsByCustodian =
                                searchResult.Where(x => x.CustodianID == currentCustodianTermStat.CustodianID);

                            var distinctFamilyHitsByCustodian =
                                new HashSet<int>(searchResultsByCustodian.Select(x => x.FamilyPid).Distinct());

                            // A family counts for a custodian when any of its hit items belongs to
                            // that custodian, so a family hit by two custodians is counted under
                            // both.
                            var familyInfosForCustodian =
                                termFamilyInfos.Where(x => distinctFamilyHitsByCustodian.Contains(x.Key));

                            // Each custodian's collection is touched only by the iteration
                            // handling that custodian, and BlockingCollection.Add is thread-safe
                            // in any case.
                            currentCustodianTermStat.SearchTermStats.Add(new SearchTermStat
                            {
                                SearchTermID = currentSavedSearch.ID,
                                SearchTerm = currentSavedSearch.SearchTerm,
                                Count = searchResultsByCustodian.Count(),
                                Size = searchResultsByCustodian.Sum(x => x.Size),
                                FamilyCount = familyInfosForCustodian.Sum(x => x.Value.FamilyCount),
                                FamilySize = familyInfosForCustodian.Sum(x => x.Value.FamilySize),
                                StartDate = currentSavedSearch.StartDate,
                                EndDate = currentSavedSearch.EndDate,
                                SearchFilterLabels = searchFilterLabels,
                                SearchName = currentSavedSearch.Name,
                                SearchGroup = GetSearchGroupName(currentSavedSearch, searchGroupNames)
                            });
                        });
                    ReportProgress($"  All cust done", ref swPart);
                }
            }

            swPart.Restart();

            var data = new DataSet();

            // Grand totals come from a separate query over all searchIds rather than from summing
            // searchTermStats, and are computed only when the term table is built.
            if (ShowTermSection)
            {
                var globalSearchTotals = ParentCase.SavedSearches.GetSearchGrandTotals(searchIds, 0);
                // Tables are added in the order term, custodian, custodian-per-term, and any whose
                // flag is off is left out, so readers should find tables by name rather than
                // index.
                data.Tables.Add(GetResultsByTerm(searchTermStats, globalSearchTotals));
            }

            if (ShowCustodianSection)
            {
                data.Tables.Add(GetResultsByCustodian(custodianTermStats));
            }

            if (ShowCustodianPerTermSection)
            {
                data.Tables.Add(GetSearchTermByCustodian(custodianTermStats));
            }

            // Passes restart as false because the overall stopwatch is not used again.
            ReportProgress($"Time to build Search Report", ref sw, false);

            return data;
        }
        #endregion

        private void ReportProgress(string text, ref Stopwatch sw, bool restart = true)
        {
        }

        /// <summary>
        /// Builds one row per custodian and search pair. Custodians are ordered by name, and each
        /// custodian's searches by group and then term. Custodian totals go only on that
        /// custodian's first row with hits; the other rows get 0, so summing a total column counts
        /// each custodian once.
        /// </summary>
        private DataTable GetSearchTermByCustodian(IEnumerable<CustodianTermStat> custodianTermStats)
        {
            var orderedCustodianTermStats = custodianTermStats
                .OrderBy(x => x.CustodianName)
                .ToArray();

            // Columns are added without a type, so they are string columns and every number and
            // date is stored as text.
            var dataTable = new DataTable("tblCustodianDetails");

            dataTable.Columns.Add("CustodianName");
            dataTable.Columns.Add("Term");

            dataTable.Columns.Add("TermCount");
            dataTable.Columns.Add("TermSize");

            dataTable.Columns.Add("FamilyCount");
            dataTable.Columns.Add("FamilySize");

            dataTable.Columns.Add("StartDate");
            dataTable.Columns.Add("EndDate");
            dataTable.Columns.Add("SearchFilters");
            dataTable.Columns.Add("TermName");
            dataTable.Columns.Add("SearchGroup");

            dataTable.Columns.Add("TermCountTotal");
            dataTable.Columns.Add("TermSizeTotal");

            dataTable.Columns.Add("FamilyCountTotal");
            dataTable.Columns.Add("FamilySizeTotal");

            foreach (var custodianSearchTermStat in orderedCustodianTermStats)
            {
                DataRow firstRowForCustodian = null;

                // Ungrouped searches have an empty group name, so they sort ahead of grouped ones.
                var orderedSearchTermStatsForCustodian = custodianSearchTermStat
                    .SearchTermStats
                    .OrderBy(x => x.SearchGroup)
                    .ThenBy(x => x.SearchTerm)
                    .ToArray();

                foreach (var currentSearchTermStat in orderedSearchTermStatsForCustodian)
                {
                    var dataRow = dataTable.NewRow();

                    dataRow["CustodianName"] = custodianSearchTermStat.CustodianName;
                    dataRow["Term"] = currentSearchTermStat.SearchTerm;
                    dataRow["TermCount"] = currentSearchTermStat.Count;
                    dataRow["TermSize"] = currentSearchTermStat.Size;
                    dataRow["FamilyCount"] = currentSearchTermStat.FamilyCount;
                    dataRow["FamilySize"] = currentSearchTermStat.FamilySize;
                    dataRow["StartDate"] = currentSearchTermStat.StartDate;
                    dataRow["EndDate"] = currentSearchTermStat.EndDate;
                    dataRow["SearchFilters"] = currentSearchTermStat.SearchFilterLabels;
                    dataRow["TermName"] = currentSearchTermStat.SearchName;
                    dataRow["SearchGroup"] = currentSearchTermStat.SearchGroup;

                    // A custodian with no hits on any search never gets a totals row; its rows all
                    // carry 0 totals.
                    if (firstRowForCustodian == null && currentSearchTermStat.Count > 0)
                    {
                        firstRowForCustodian = dataRow;

                        firstRowForCustodian["TermCountTotal"] = custodianSearchTermStat.Count;
                        firstRowForCustodian["TermSizeTotal"] = custodianSearchTermStat.Size;
                        firstRowForCustodian["FamilyCountTotal"] = custodianSearchTermStat.FamilyCount;
                        firstRowForCustodian["FamilySizeTotal"] = custodianSearchTermStat.FamilySize;

                    }
                    else
                    {
                        // Zeros rather than blanks, so the total columns sum correctly across all
                        // rows.
                        dataRow["TermCountTotal"] = 0;
                        dataRow["TermSizeTotal"] = 0;
                        dataRow["FamilyCountTotal"] = 0;
                        dataRow["FamilySizeTotal"] = 0;
                    }

                    dataTable.Rows.Add(dataRow);
                }
            }

            // The totals row always has TermCount above 0, so dropping zero-hit rows never loses
            // it. The view sorts by SearchGroup and Term, so the filtered table comes out in that
            // order rather than grouped by custodian.
            if (CanIncludeItemsWithZeroResults == false)
            {
                dataTable = new DataView(dataTable, "TermCount > 0", "SearchGroup, Term Asc", DataViewRowState.CurrentRows).ToTable();
            }

            //Make sure to add empty line to report if there are no hits.
            if (dataTable.Rows.Count == 0)
            {
                // A single placeholder row, so the report shows a line rather than an empty table
                // when no custodian and search pair remains.
                var dataRow = dataTable.NewRow();

                dataRow["CustodianName"] = "<No Custodians Found>";
                dataRow["Term"] = "<No Search Terms Provided>";
                dataRow["TermCount"] = 0;
                dataRow["TermSize"] = 0;
                dataRow["FamilyCount"] = 0;
                dataRow["FamilySize"] = 0;
                dataRow["StartDate"] = null;
                dataRow["EndDate"] = null;
                dataRow["SearchFilters"] = null;
                dataRow["TermName"] = null;
                dataRow["SearchGroup"] = null;
                dataRow["TermCountTotal"] = 0;
                dataRow["TermSizeTotal"] = 0;
                dataRow["FamilyCountTotal"] = 0;
                dataRow["FamilySizeTotal"] = 0;

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// One row per custodian, ordered by name, with the figures from the first parallel loop
        /// across all reported searches combined; this table has no total columns.
        /// </summary>
        private DataTable GetResultsByCustodian(IEnumerable<CustodianTermStat> custodianTermStats)
        {
            var dataTable = new DataTable("tblCustodianSummary");

            dataTable.Columns.Add("ItemValue");
            dataTable.Columns.Add("TermCount");
            dataTable.Columns.Add("TermSize");
            dataTable.Columns.Add("FamilyCount");
            dataTable.Columns.Add("FamilySize");

            foreach (var custodianSearchTermStat in custodianTermStats.OrderBy(x => x.CustodianName).ToArray())
            {
                var dataRow = dataTable.NewRow();

                dataRow["ItemValue"] = custodianSearchTermStat.CustodianName;
                dataRow["TermCount"] = custodianSearchTermStat.Count;
                dataRow["TermSize"] = custodianSearchTermStat.Size;
                dataRow["FamilyCount"] = custodianSearchTermStat.FamilyCount;
                dataRow["FamilySize"] = custodianSearchTermStat.FamilySize;

                dataTable.Rows.Add(dataRow);
            }

            // Keeps only custodians with hits and sorts again by name through the view.
            if (CanIncludeItemsWithZeroResults == false)
            {
                dataTable = new DataView(dataTable, "TermCount > 0", "ItemValue Asc", DataViewRowState.CurrentRows).ToTable();
            }

            //Make sure to add empty line to report if there are no hits.
            if (dataTable.Rows.Count == 0)
            {
                // Placeholder shown when no custodians exist or all were filtered out for having
                // zero hits.
                var dataRow = dataTable.NewRow();
                dataRow["ItemValue"] = "<No Custodians Found>";
                dataRow["TermCount"] = 0;
                dataRow["TermSize"] = 0;
                dataRow["FamilyCount"] = 0;
                dataRow["FamilySize"] = 0;

                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Builds a datatable with results by search
        /// </summary>
        /// <param name="searchTermStats"></param>
        /// <param name="searchTotals"></param>
        //--------------------------------------------------------------------------------
        private DataTable GetResultsByTerm(IEnumerable<SearchTermStat> searchTermStats, SearchStat searchTotals)
        {
            // Builds one row per reported search. The grand totals are written only on the first
            // row that has hits; every other row gets 0 in the total columns.
            var dataTable = new DataTable("tblTermSummary");

            dataTable.Columns.Add("ItemValue");
            dataTable.Columns.Add("TermCount");
            dataTable.Columns.Add("ParentTermCount");
            dataTable.Columns.Add("AttachmentTermCount");
            dataTable.Columns.Add("TermSize");
            dataTable.Columns.Add("FamilyCount");
            dataTable.Columns.Add("FamilySize");
            dataTable.Columns.Add("UniqueItemCount");
            dataTable.Columns.Add("UniqueItemSize");
            dataTable.Columns.Add("StartDate");
            dataTable.Columns.Add("EndDate");
            dataTable.Columns.Add("SearchFilters");
            dataTable.Columns.Add("TermName");
            dataTable.Columns.Add("SearchGroup");
            dataTable.Columns.Add("TermCountTotal");
            dataTable.Columns.Add("ParentTermCountTotal");
            dataTable.Columns.Add("AttachmentTermCountTotal");
            dataTable.Columns.Add("TermSizeTotal");
            dataTable.Columns.Add("FamilyCountTotal");
            dataTable.Columns.Add("FamilySizeTotal");
            dataTable.Columns.Add("UniqueItemCountTotal");
            dataTable.Columns.Add("UniqueItemSizeTotal");

            // GetSearchGroupName never returns null; ungrouped searches get an empty name and sort
            // first, then by term within each group.
            var orderedSearchTermStats = searchTermStats.OrderBy(x => x.SearchGroup).ThenBy(x => x.SearchTerm).ToArray();

            DataRow firstRow = null;

            foreach (var searchTermStat in orderedSearchTermStats)
            {
                var row = dataTable.NewRow();

                row["ItemValue"] = searchTermStat.SearchTerm;
                row["TermCount"] = searchTermStat.Count;
                row["ParentTermCount"] = searchTermStat.ParentCount;
                row["AttachmentTermCount"] = searchTermStat.AttachmentCount;
                row["TermSize"] = searchTermStat.Size;
                row["FamilyCount"] = searchTermStat.FamilyCount;
                row["FamilySize"] = searchTermStat.FamilySize;
                row["UniqueItemCount"] = searchTermStat.UniqueItemCount;
                row["UniqueItemSize"] = searchTermStat.UniqueItemsSize;
                row["StartDate"] = searchTermStat.StartDate;
                row["EndDate"] = searchTermStat.EndDate;
                row["SearchFilters"] = searchTermStat.SearchFilterLabels;
                row["TermName"] = searchTermStat.SearchName;
                row["SearchGroup"] = searchTermStat.SearchGroup;

                // Skipping zero-hit rows keeps the totals on a row that survives when
                // CanIncludeItemsWithZeroResults is false.
                if (firstRow == null && searchTermStat.Count > 0)
                {
                    firstRow = row;

                    row["TermCountTotal"] = searchTotals.Count;
                    row["ParentTermCountTotal"] = searchTotals.ParentCount;
                    row["AttachmentTermCountTotal"] = searchTotals.AttachmentCount;
                    row["TermSizeTotal"] = searchTotals.Size;
                    row["FamilyCountTotal"] = searchTotals.FamilyCount;
                    row["FamilySizeTotal"] = searchTotals.FamilySize;
                    row["UniqueItemCountTotal"] = searchTotals.UniqueCount;
                    row["UniqueItemSizeTotal"] = searchTotals.UniqueSize;
                }
                else
                {
                    row["TermCountTotal"] = 0;
                    row["ParentTermCountTotal"] = 0;
                    row["AttachmentTermCountTotal"] = 0;
                    row["TermSizeTotal"] = 0;
                    row["FamilyCountTotal"] = 0;
                    row["FamilySizeTotal"] = 0;
                    row["UniqueItemCountTotal"] = 0;
                    row["UniqueItemSizeTotal"] = 0;
                }

                dataTable.Rows.Add(row);
            }

            if (CanIncludeItemsWithZeroResults == false)
            {
                // The view both drops zero-hit rows and re-sorts by group and term text.
                dataTable = new DataView(dataTable, "TermCount > 0", "SearchGroup, ItemValue Asc", DataViewRowState.CurrentRows).ToTable();
            }

            //Make sure to add empty line to report if there are no hits.
            if (dataTable.Rows.Count == 0)
            {
                // Placeholder row so the term section is never empty; most columns are set to 0 or
                // null.
                var row = dataTable.NewRow();

                row["ItemValue"] = "<No Search Terms Provided>";
                row["TermCount"] = 0;
                row["TermSize"] = 0;
                row["FamilyCount"] = 0;
                row["FamilySize"] = 0;
                row["UniqueItemCount"] = 0;
                row["UniqueItemSize"] = 0;
                row["StartDate"] = null;
                row["EndDate"] = null;
                row["SearchFilters"] = null;
                row["TermName"] = null;
                row["SearchGroup"] = null;
                row["TermCountTotal"] = 0;
                row["ParentTermCountTotal"] = 0;
                row["AttachmentTermCountTotal"] = 0;
                row["TermSizeTotal"] = 0;
                row["FamilyCountTotal"] = 0;
                row["FamilySizeTotal"] = 0;
                row["UniqueItemCountTotal"] = 0;
                row["UniqueItemSizeTotal"] = 0;
                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
        #region GetReportableSearchFilterLabels
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Generate a string to report all applicable search filters, formatted into
        /// a friendly string for report export/readability.
        /// </summary>
        /// <param name="savedSearch"></param>
        /// <returns>A formatted string with all search filters that saved search has applied</returns>
        //--------------------------------------------------------------------------------
        private string GetReportableSearchFilterLabels(SavedSearch savedSearch)
        {
            // Starts as null and appends one "-- Name: values" segment for each enabled filter
            // type, in a fixed order. For example, with the custodian and tag filters on, the
            // result is the custodian segment, a newline, then the tag segment. Returns null when
            // no filter is enabled.
            string filterLabels = null;

            if (savedSearch.IsCustodianFilterEnabled)
            {
                // No line break is needed here because nothing comes before the first segment.
                filterLabels = $"{filterLabels}-- Custodian Filter: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.Custodian)}";
            }

            if (savedSearch.IsImportSessionFilterEnabled)
            {
                // InsertLineBreak adds a newline only when an earlier segment exists, so the text
                // never starts with a blank line.
                filterLabels = $"{filterLabels}{InsertLineBreak(filterLabels)}-- Import Session: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.ImportSession)}";
            }

            if (savedSearch.IsTagsFilterEnabled)
            {
                filterLabels = $"{filterLabels}{InsertLineBreak(filterLabels)}-- Tag Filter: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.Tags)}";
            }

            if (savedSearch.IsFileFilterEnabled)
            {
                filterLabels = $"{filterLabels}{InsertLineBreak(filterLabels)}-- File Filter: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.AppFiles)}";
            }

            if (savedSearch.IsFolderFilterEnabled)
            {
                filterLabels = $"{filterLabels}{InsertLineBreak(filterLabels)}-- Folder Filter: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.AppFolders)}";
            }

            if (savedSearch.IsExportFilterEnabled)
            {
                filterLabels = $"{filterLabels}{InsertLineBreak(filterLabels)}-- Export Filter: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.Exports)}";
            }

            if (savedSearch.IsOtherSearchFilterEnabled)
            {
                filterLabels = $"{filterLabels}{InsertLineBreak(filterLabels)}-- Other Search: {GetLabelsFromSearch(savedSearch, SavedSearchFilterType.AnotherSavedSearch)}";
            }

            return filterLabels;
        }
        #endregion

        #region GetLabelsFromSearch
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Collapses search filters into formatted strings
        /// </summary>
        /// <param name="savedSearch"></param>
        /// <param name="filterType"></param>
        /// <returns>Label String that is comma-separated</returns>
        //--------------------------------------------------------------------------------
        private string GetLabelsFromSearch(SavedSearch savedSearch, SavedSearchFilterType filterType)
        {
            // Fetches every filter of the search on each call and keeps only those of the asked
            // type, so a search with several enabled types is queried several times.
            var searchFilters = ParentCase.SavedSearchFilterModel.GetSearchFiltersForSavedSearch(savedSearch.ID);

            // Yields an empty string when the search has no filters of that type, leaving a
            // segment with a label but no values.
            return string.Join(", ", searchFilters.Where(x => x.FilterType == filterType).Select(x => x.Label));
        }
        #endregion

        #region InsertLineBreak
        //--------------------------------------------------------------------------------
        /// <summary>
        /// Determines if a line break is required for string, and inserts one if so.
        /// </summary>
        /// <param name="labels"></param>
        /// <returns>
        /// If labels have a value, a line break is returned
        /// If labels are null, whitespace, or empty string, an empty string is returned
        /// </returns>
        //--------------------------------------------------------------------------------
        private string InsertLineBreak(string labels)
        {
            // Whitespace-only text counts as empty, so no line break follows it.
            if (String.IsNullOrWhiteSpace(labels))
            {
                return "";
            }
            return Environment.NewLine;
        }
        #endregion

        /// <summary>
        /// Returns an empty string, never null, both when the search has no group ID and when the
        /// ID is not in the lookup.
        /// </summary>
        private string GetSearchGroupName(SavedSearch savedSearch, Dictionary<int, string> lookupDictionary)
        {
            var name = "";
            if (!savedSearch.SearchGroupId.HasValue) return name;

            if (lookupDictionary.TryGetValue(savedSearch.SearchGroupId.Value, out var val))
            {
                name = val;
            }

            return name;
        }
    }
}
