/*
 * Builds the document timeline report for a case over a date window. StartDate and EndDate are
 * public fields that callers may set before GetData. GetData first puts them in order, then passes
 * them to the case's inventory report model, and copies each returned record into one six-column
 * table. ResetDateRanges restores the wide default window.
 */
#region Using directives
using IXVARO.Eda.Models;
using System;

using IXVARO.EdaData.Inventory;
using System.Data;
#endregion

namespace IXVARO.Eda.Reports.DataDefinitions
{
	public class DocumentTimelineData : Report
	{
		#region Private methods
		/// <summary>
		/// Validates the date range is correct if not reverses the dates.
		/// </summary>
		private void ValidateDateRange()
		{
			// This runs only when the start is later than the end. The dates are swapped and their
			// time parts rebuilt so the window covers whole days. For example, a start on day 10
			// at 14:00 and an end on day 1 at 09:00 become a start on day 1 at 00:00 and an end on
			// day 10 at 23:59:59.
			if (DateTime.Compare(this.StartDate, this.EndDate) > 0)
			{
				DateTime dtStart;
				dtStart = Convert.ToDateTime(this.StartDate.ToShortDateString());
				this.StartDate = Convert.ToDateTime(this.EndDate.ToShortDateString());
				this.EndDate = dtStart.AddDays(1).AddSeconds(-1);
			}
		}
		#endregion

		#region Public Properties
		public DateTime EndDate = DateTime.MaxValue;
		public DateTime StartDate = new DateTime(1900, 1, 1);

		#endregion

		#region Constructor
		public DocumentTimelineData(IEdaCase parentCase)
		{
			this.ReportID = ReportIDs.DocumentTimeline;
			this.Name = "Document Timeline";
			this.Description = "Summarize the timeline of the documents in the current case.";
			this.Category = ReportCategories.Custodians;
			this.Icon = ReportIconNames.filetypes;
			this.IsFooterVisible = true;
			this.ParentCase = parentCase;
		}
		#endregion

		#region Public Methods
		public override DataSet GetData()
		{
			// This must come before the model call so the query receives an ordered window. The
			// reordered values stay in the fields after GetData returns.
			ValidateDateRange();

			var itemUnClustered = ParentCase.InventoryItemReportsModel.GetDocumentTimelineReportData(StartDate, EndDate);

			DataTable tmpTable = new DataTable("tempTable");
			tmpTable.Columns.Add("Name", typeof(string));
			tmpTable.Columns.Add("CustodianID", typeof(int));
			tmpTable.Columns.Add("DateYM", typeof(string));
			tmpTable.Columns.Add("EmailCount", typeof(int));
			tmpTable.Columns.Add("EDocumentCount", typeof(int));
			tmpTable.Columns.Add("TotalItems", typeof(int));
			foreach (var item in itemUnClustered)
			{
				DataRow dr = tmpTable.NewRow();
				dr["Name"] = item.Name;
				dr["CustodianID"] = item.CustodianID;
				dr["DateYM"] = item.DateYM;
				dr["EmailCount"] = item.EmailCount;
				dr["EDocumentCount"] = item.EDocumentCount;
				dr["TotalItems"] = item.TotalItems;
				tmpTable.Rows.Add(dr);
			}

			// Rows keep the order the model returns them in, and the result always holds this
			// single table, even when it has no rows.
			return new DataSet { Tables = { tmpTable } };
		}

		/// <summary>
		/// Resets date range to defaults.
		/// </summary>
		public void ResetDateRanges()
		{
			this.StartDate = new DateTime(1900, 1, 1);
			this.EndDate = DateTime.MaxValue;
		}
		#endregion
	}
}
