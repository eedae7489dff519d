/*
 * Builds the data set behind a filter summary report for one case. GetData reads the case's filter
 * collection and turns it into named DataTables: one summary row per filter plus a grand-total
 * row, then per-definition tables for the hash filters and, only when the case's filter processing
 * level is Full, for date range, file type, sender domain and language. The Show…Section fields
 * decide which finished tables go into the returned DataSet, and GetData itself clears four of
 * them when processing is not Full. Two helpers map the sort enums to SQL keywords and column
 * names.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using IXVARO.Eda.Filters;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    /// <summary>
    /// Report metadata is set in the constructor, and all table content is computed fresh on each
    /// GetData call from the case's current filter state.
    /// </summary>
    public class FilterSummaryData : Report
    {
        #region constants / enum data types

        /// <summary>
        /// Sort choices for the report; the Description attribute gives multi-word display text,
        /// and GetSortFieldForSQL maps each member to a column name.
        /// </summary>
        public enum sortField
        {
            Description,
            [Description("File Count")]
            FileCount,
            [Description("File Size")]
            FileSize
        }

        /// <summary>
        /// Mapped to the SQL keywords ASC and DESC by GetSortOrderForSQL.
        /// </summary>
        public enum sortOrder
        {
            Ascending,
            Descending
        }

        #endregion

        #region member fields

        #region public fields

        /// <summary>
        /// Each section's table is built whether or not its flag is set; the flag only decides
        /// whether that table is added to the DataSet GetData returns.
        /// </summary>
        public bool ShowSummarySection = true;

        public bool ShowFileHashFilterSection = true;

        /// <summary>
        /// This flag and the next three are set to false by GetData when the case's processing
        /// level is not Full, and nothing in this class sets them back, so a later call at Full
        /// level still leaves those tables out unless the caller resets them.
        /// </summary>
        public bool ShowDateRangeFilterSection = true;

        public bool ShowFileTypeFilterSection = true;
        public bool ShowSenderDomainFilterSection = true;

        public bool ShowLanguageFilterSection = true;

        /// <summary>
        /// Defaults to gigabytes; the size columns GetData fills hold the filters' long values as
        /// they come, with no unit conversion in this class.
        /// </summary>
        public FileSizeUnitsForReporting FileSizeUnits = FileSizeUnitsForReporting.Gigabytes;

        #endregion

        #region sort settings

        /// <summary>
        /// Both sort fields default to their first enum member (Description and Ascending) because
        /// they start at zero.
        /// </summary>
        public sortField SortField;
        public sortOrder SortOrder;

        #endregion
        #endregion

        #region constructors

        /// <summary>
        /// Only sets metadata and stores the case; GetData reads filters and properties from
        /// ParentCase, so it has to be set before GetData runs.
        /// </summary>
        public FilterSummaryData(IEdaCase parentCase)
        {
            ReportID = ReportIDs.FilterSummary;
            Name = "Filter Summary";
            Description = "Summarize the effects of the current filter settings on the case by displaying the total number of included and excluded items per filter as well as a summary of the net result of the filters on the case as a whole.";
            Category = ReportCategories.Filters;
            Icon = ReportIconNames.filters;
            IsFooterVisible = false;

            ParentCase = parentCase;
        }

        #endregion

        #region methods

        #region RTF report data generation

        /// <summary>
        /// Builds every table from ParentCase.FiltersModel.Filters in a fixed order (summary, hash,
        /// date range, file type, sender domain, language), so the table order in the returned
        /// DataSet follows that sequence minus any hidden sections.
        /// </summary>
        public override DataSet GetData()
        {
            var dataSetResults = new DataSet();

            // EligibleItemsCount is filled from each filter's ItemsTotalCount; the other columns
            // carry included and excluded item counts, family counts and family sizes.
            var tblFilterSummary = new DataTable("tblFilterSummary");
            tblFilterSummary.Columns.Add("DisplayOrder", typeof(long));
            tblFilterSummary.Columns.Add("DisplayName", typeof(string));
            tblFilterSummary.Columns.Add("IncludedCount", typeof(long));
            tblFilterSummary.Columns.Add("IncludedFamilyCount", typeof(long));
            tblFilterSummary.Columns.Add("IncludedFileSize", typeof(long));
            tblFilterSummary.Columns.Add("ExcludedCount", typeof(long));
            tblFilterSummary.Columns.Add("ExcludedFamilyCount", typeof(long));
            tblFilterSummary.Columns.Add("ExcludedFileSize", typeof(long));
            tblFilterSummary.Columns.Add("EligibleItemsCount", typeof(long));

            var filtersCollection = ParentCase.FiltersModel.Filters;
            // DisplayOrder starts at -1 and drops by one per filter, so with three filters the
            // rows get -1, -2 and -3 and the totals row after the loop gets -4, the lowest value
            // of all.
            var order = -1;

            foreach (Filter filter in filtersCollection.AllFilters)
            {
                // The helper appends to and returns the same table instance, so the reassignment
                // keeps the same object.
                tblFilterSummary = AddFilterSummaryRow(order, filter, tblFilterSummary);
                // After the last pass, order is one below the last filter's value, which is the
                // value the totals row takes.
                order--;
            }

            //#grand totals
            tblFilterSummary.Rows.Add(
                    new object[] { 
                        order,
                        "Total Effect of Filters",
                        filtersCollection.ItemsIncludedCount,
                        filtersCollection.ItemsIncludedFamilyCount,
                        filtersCollection.ItemsIncludedFamilySize,
                        filtersCollection.ItemsExcludedCount,
                        filtersCollection.ItemsExcludedFamilyCount,
                        filtersCollection.ItemsExcludedFamilySize,
                        filtersCollection.ItemsTotalCount
                   }
                );

            // These flags record whether any included and any excluded definition was seen; they
            // are shared by the NIST and custom hash loops, so the combined hash table gets at
            // most one placeholder row of each kind.
            var includedItemsExist = false;
            var excludedItemsExist = false;
            var tblFileHashFilter = new DataTable("tblFileHashFilter");
            tblFileHashFilter.Columns.Add("IncludeItems", typeof(bool));
            tblFileHashFilter.Columns.Add("DisplayName", typeof(string));
            tblFileHashFilter.Columns.Add("ItemCount", typeof(long));
            tblFileHashFilter.Columns.Add("ItemSize", typeof(long));
            tblFileHashFilter.Columns.Add("ItemFamilyCount", typeof(long));

            var nistDefinitions = filtersCollection.NistFilter.GetFilterDefinitions();
            foreach (var definition in nistDefinitions)
            {
                // Once both kinds have been seen, the classification is skipped for the remaining
                // definitions.
                if (!includedItemsExist || !excludedItemsExist)
                {
                    // A definition whose IncludeItems is null counts as included here.
                    if (definition?.IncludeItems == null || definition.IncludeItems == true)
                    {
                        includedItemsExist = true;
                    }
                    else
                    {
                        excludedItemsExist = true;
                    }
                }

                // The row's flag is true for IncludeItems null or true and false only for an
                // explicit false.
                var includeFlag = definition.IncludeItems == null || definition.IncludeItems == true;

                // Values go in column order, so ItemSize receives FamilySize and ItemFamilyCount
                // receives FamilyCount.
                tblFileHashFilter.Rows.Add(
                    new object[] { includeFlag, definition.Value, definition.Count, definition.FamilySize, definition.FamilyCount }
                );
            }

            // Custom hash definitions are appended after the NIST ones in the same table.
            var customDefinitions = filtersCollection.CustomFileHashFilter.GetFilterDefinitions();
            foreach (var definition in customDefinitions)
            {
                if (!includedItemsExist || !excludedItemsExist)
                {
                    if (definition == null || definition.IncludeItems == true)
                    {
                        includedItemsExist = true;
                    }
                    else
                    {
                        excludedItemsExist = true;
                    }
                }

                var includeFlag = definition.IncludeItems == null || definition.IncludeItems == true;

                tblFileHashFilter.Rows.Add(
                    new object[] { includeFlag, definition.Value, definition.Count, definition.FamilySize, definition.FamilyCount }
                );
            }

            // Placeholder rows keep both the included and excluded groups visible; for example, if
            // every definition includes items, only the "<No documents have been excluded>" row is
            // added, and with no definitions at all both are added. The "0" strings are converted
            // to long by the DataTable.
            if (!includedItemsExist)
            {
                tblFileHashFilter.Rows.Add(new object[] { true, "<No documents have been included>", "0", "0", "0" });
            }

            if (!excludedItemsExist)
            {
                tblFileHashFilter.Rows.Add(new object[] { false, "<No documents have been excluded>", "0", "0", "0" });
            }

            // The summary and hash tables are added whatever the processing level.
            if (ShowSummarySection)
            {
                dataSetResults.Tables.Add(tblFilterSummary);
            }

            if (ShowFileHashFilterSection)
            {
                dataSetResults.Tables.Add(tblFileHashFilter);
            }

            // The remaining four tables exist only at Full processing level; otherwise the else
            // branch turns off their Show flags.
            if (ParentCase.Properties.FilterProcessingLevel == FilterProcessingLevels.Full)
            {
                var tblDateRangeFilter = new DataTable("tblDateRangeFilter");
                tblDateRangeFilter.Columns.Add("StartDate", typeof(string));
                tblDateRangeFilter.Columns.Add("EndDate", typeof(string));
                tblDateRangeFilter.Columns.Add("ItemCount", typeof(long));
                tblDateRangeFilter.Columns.Add("ItemSize", typeof(long));
                tblDateRangeFilter.Columns.Add("ItemFamilyCount", typeof(long));

                // Only included definitions produce rows in this table; excluded ones are
                // reflected only in the closing total row.
                var dateRangeDefinitions = filtersCollection.DateRangeFilter;
                foreach (var definition in dateRangeDefinitions.GetFilterDefinitions())
                {
                    if (definition == null || (definition.IncludeItems == null || definition.IncludeItems == true))
                    {
                        // An open start or end is shown as the case's inventory minimum or maximum
                        // date, formatted by ToShortDateString in the current culture.
                        var displayStart = definition.StartDate ?? DateRangeFilter.GetInventoryMinimumDate(ParentCase);
                        var displayEnd = definition.EndDate ?? DateRangeFilter.GetInventoryMaximumDate(ParentCase);

                        tblDateRangeFilter.Rows.Add(
                            new object[]
                            {
                                displayStart.ToShortDateString(),
                                displayEnd.ToShortDateString(),
                                definition.Count,
                                definition.FamilySize,
                                definition.FamilyCount
                            }
                        );
                    }
                }

                // With no included definitions, a single row shows the filter's included totals
                // under "<No documents excluded>"; otherwise one "<Items Excluded>" row with the
                // excluded totals follows the definition rows, its EndDate left empty.
                if (tblDateRangeFilter.Rows.Count == 0)
                {
                    tblDateRangeFilter.Rows.Add(new object[] { "<No documents excluded>", "", dateRangeDefinitions.ItemsIncludedCount, dateRangeDefinitions.ItemsIncludedFamilySize, dateRangeDefinitions.ItemsIncludedFamilyCount });
                }
                else
                {
                    tblDateRangeFilter.Rows.Add(new object[] { "<Items Excluded>", "", dateRangeDefinitions.ItemsExcludedCount, dateRangeDefinitions.ItemsExcludedFamilySize, dateRangeDefinitions.ItemsExcludedFamilyCount });
                }

                if (ShowDateRangeFilterSection)
                {
                    dataSetResults.Tables.Add(tblDateRangeFilter);
                }

                #region file types filter

                // The flags are reset because the file type table needs its own placeholder
                // decisions, separate from the hash table's.
                includedItemsExist = false;
                excludedItemsExist = false;

                var tblFileTypeFilter = new DataTable("tblFileTypeFilter");
                tblFileTypeFilter.Columns.Add("IncludeItems", typeof(bool));
                tblFileTypeFilter.Columns.Add("DisplayName", typeof(string));
                tblFileTypeFilter.Columns.Add("ItemCount", typeof(long));
                tblFileTypeFilter.Columns.Add("ItemSize", typeof(long));
                tblFileTypeFilter.Columns.Add("ItemFamilyCount", typeof(long));

                var fileTypeFilterDefinitions = filtersCollection.FileTypeFilter;
                // Only definitions with at least one item are listed, sorted by Value; zero-count
                // definitions never appear and do not affect the placeholder flags.
                var fileTypeFilterDefinitionsWithItems = fileTypeFilterDefinitions.GetFilterDefinitions().Where(x => x.Count > 0).OrderBy(x => x.Value);
                foreach (var definition in fileTypeFilterDefinitionsWithItems)
                {
                    if (!includedItemsExist || !excludedItemsExist)
                    {
                        if (definition?.IncludeItems == null || definition.IncludeItems == true)
                        {
                            includedItemsExist = true;
                        }
                        else
                        {
                            excludedItemsExist = true;
                        }
                    }

                    var includeFlag = definition.IncludeItems == null || definition.IncludeItems == true;

                    tblFileTypeFilter.Rows.Add(
                        new object[] { includeFlag, definition.Value, definition.Count, definition.FamilySize, definition.FamilyCount }
                    );
                }

                if (!includedItemsExist)
                {
                    tblFileTypeFilter.Rows.Add(new object[] { true, "<No documents have been included>", "0", "0", "0" });
                }

                if (!excludedItemsExist)
                {
                    tblFileTypeFilter.Rows.Add(new object[] { false, "<No documents have been excluded>", "0", "0", "0" });
                }

                if (ShowFileTypeFilterSection)
                {
                    dataSetResults.Tables.Add(tblFileTypeFilter);
                }

                #endregion

                #region sender domain filter

                includedItemsExist = false;
                excludedItemsExist = false;

                var tblSenderDomainFilter = new DataTable("tblSenderDomainFilter");
                tblSenderDomainFilter.Columns.Add("IncludeItems", typeof(bool));
                tblSenderDomainFilter.Columns.Add("DisplayName", typeof(string));
                tblSenderDomainFilter.Columns.Add("ItemCount", typeof(long));
                tblSenderDomainFilter.Columns.Add("ItemSize", typeof(long));
                tblSenderDomainFilter.Columns.Add("ItemFamilyCount", typeof(long));

                var senderDomainFilterDefinitions = filtersCollection.SenderDomainFilter;
                // Same rule as the file type table: only definitions with items, ordered by Value.
                var senderDomainFilterDefinitionsWithItems = senderDomainFilterDefinitions.GetFilterDefinitions().Where(x => x.Count > 0).OrderBy(x => x.Value);
                foreach (var definition in senderDomainFilterDefinitionsWithItems)
                {
                    if (!includedItemsExist || !excludedItemsExist)
                    {
                        if (definition?.IncludeItems == null || definition.IncludeItems == true)
                        {
                            includedItemsExist = true;
                        }
                        else
                        {
                            excludedItemsExist = true;
                        }
                    }

                    var includeFlag = definition.IncludeItems == null || definition.IncludeItems == true;

                    tblSenderDomainFilter.Rows.Add(
                        new object[] { includeFlag, definition.Value, definition.Count, definition.FamilySize, definition.FamilyCount }
                    );
                }

                if (!includedItemsExist)
                {
                    tblSenderDomainFilter.Rows.Add(new object[] { true, "<No documents have been included>", "0", "0", "0" });
                }

                if (!excludedItemsExist)
                {
                    tblSenderDomainFilter.Rows.Add(new object[] { false, "<No documents have been excluded>", "0", "0", "0" });
                }

                if (ShowSenderDomainFilterSection)
                {
                    dataSetResults.Tables.Add(tblSenderDomainFilter);
                }

                #endregion

                #region Language Filter

                includedItemsExist = false;
                excludedItemsExist = false;

                var tblLanguageFilter = new DataTable("tblLanguageFilter");
                tblLanguageFilter.Columns.Add("IncludeItems", typeof(bool));
                tblLanguageFilter.Columns.Add("DisplayName", typeof(string));
                tblLanguageFilter.Columns.Add("ItemCount", typeof(long));
                tblLanguageFilter.Columns.Add("ItemSize", typeof(long));
                tblLanguageFilter.Columns.Add("ItemFamilyCount", typeof(long));

                var languageFilterDefinitions = filtersCollection.LanguageFilter;
                // Same rule again for languages: zero-count definitions are dropped and the rest
                // are sorted by Value.
                var languageFilterDefinitionsWithItems = languageFilterDefinitions.GetFilterDefinitions().Where(x => x.Count > 0).OrderBy(x => x.Value);
                foreach (var definition in languageFilterDefinitionsWithItems)
                {
                    if (!includedItemsExist || !excludedItemsExist)
                    {
                        if (definition?.IncludeItems == null || definition.IncludeItems == true)
                        {
                            includedItemsExist = true;
                        }
                        else
                        {
                            excludedItemsExist = true;
                        }
                    }

                    var includeFlag = definition.IncludeItems == null || definition.IncludeItems == true;

                    tblLanguageFilter.Rows.Add(
                        new object[] { includeFlag, definition.Value, definition.Count, definition.FamilySize, definition.FamilyCount }
                    );
                }

                if (!includedItemsExist)
                {
                    tblLanguageFilter.Rows.Add(new object[] { true, "<No documents have been included>", "0", "0", "0" });
                }

                if (!excludedItemsExist)
                {
                    tblLanguageFilter.Rows.Add(new object[] { false, "<No documents have been excluded>", "0", "0", "0" });
                }

                if (ShowLanguageFilterSection)
                {
                    dataSetResults.Tables.Add(tblLanguageFilter);
                }

                #endregion
            }
            else
            {
                // These flags stay false on the instance after this call.
                ShowDateRangeFilterSection = false;
                ShowFileTypeFilterSection = false;
                ShowSenderDomainFilterSection = false;
                ShowLanguageFilterSection = false;
            }

            return dataSetResults;
        }

        #endregion

        #region sorting methods

        /// <summary>
        /// Returns an empty string for any value other than the two members, for example an integer
        /// cast to the enum.
        /// </summary>
        public string GetSortOrderForSQL(sortOrder item)
        {
            var result = String.Empty;

            switch (item)
            {
                case sortOrder.Ascending:
                    result = "ASC";
                    break;

                case sortOrder.Descending:
                    result = "DESC";
                    break;
            }

            return result;

        }

        /// <summary>
        /// Maps the sort field to a result column name, or an empty string for an undefined value.
        /// </summary>
        public string GetSortFieldForSQL(sortField item)
        {
            var result = String.Empty;

            switch (item)
            {
                case sortField.Description:
                    result = "FileTypeDesc";
                    break;

                case sortField.FileCount:
                    result = "CountOfID";
                    break;

                case sortField.FileSize:
                    result = "SumFileSize";
                    break;

                default:
                    result = "";
                    break;
            }

            return result;
        }

        /// <summary>
        /// DisplayOrder comes from the caller; every other column is read straight from the
        /// filter's own totals.
        /// </summary>
        private DataTable AddFilterSummaryRow(int order, Filter filter, DataTable table)
        {
            table.Rows.Add(
                    new object[] { 
                        order,
                        filter.DisplayName,
                        filter.ItemsIncludedCount,
                        filter.ItemsIncludedFamilyCount,
                        filter.ItemsIncludedFamilySize,
                        filter.ItemsExcludedCount,
                        filter.ItemsExcludedFamilyCount,
                        filter.ItemsExcludedFamilySize,
                        filter.ItemsTotalCount
                   }
                );

            return table;
        }

        /// <summary>
        /// Returns a fraction, not a percentage: 25 excluded of 200 gives 0.125. If either count is
        /// zero or negative it returns 0, which also avoids dividing by zero.
        /// </summary>
        private decimal CalcPercentOfInv(int excludedItemCount, int totalItemCount)
        {
            if (totalItemCount > 0 && excludedItemCount > 0)
                return Decimal.Divide(excludedItemCount, totalItemCount);
            else
                return 0;
        }
        #endregion

        #endregion

    }
}
