/*
 * Builds a three-table DataSet for the export report: a one-row summary of inventory, filter and
 * export totals, item counts for each tag in one export, and a breakdown for each custodian in
 * that export. GetData first settles which export to report on. It then reads the summary figures
 * from the case's models and builds the tag rows from the tagging model. For the custodian rows it
 * runs three private SQL helpers through the QueryExecutor made in the constructor. GetData and
 * the helpers share the stopwatch field, and every LogInfo call restarts it, so each debug line
 * shows the time spent since the previous marker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.Eda.Util;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    public class ExportReportData : Report
    {
        /// <summary>
        /// Built once from the case database in the constructor; every SQL helper below sends its
        /// query through it.
        /// </summary>
        private readonly QueryExecutor Qex;

        /// <summary>
        /// GetData replaces a null value with the case's active export and keeps that choice, so
        /// later calls report on the same export.
        /// </summary>
        public Export SelectedExport { get; set; }
        private Models.Tagging.IEdaTaggingModel Tags { get => ParentCase.TaggingModel; }
        private Export ActiveExport { get => ParentCase.ExportModel.GetActiveExport(); }
        /// <summary>
        /// Starts empty and is only set by GetData for tagged PDF set exports, to the export name
        /// the export model returns for the selected export's Pid.
        /// </summary>
        public string SelectedExportParentName { get; private set; }

        /// <summary>
        /// Shared timer: GetData swaps in a freshly started stopwatch, and the helpers it calls log
        /// against the same instance.
        /// </summary>
        private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

        public FileSizeUnitsForReporting FileSizeUnits = FileSizeUnitsForReporting.Gigabytes;
        public ExportReportData(IEdaCase parentCase, Export selectedExport = null)
        {
            Qex = QueryStart.WithDatabase(parentCase.UnderlyingDb);
            ReportID = ReportIDs.ExportReport;
            Name = "Export Report";
            Description = "Summarizes the documents included in the selected export.";
            Category = ReportCategories.General;
            Icon = ReportIconNames.box;
            IsFooterVisible = false;
            ParentCase = parentCase;
            SelectedExport = selectedExport;
            SelectedExportParentName = "";
        }

        /// <summary>
        /// Writes one fixed-width debug line: the marker padded to 40 characters, the elapsed time
        /// padded to 10 (blank when no stopwatch is passed), and the process's private memory in
        /// megabytes padded to 10. Passing a stopwatch also restarts it, so markers reached 0.5 s
        /// and 1.2 s after the start log 0.5 s and then 0.7 s.
        /// </summary>
        private void LogInfo(string marker, System.Diagnostics.Stopwatch elapsed)
        {
            var workingSet = System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64;
            if (workingSet > 0)
            {
                // Bytes to megabytes: 524,288,000 bytes logs as 500.
                workingSet = workingSet / 1048576;
            }
            Log.Debug(marker.PadRight(40) + (elapsed == null ? "".PadLeft(10) : elapsed.Elapsed.ToString().PadLeft(10)) + workingSet.ToString().PadLeft(10));
            if (elapsed != null)
            {
                elapsed.Restart();
            }
        }

        /// <summary>
        /// The tables are added as tblSummary, tblTags and tblDetails, in that order, and each ends
        /// up with at least one row because empty results get a placeholder row.
        /// </summary>
        public override DataSet GetData()
        {
            sw = System.Diagnostics.Stopwatch.StartNew();
            LogInfo("Starting Export Report Generation", sw);

            // Tag counts are refreshed on the tagging model before any table is built.
            this.Tags.UpdateTagCounts();
            LogInfo("Calculate Tag Counts", sw);

            // Holds a single row: the case name followed by count and size pairs, where Count
            // columns hold item numbers and Size columns hold summed sizes.
            var summaryTable = new DataTable("tblSummary");
            summaryTable.Columns.Add("IXVAROCaseName", typeof(string));
            summaryTable.Columns.Add("TotalCount", typeof(long));
            summaryTable.Columns.Add("TotalSize", typeof(long));
            summaryTable.Columns.Add("FilteredCount", typeof(long));
            summaryTable.Columns.Add("FilteredSize", typeof(long));
            summaryTable.Columns.Add("TotalExportCount", typeof(long));
            summaryTable.Columns.Add("TotalExportSize", typeof(long));
            summaryTable.Columns.Add("PendingTopLevelCount", typeof(long));
            summaryTable.Columns.Add("PendingTopLevelSize", typeof(long));
            summaryTable.Columns.Add("PendingFamilyCount", typeof(long));
            summaryTable.Columns.Add("PendingFamilySize", typeof(long));
            summaryTable.Columns.Add("ExportedTopLevelCount", typeof(long));
            summaryTable.Columns.Add("ExportedTopLevelSize", typeof(long));
            summaryTable.Columns.Add("ExportedFamilyCount", typeof(long));
            summaryTable.Columns.Add("ExportedFamilySize", typeof(long));
            summaryTable.Columns.Add("ExportErrorCount", typeof(long));
            summaryTable.Columns.Add("ExportErrorSize", typeof(long));

            var inventoryCount = 0;
            var summaryRow = summaryTable.NewRow();
            var ixvaroCaseName = "<Default IXVARO Case>";

            // Every export query below uses this export's ID, so the fallback must happen before
            // the config is read.
            this.SelectedExport = this.SelectedExport ?? this.ActiveExport;
            var exportConfig = this.SelectedExport.GetExportConfig();

            // Only the case name column depends on the export type. Tagged PDF sets record the
            // parent export name instead, image rendition and load file exports use the configured
            // case name when it is not blank, and other types keep the placeholder.
            if (this.SelectedExport.Type == ExportType.TaggedPdfSet)
            {
                this.SelectedExportParentName = ParentCase.ExportModel.GetParentExportName(this.SelectedExport.Pid);
            }
            else if (this.SelectedExport.Type == IXVARO.EdaData.ExportType.ImageRendition || this.SelectedExport.Type == IXVARO.EdaData.ExportType.LoadFile)
            {
                if (!string.IsNullOrWhiteSpace(exportConfig.IxvaroCaseName)) { ixvaroCaseName = exportConfig.IxvaroCaseName; }
            }
            summaryRow["IXVAROCaseName"] = ixvaroCaseName;

            var exportItemsModel = this.ParentCase.ExportItemsModel;
            // The count goes into the row and into inventoryCount; that variable then decides
            // between querying real figures and writing zeros.
            summaryRow["TotalCount"] = inventoryCount = ParentCase.InventoryItemReportsModel.GetCountOfInventoryItemsExcludingContainers();
            LogInfo("Get Inventory Count", sw);
            // With no inventory items, the else branch writes zero to every numeric column instead
            // of querying, so the summary row still exists.
            if (inventoryCount > 0)
            {
                summaryRow["TotalSize"] = ParentCase.InventoryItemReportsModel.GeTotalSizeOfInventoryItemsExcludingContainers();
                LogInfo("Get Inventory Size", sw);
                // The filtered figures come from the filter model's family totals and are not
                // limited to the export.
                summaryRow["FilteredCount"] = this.ParentCase.FiltersModel.Filters.ItemsIncludedFamilyCount;
                summaryRow["FilteredSize"] = this.ParentCase.FiltersModel.Filters.ItemsIncludedFamilySize;
                summaryRow["TotalExportCount"] = exportItemsModel.GetItemsCount(this.SelectedExport.ID, IsExportedStatus.Queued, false, false);
                summaryRow["TotalExportSize"] = exportItemsModel.GetItemsSize(this.SelectedExport.ID, IsExportedStatus.Queued, false, false);

                // The flag pairs follow the ones GetItemsByCustodian gets for the same columns:
                // (false, true) for top-level, (false, false) for family and (true, false) for
                // errors.
                var pending = exportItemsModel.GetItemsCount(this.SelectedExport.ID, IsExportedStatus.NotExported, false, true);
                var pendingSize = exportItemsModel.GetItemsSize(this.SelectedExport.ID, IsExportedStatus.NotExported, false, true);
                summaryRow["PendingTopLevelCount"] = pending;
                summaryRow["PendingTopLevelSize"] = pendingSize;
                // When the export config leaves out attachments, the family figures reuse the
                // top-level numbers and skip two queries, so both column pairs match.
                summaryRow["PendingFamilyCount"] = exportConfig.IncludeAttachments ? exportItemsModel.GetItemsCount(this.SelectedExport.ID, IsExportedStatus.NotExported, false, false) : pending;
                summaryRow["PendingFamilySize"] = exportConfig.IncludeAttachments ? exportItemsModel.GetItemsSize(this.SelectedExport.ID, IsExportedStatus.NotExported, false, false) : pendingSize;

                // The pending and pendingSize variables are reused here for the exported figures,
                // and below for the error figures.
                pending = exportItemsModel.GetItemsCount(this.SelectedExport.ID, IsExportedStatus.Exported, false, true);
                pendingSize = exportItemsModel.GetItemsSize(this.SelectedExport.ID, IsExportedStatus.Exported, false, true);
                summaryRow["ExportedTopLevelCount"] = pending;
                summaryRow["ExportedTopLevelSize"] = pendingSize;
                summaryRow["ExportedFamilyCount"] = exportConfig.IncludeAttachments ? exportItemsModel.GetItemsCount(this.SelectedExport.ID, IsExportedStatus.Exported, false, false) : pending;
                summaryRow["ExportedFamilySize"] = exportConfig.IncludeAttachments ? exportItemsModel.GetItemsSize(this.SelectedExport.ID, IsExportedStatus.Exported, false, false) : pendingSize;

                // The error figures do not depend on IncludeAttachments and are never narrowed to
                // top-level items.
                pending = exportItemsModel.GetItemsCount(this.SelectedExport.ID, IsExportedStatus.Exported, true, false);
                pendingSize = exportItemsModel.GetItemsSize(this.SelectedExport.ID, IsExportedStatus.Exported, true, false);
                summaryRow["ExportErrorCount"] = pending;
                summaryRow["ExportErrorSize"] = pendingSize;

                summaryTable.Rows.Add(summaryRow);
            }
            else
            {
                summaryRow["TotalSize"] = 0;
                summaryRow["FilteredCount"] = 0;
                summaryRow["FilteredSize"] = 0;
                summaryRow["TotalExportCount"] = 0;
                summaryRow["TotalExportSize"] = 0;
                summaryRow["PendingTopLevelCount"] = 0;
                summaryRow["PendingTopLevelSize"] = 0;
                summaryRow["PendingFamilyCount"] = 0;
                summaryRow["PendingFamilySize"] = 0;
                summaryRow["ExportedTopLevelCount"] = 0;
                summaryRow["ExportedTopLevelSize"] = 0;
                summaryRow["ExportedFamilyCount"] = 0;
                summaryRow["ExportedFamilySize"] = 0;
                summaryRow["ExportErrorCount"] = 0;
                summaryRow["ExportErrorSize"] = 0;

                summaryTable.Rows.Add(summaryRow);
            }
            LogInfo("Populate Summary Table", sw);


            // One row per distinct tag in the export, in the name order the tagging model returns.
            // TagCount counts tagged items that remain after exclusions, and TagFamilyCount comes
            // from the family size helper.
            var tagsTable = new DataTable("tblTags");
            tagsTable.Columns.Add("TagName", typeof(string));
            tagsTable.Columns.Add("TagCount", typeof(long));
            tagsTable.Columns.Add("TagFamilyCount", typeof(long));

            // get and prepare tags
            ICollection<Tag> tags = this.ParentCase.TaggingModel.GetDistinctTagsForExportOrderByName(this.SelectedExport.ID);
            var inventoryItemTags = this.ParentCase.TaggingModel.GetInventoryItemTagsForExport(this.SelectedExport.ID).ToList();

            // remove ignored tags
            var tagsToRemove = inventoryItemTags.Where(i => exportConfig.ExcludedTagIds.Contains(i.TagID)).ToList();
            // An item with several excluded tags is removed on the first pass, and later RemoveAll
            // calls for it match nothing.
            foreach (var tag in tagsToRemove) { inventoryItemTags.RemoveAll(i => i.InventoryItemID == tag.InventoryItemID); }

            // populate tag data
            var familySizeHelper = new IXVARO.Eda.Util.InventoryFileSizeHelper(this.ParentCase);
            // The tag list is not filtered by the exclusions, so a tag whose items were all
            // removed still gets a row with zero counts.
            foreach (var tag in tags)
            {
                // A deferred query, so Count and GetFamilyCount each evaluate it again against the
                // filtered list.
                var tagInventoryPIDs = inventoryItemTags.Where(item => item.TagID == tag.ID).Select(item => item.InventoryItemID);
                var tagRow = tagsTable.NewRow();
                tagRow["TagName"] = tag.Name;
                tagRow["TagCount"] = tagInventoryPIDs.Count();
                tagRow["TagFamilyCount"] = familySizeHelper.GetFamilyCount(tagInventoryPIDs);
                tagsTable.Rows.Add(tagRow);
            }

            // add message if no tags case
            if (tagsTable.Rows.Count == 0)
            {
                var tagRow = tagsTable.NewRow();
                tagRow["TagName"] = "<No Tags Defined>";
                tagRow["TagCount"] = 0;
                tagRow["TagFamilyCount"] = 0;
                tagsTable.Rows.Add(tagRow);
            }
            LogInfo("Populate Tags Table", sw);

            // Columns match the summary table, except that CustodianName replaces the case name
            // and there is no total export pair.
            var detailsTable = new DataTable("tblDetails");
            detailsTable.Columns.Add("CustodianName", typeof(string));
            detailsTable.Columns.Add("TotalCount", typeof(long));
            detailsTable.Columns.Add("TotalSize", typeof(long));
            detailsTable.Columns.Add("FilteredCount", typeof(long));
            detailsTable.Columns.Add("FilteredSize", typeof(long));
            detailsTable.Columns.Add("PendingTopLevelCount", typeof(long));
            detailsTable.Columns.Add("PendingTopLevelSize", typeof(long));
            detailsTable.Columns.Add("PendingFamilyCount", typeof(long));
            detailsTable.Columns.Add("PendingFamilySize", typeof(long));
            detailsTable.Columns.Add("ExportedTopLevelCount", typeof(long));
            detailsTable.Columns.Add("ExportedTopLevelSize", typeof(long));
            detailsTable.Columns.Add("ExportedFamilyCount", typeof(long));
            detailsTable.Columns.Add("ExportedFamilySize", typeof(long));
            detailsTable.Columns.Add("ExportErrorCount", typeof(long));
            detailsTable.Columns.Add("ExportErrorSize", typeof(long));

            // All seven lookups run once, before the loop. Each returns one entry per custodian
            // name, and the rows below pick entries out of them by name.
            var inventoryCountByCustodian = this.GetItemsInSystemByCustodian();
            var filteredInventoryCountByCustodian = this.GetFilteredItemsInSystemByCustodian();
            var notInExportCountByCustodian = this.GetItemsByCustodian(IsExportedStatus.NotExported, this.SelectedExport.ID, false, true);
            var notInExportCountFamilyByCustodian = this.GetItemsByCustodian(IsExportedStatus.NotExported, this.SelectedExport.ID, false, false);
            var inExportWithoutErrorsCountByCustodian = this.GetItemsByCustodian(IsExportedStatus.Exported, this.SelectedExport.ID, false, true);
            var inExportWithoutErrorsCountFamilyByCustodian = this.GetItemsByCustodian(IsExportedStatus.Exported, this.SelectedExport.ID, false, false);
            var errorCountByCustodian = this.GetItemsByCustodian(IsExportedStatus.Exported, this.SelectedExport.ID, true, false);

            // Only custodians in the selected export get rows, although the inventory and filtered
            // figures cover every custodian in the case.
            var custodians = this.ParentCase.CustodianModel.GetCustodiansForExport(this.SelectedExport.ID);
            LogInfo("Get Custodians in Export", sw);

            foreach (var custodian in custodians)
            {
                var detailsRow = detailsTable.NewRow();
                detailsRow["CustodianName"] = custodian.Name;

                // Names are compared after ToLower, so the match ignores letter case. A custodian
                // missing from a list gets zeros through the null-conditional fallbacks below.
                var inventoryCountByCustodianStats = inventoryCountByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());
                var filteredInventoryCountByCustodianStats = filteredInventoryCountByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());
                var notInExportCountByCustodianStats = notInExportCountByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());
                var notInExportCountFamilyByCustodianStats = notInExportCountFamilyByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());
                var inExportWithoutErrorsCountByCustodianStats = inExportWithoutErrorsCountByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());
                var inExportWithoutErrorsCountFamilyByCustodianStats = inExportWithoutErrorsCountFamilyByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());
                var errorCountByCustodianStats = errorCountByCustodian.FirstOrDefault(x => x.CustodianName.ToLower() == custodian.Name.ToLower());

                detailsRow["TotalCount"] = inventoryCountByCustodianStats?.TotalCount ?? 0;
                detailsRow["TotalSize"] = inventoryCountByCustodianStats?.TotalSize ?? 0L;
                detailsRow["FilteredCount"] = filteredInventoryCountByCustodianStats?.FilteredCount ?? 0;
                detailsRow["FilteredSize"] = filteredInventoryCountByCustodianStats?.FilteredSize ?? 0L;

                // M and S hold the current top-level count and size. They are reused for the
                // pending, exported and error groups, and stand in for the family values when
                // attachments are excluded.
                var M = notInExportCountByCustodianStats?.Count ?? 0;
                var S = notInExportCountByCustodianStats?.Size ?? 0L;
                detailsRow["PendingTopLevelCount"] = M;
                detailsRow["PendingTopLevelSize"] = S;
                detailsRow["PendingFamilyCount"] = exportConfig.IncludeAttachments ? notInExportCountFamilyByCustodianStats?.Count ?? 0 : M;
                detailsRow["PendingFamilySize"] = exportConfig.IncludeAttachments ? notInExportCountFamilyByCustodianStats?.Size ?? 0L : S;

                M = inExportWithoutErrorsCountByCustodianStats?.Count ?? 0;
                S = inExportWithoutErrorsCountByCustodianStats?.Size ?? 0L;
                detailsRow["ExportedTopLevelCount"] = M;
                detailsRow["ExportedTopLevelSize"] = S;
                detailsRow["ExportedFamilyCount"] = exportConfig.IncludeAttachments ? inExportWithoutErrorsCountFamilyByCustodianStats?.Count ?? 0 : M;
                detailsRow["ExportedFamilySize"] = exportConfig.IncludeAttachments ? inExportWithoutErrorsCountFamilyByCustodianStats?.Size ?? 0L : S;

                M = errorCountByCustodianStats?.Count ?? 0;
                S = errorCountByCustodianStats?.Size ?? 0L;
                detailsRow["ExportErrorCount"] = M;
                detailsRow["ExportErrorSize"] = S;
                detailsTable.Rows.Add(detailsRow);
                // One log line per custodian, so the debug log shows how long each custodian row
                // took.
                LogInfo($"Custodian: {custodian.Name}", sw);
            }
            // When the export has no custodians, a single placeholder row with all zeros keeps the
            // table non-empty.
            if (detailsTable.Rows.Count == 0)
            {
                var detailsRow = detailsTable.NewRow();
                detailsRow["CustodianName"] = "<No Custodians Found>";
                detailsRow["TotalCount"] = 0;
                detailsRow["TotalSize"] = 0;
                detailsRow["FilteredCount"] = 0;
                detailsRow["FilteredSize"] = 0;
                detailsRow["PendingTopLevelCount"] = 0;
                detailsRow["PendingTopLevelSize"] = 0;
                detailsRow["PendingFamilyCount"] = 0;
                detailsRow["PendingFamilySize"] = 0;
                detailsRow["ExportedTopLevelCount"] = 0;
                detailsRow["ExportedTopLevelSize"] = 0;
                detailsRow["ExportedFamilyCount"] = 0;
                detailsRow["ExportedFamilySize"] = 0;
                detailsRow["ExportErrorCount"] = 0;
                detailsRow["ExportErrorSize"] = 0;
                detailsTable.Rows.Add(detailsRow);
            }

            // create dataset of data tables
            var exportReportDs = new DataSet();
            exportReportDs.Tables.Add(summaryTable);
            exportReportDs.Tables.Add(tagsTable);
            exportReportDs.Tables.Add(detailsTable);

            LogInfo("Done: Sending Data to Report", sw);
            return exportReportDs;
        }

        /// <summary>
        /// Row shapes for the three helper queries. Each parser reads columns by the aliases in its
        /// SQL, so renaming an alias means changing the matching reader call.
        /// </summary>
        private class ItemStatisticTotal
        {
            public string CustodianName { get; set; }
            public int TotalCount { get; set; }
            public long TotalSize { get; set; }
        }
        private class FilteredStatistic
        {
            public string CustodianName { get; set; }
            public int FilteredCount { get; set; }
            public long FilteredSize { get; set; }
        }
        private class Statistics
        {
            public string CustodianName { get; set; }
            public int Count { get; set; }
            public long Size { get; set; }
        }
        /// <summary>
        /// Counts every inventory item for each custodian name and sums their sizes, skipping
        /// ignored container file types. It covers the whole case, not just the export.
        /// </summary>
        private IList<ItemStatisticTotal> GetItemsInSystemByCustodian()
        {
            ItemStatisticTotal ParseItemStatisticTotal(System.Data.Common.DbDataReader r)
            {
                return new ItemStatisticTotal
                {
                    CustodianName = r.GetString("CustodianName"),
                    TotalCount = r.GetInt32("TotalCount"),
                    TotalSize = r.GetInt64("TotalSize")
                };
            };

            // The ignored container file types are joined into a comma-separated list and placed
            // inside NOT IN; for example, values 5 and 9 become NOT IN (5, 9).
            string filteredMediaTypes = string.Join(", ", this.ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);
            string commandText = $@"
SELECT Custodians.[Name] AS 'CustodianName', COUNT(0) AS 'TotalCount', SUM(InventoryItems.Size) AS 'TotalSize' 
FROM [dbo].[InventoryItems]
INNER JOIN [dbo].[Custodians] ON Custodians.[Id] = InventoryItems.[CustodianID]
WHERE InventoryItems.[FileType] NOT IN ({filteredMediaTypes})
GROUP BY Custodians.[Name]
ORDER BY Custodians.[Name]
";
            var result = Qex.ReturnsCollection(ParseItemStatisticTotal).WithText(commandText).Execute();
            LogInfo("GIISBC", sw);
            return result;
        }
        /// <summary>
        /// Sums the family count and family size of items marked IsFiltered = 1 for each custodian.
        /// A custodian with no filtered items is missing from the result and reads as zero in
        /// GetData.
        /// </summary>
        private IList<FilteredStatistic> GetFilteredItemsInSystemByCustodian()
        {
            FilteredStatistic ParseFilteredStatistic(System.Data.Common.DbDataReader r)
            {
                return new FilteredStatistic
                {
                    CustodianName = r.GetString("CustodianName"),
                    FilteredCount = r.GetInt32("FilteredCount"),
                    FilteredSize = r.GetInt64("FilteredSize")
                };
            };

            // COALESCE turns a NULL family count sum into 0.
            string commandText = @"
SELECT Custodians.[Name] AS 'CustodianName', COALESCE(SUM(InventoryItems.FamilyCount),0) AS 'FilteredCount', SUM(InventoryItems.FamilySize) AS 'FilteredSize' 
FROM [dbo].[InventoryItems]                
INNER JOIN [Custodians] ON Custodians.[Id] = InventoryItems.[CustodianID]
WHERE InventoryItems.IsFiltered = 1
GROUP BY Custodians.[Name]
ORDER BY Custodians.[Name]
";
            var result = Qex.ReturnsCollection(ParseFilteredStatistic).WithText(commandText).Execute();
            LogInfo("GFIISBC", sw);
            return result;
        }
        /// <summary>
        /// Builds one grouped query over export items joined to their inventory items and
        /// custodians. It is limited to the given export and IsExported status and returns a count
        /// and size for each custodian.
        /// </summary>
        private IList<Statistics> GetItemsByCustodian(IsExportedStatus status, int selectedExportId, bool exportedWithErrorsOnly, bool topLevelOnly)
        {
            Statistics ParseStatistics(System.Data.Common.DbDataReader r)
            {
                return new Statistics
                {
                    CustodianName = r.GetString("CustodianName"),
                    Count = r.GetInt32("Count"),
                    Size = r.GetInt64("Size")
                };
            };

            // Error rows sum the inventory size. Other rows prefer the export item's native file
            // size and fall back to the inventory size where that is NULL.
            string sizeColumn = exportedWithErrorsOnly ? "SUM(InventoryItems.Size)" : "SUM(ISNULL(ExportItems.NativeFileSize, InventoryItems.Size))";

            string statusCommandText = $@"SELECT Custodians.[Name] AS 'CustodianName', COUNT(0) AS 'Count', {sizeColumn} AS 'Size'
                FROM [ExportItems]
                INNER JOIN [InventoryItems] ON InventoryItems.[Id] = [ExportItems].InventoryItemID
                INNER JOIN [Custodians] ON Custodians.[Id] = InventoryItems.[CustodianID]
                WHERE [ExportItems].IsExported = {(int)status}";

            if (topLevelOnly)
            {
                // Top-level means the export item's inventory item is its own family head.
                statusCommandText += " AND [ExportItems].InventoryItemID = InventoryItems.[FamilyPid]";
            }

            string errorCommandText = string.Empty;
            // The ErrorCount filter only applies to the Exported status. For other statuses,
            // exportedWithErrorsOnly only changes which size column is summed.
            if (status == IsExportedStatus.Exported)
            {
                errorCommandText = exportedWithErrorsOnly ? " AND [ExportItems].ErrorCount > 0" : " AND [ExportItems].ErrorCount = 0";
            }

            string typeCommandText = $@" AND [ExportItems].ExportID = {selectedExportId} GROUP BY Custodians.[Name]
                ORDER BY Custodians.[Name]";

            // Trace: Exported with errorsOnly false and topLevelOnly true gives WHERE IsExported =
            // status AND InventoryItemID = FamilyPid AND ErrorCount = 0 AND ExportID = id, grouped
            // and ordered by custodian name.
            var result = Qex.ReturnsCollection(ParseStatistics).WithText($"{statusCommandText}{errorCommandText}{typeCommandText}").Execute();
            LogInfo($"GIISBC {selectedExportId}:{((int)status)}", sw);
            return result;
        }
    }
}
