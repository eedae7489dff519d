using System.Data;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Inventory;
using IXVARO.Eda.Util;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    /// <summary>
    /// This is the report item that summarizes the results of language identification.
    /// </summary>
    public class LanguageIDSummaryData : Report
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageIDSummaryData"/> class.
        /// </summary>
        /// <param name="parentCase">The case.</param>
        public LanguageIDSummaryData(IEdaCase parentCase)
        {
            this.ReportID = ReportIDs.LanguageIDSummary;
            this.Name = "Language Identification Summary";
            this.Description = "Summarize the language identification results of the documents in the current case.";
            this.Category = ReportCategories.Files;
            this.Icon = ReportIconNames.filetypes;
            this.IsFooterVisible = true;
            this.ParentCase = parentCase;
        }

        /// <summary>
        /// Dataset that is passed in as the datasource to the report.
        /// </summary>
        public override DataSet GetData()
        {
            DataSet ret = new DataSet();

            // This table always holds exactly one row, carrying the overall item count.
            var dtCounts = new DataTable("tblData");
            dtCounts.Columns.Add("AllItemsCount", typeof(long));
            // The total comes from the inventory and excludes containers, so it need not equal the
            // sum of the per-language counts below.
            long allItemsCount = this.ParentCase.InventoryItemReportsModel.GetCountOfInventoryItemsExcludingContainers(true);
            dtCounts.Rows.Add(allItemsCount);
            ret.Tables.Add(dtCounts);

            var dtData = new DataTable("LanguageStatistics");
            dtData.Columns.Add("LanguageName", typeof(string));
            dtData.Columns.Add("ItemCount", typeof(int));

            foreach (LanguageStatistic rec in this.ParentCase.InventoryItemLanguageModel.GetLanguageStatistics())
            {
                var row = dtData.NewRow();
                row["LanguageName"] = GetLanguageName(rec.LanguageID);
                row["ItemCount"] = rec.ItemCount;
                dtData.Rows.Add(row);
            }

            // The report always gets at least one language row. With no statistics, a single
            // placeholder row with a count of 0 stands in, and it needs no sorting.
            if (dtData.Rows.Count == 0)
            {
                //no identifications were found
                var row = dtData.NewRow();
                row["LanguageName"] = "<No Identified Languages Found>";
                row["ItemCount"] = 0;
                dtData.Rows.Add(row);
                ret.Tables.Add(dtData);
            }
            else
            {
                // Rows are sorted by language name, not by ID, because the names are resolved from
                // IDs in the loop above.
                DataView v = new DataView(dtData);
                v.Sort = string.Format("{0} {1}", "LanguageName", "ASC");

                // Only the sorted copy is added to the data set, never dtData itself.
                ret.Tables.Add(v.ToTable());
            }

            return ret;
        }

        /// <summary>
        /// Gets the name of the language.
        /// </summary>
        /// <param name="languageId">The language id.</param>
        /// <returns></returns>
        private static string GetLanguageName(int languageId)
        {
            return IXVARO.Eda.Util.Dps.GetLanguageFromLanguageId(languageId);
        }
    }
}
