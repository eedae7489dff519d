/*
 * Describes the user audit log entry in the report catalogue. The constructor fills the inherited
 * Report metadata and ties the report to its case, and GetData returns a DataSet that holds no
 * tables.
 */
#region Using directives
using IXVARO.Eda.Models;

using IXVARO.EdaData.Inventory;
using System.Data;
#endregion

namespace IXVARO.Eda.Reports.DataDefinitions
{
    public class AuditLogData : Report
    {

        #region Constructor
        public AuditLogData(IEdaCase parentCase)
        {
            this.ReportID = ReportIDs.AuditLog;
            this.Name = "User Audit Log";
            this.Description = "Generates a text based log file containing a list of qualified actions performed by users in the case.";
            this.Category = ReportCategories.Filters;
            this.Icon = ReportIconNames.filters;
            this.IsFooterVisible = false;
            // IsLogReport true with IsFooterVisible false is the same pairing the export exclusion
            // and inclusion logs use. ParentCase is stored even though this class's own GetData
            // never reads it.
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
            // Overriding here bypasses the SQL path in Report.GetData, so SimpleSQL and
            // ParentCase.Connector are never touched, and callers receive zero tables.
            return new DataSet();
        }

        private DataSet GetTestData()
        {
            DataSet ds = new DataSet();


            DataTable exceptionType = new DataTable("tblExportExclusionLog");
            exceptionType.Columns.Add("Custodian", typeof(string));
            exceptionType.Columns.Add("Folder", typeof(string));
            exceptionType.Columns.Add("Filename", typeof(string));

            for (int i = 0; i < 10000000; i++)
            {
                exceptionType.Rows.Add("StringA", "StringB", "StringC");
            }

            ds.Tables.Add(exceptionType);

            return ds;

        }

        #endregion
    }
}
