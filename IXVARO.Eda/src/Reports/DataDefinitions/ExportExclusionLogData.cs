/*
 * Registers the export exclusion log in the report catalogue. The constructor sets the shared
 * Report metadata, marks it as a log report without a footer, and links it to its case. GetData
 * returns an empty DataSet with no tables, in place of the SQL-based default in Report.
 */
#region Using directives
using IXVARO.Eda.Models;

using IXVARO.EdaData.Inventory;
using System.Data;
#endregion

namespace IXVARO.Eda.Reports.DataDefinitions
{
    public class ExportExclusionLogData : Report
    {
        #region Constructor
        public ExportExclusionLogData(IEdaCase parentCase)
        {
            this.ReportID = ReportIDs.ExportExclusionLog;
            this.Name = "Export Exclusion Log";
            this.Description = "Generates a text based log file containing a list of all documents not included in the active export profile.";
            this.Category = ReportCategories.Filters;
            this.Icon = ReportIconNames.filters;
            this.IsFooterVisible = false;
            this.IsLogReport = true;
            this.ParentCase = parentCase;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the Cases Report Data 
        /// </summary>
        /// <returns>DataSet.</returns>
        public override DataSet GetData()
        {
            // This override returns before any query runs, so SimpleSQL is never read for this
            // report and the case's connector is not used.
            return new DataSet();
        }

        private DataSet GetTestData()
        {
            DataSet ds = new DataSet();


            DataTable dt = new DataTable("tblExportExclusionLog");
            dt.Columns.Add("Custodian", typeof(string));
            dt.Columns.Add("Folder", typeof(string));
            dt.Columns.Add("Filename", typeof(string));

            for (int i = 0; i < 10000000; i++)
            {
                dt.Rows.Add("StringA", "StringB", "StringC");
            }

            ds.Tables.Add(dt);

            return ds;

        }
        #endregion
    }
}
