/*
 * Lists inventory file types with their item count, total size (a missing size counts as 0) and
 * earliest and latest date bounds, skipping ignored container types. After the SqlDataAdapter
 * fills the table, each row gets a Description from the file identification provider. A DataView
 * then sorts the table by SortField and SortOrder into the returned copy. With no rows, a single
 * placeholder row is returned unsorted.
 */
using IXVARO.Eda.Models;
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Reports.DataDefinitions
{
    public class FileTypeSummaryData: Report
    {
        public sortField SortField;
        public sortOrder SortOrder;
        /// <summary>
        /// Turns the sort order into the keyword used in GetData's DataView sort expression; a
        /// value outside the two cases gives an empty string.
        /// </summary>
        public string GetSortOrderForSQL(sortOrder item)
        {
            string result = string.Empty;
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
        /// Maps to result column names: Description is added after the query, while CountOfID and
        /// SumFileSize are aliases in the SQL.
        /// </summary>
        public string GetSortFieldForSQL(sortField item)
        {
            string result = string.Empty;
            switch (item)
            {
                case sortField.Description:
                    result = "Description";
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
        public FileSizeUnitsForReporting FileSizeUnits = FileSizeUnitsForReporting.Gigabytes;
        public FileTypeSummaryData(IEdaCase parentCase)
        {
            ReportID = ReportIDs.FileTypeSummary;
            Name = "File Type Summary";
            Description = "Summarize documents in the current case by file type. This report includes the total number of documents by file type and the total file size of each file type.";
            Category = ReportCategories.Files;
            Icon = ReportIconNames.filetypes;
            IsFooterVisible = true;
            ParentCase = parentCase;
        }


        public enum sortField
        {
            Description,
            [System.ComponentModel.Description("File Count")]FileCount,
            [System.ComponentModel.Description("File Size")]FileSize
        }
        public enum sortOrder
        {
            Ascending,
            Descending
        }

       
        public override DataSet GetData()
        {
            // sort each of the results below
            var summaryTable = new DataTable("tempTable");

            var conn = new SqlConnection(ParentCase.Connector.GenerateConnectionString(false));

            string filteredMediaTypes = string.Join(", ", this.ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);

            var cmd = new SqlCommand($@"SELECT InventoryItems.[FileType],
             Count(1) as CountOfID, Sum(ISNull(InventoryItems.[Size],0)) as SumFileSize, 
             Min(InventoryItems.[DateFilterLowerBound]) as MinDate, Max(InventoryItems.[DateFilterUpperBound]) as MaxDate
             FROM InventoryItems WHERE InventoryItems.[FileType] NOT IN ({filteredMediaTypes}) Group by InventoryItems.[FileType]", conn);
            // Uses the case's long command timeout, since the query groups over the whole
            // InventoryItems table.
            cmd.CommandTimeout = ParentCase.Properties.LongCommandTimeout;
            var sda = new SqlDataAdapter(cmd);
            sda.Fill(summaryTable);

            
            // add description field to temp report
            summaryTable.Columns.Add("Description", typeof(string));

            var bindresults = new DataSet();

            // Only Description is set on the placeholder row; every other column stays DBNull.
            if (summaryTable.Rows.Count == 0)
            {
                var row = summaryTable.NewRow();
                row["Description"] = "<No Records Found>";
                summaryTable.Rows.Add(row);

                bindresults.Tables.Add(summaryTable);
            }
            else
            {       // for each file type, resolve description 
                IFileIdentificationProvider fileIdentifier = FileIdentificationFactory.CreateFileIdentificationProvider();


                foreach (DataRow dr in summaryTable.Rows)
                {
                    // The FileType column must hold an int for this cast to succeed.
                    var fileType = fileIdentifier.IdentifyFileType((int)dr["FileType"]);
                    dr["Description"] = fileType.FileTypeDescription;
                    // Commits the edit so the row reads as unchanged.
                    dr.AcceptChanges();
                }

                DataView dataView = new DataView(summaryTable);
                // For example, FileSize with Descending gives the sort expression "SumFileSize
                // DESC".
                dataView.Sort = string.Format("{0} {1}", GetSortFieldForSQL(this.SortField), GetSortOrderForSQL(this.SortOrder));
                bindresults.Tables.Add(dataView.ToTable());
            }
            return bindresults;
        }
    }
}
