/*
 * Lists the case's inventory items that the filters exclude, one row per item with its ID,
 * custodian, full path and file name, in a single FilteredDocuments table. The constructor only
 * sets report metadata and the case, and GetData does the lookup through the case's models.
 */
using System.Data;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    public class FilteredDocumentsData : Report
    {
        public FilteredDocumentsData(IEdaCase parentCase)
        {
            ReportID = ReportIDs.FilteredDocuments;
            Name = "Filtered Documents";
            Description = "Summarize the effects of the current filter settings on the case by displaying the total number of included and excluded items per filter as well as a summary of the net result of the filters on the case as a whole.";
            Category = ReportCategories.Filters;
            Icon = ReportIconNames.filters;
            IsFooterVisible = true;
            IsLogReport = true;

            ParentCase = parentCase;
        }

        /// <summary>
        /// Fetches the IDs of items whose filter state is Excluded, asks the reports model for
        /// their details, and copies each record into a row in the order the model returns them.
        /// </summary>
        public override DataSet GetData()
        {
            var ids = ParentCase.InventoryItemModel.GetInventoryIdsWithFilterState(EdaData.InventoryItemFilterState.Excluded, false);
            var response = ParentCase.InventoryItemReportsModel.GetFilteredDocumentReportData(ids);

            var tblFilteredDocs = new DataTable("FilteredDocuments");

            tblFilteredDocs.Columns.Add("ID", typeof(int));
            tblFilteredDocs.Columns.Add("Custodian", typeof(string));
            tblFilteredDocs.Columns.Add("Path", typeof(string));
            tblFilteredDocs.Columns.Add("Filename", typeof(string));

            foreach (var reportData in response)
            {
                var dr = tblFilteredDocs.NewRow();
                dr["ID"] = reportData.Id;
                dr["Custodian"] = reportData.Custodian;
                dr["Path"] = reportData.FullPath;
                dr["Filename"] = reportData.Filename;
                tblFilteredDocs.Rows.Add(dr);
            }

            var dataSetResults = new DataSet();
            dataSetResults.Tables.Add(tblFilteredDocs);

            return dataSetResults;
        }
    }
}
