/*
 * Builds the exception report for a case as a DataSet of two tables read from the case's
 * exceptions model: exceptionTypeSummary, with one row per summary record, and exceptionDetail,
 * with one row per detail record. Both model calls run before either table is built. When there
 * are no detail rows, one placeholder row is added so the detail table is never empty.
 */
#region using
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exceptions;
using System;
using System.Data;
#endregion

namespace IXVARO.Eda.Reports.DataDefinitions
{
	public class ExceptionReportData : Report
	{
		public ExceptionReportData(IEdaCase parentCase)
		{
			ReportID = ReportIDs.ExceptionReport;
			Name = "Exception Report";
			Description = "Display a report of any errors or other exceptions that may have been logged during the processing of the case.";
			Category = ReportCategories.General;
			Icon = ReportIconNames.reports;
			IsFooterVisible = false;
			ParentCase = parentCase;
		}

		public override DataSet GetData()
		{
			var exceptionSummary = ParentCase.ExceptionsModel.GetExceptionSummaryData();
			var exceptionDetail = ParentCase.ExceptionsModel.GetExceptionDetailData();

			DataSet ds = new DataSet();

			DataTable exceptionTypeSummary = new DataTable("exceptionTypeSummary");
			exceptionTypeSummary.Columns.Add("ExceptionType", typeof(string));
			exceptionTypeSummary.Columns.Add("ExceptionGroup", typeof(string));
			exceptionTypeSummary.Columns.Add("Description", typeof(string));
			// Count is a long here, while MessageCount in the detail table is an int. The DataRow
			// indexer converts each assigned model value to its column's type.
			exceptionTypeSummary.Columns.Add("Count", typeof(long));
			foreach (ExceptionTypeSummaryData exceptionType in exceptionSummary)
			{
				DataRow dr = exceptionTypeSummary.NewRow();
				dr["ExceptionType"] = exceptionType.ExceptionType;
				dr["ExceptionGroup"] = exceptionType.ExceptionGroup;
				dr["Description"] = exceptionType.Description;
				dr["Count"] = exceptionType.Count;
				exceptionTypeSummary.Rows.Add(dr);
			}
			ds.Tables.Add(exceptionTypeSummary);

			// The emptiness check below looks this table up by the name exceptionDetail, not
			// through this variable, so the name must stay in step with that check.
			DataTable exceptionTypeDetail = new DataTable("exceptionDetail");
			exceptionTypeDetail.Columns.Add("ExceptionType", typeof(string));
			exceptionTypeDetail.Columns.Add("ExceptionOrder", typeof(int));
			exceptionTypeDetail.Columns.Add("Message", typeof(string));
			exceptionTypeDetail.Columns.Add("MessageDetails", typeof(string));
			exceptionTypeDetail.Columns.Add("MessageCount", typeof(int));
			foreach (ExceptionDetailData exceptionType in exceptionDetail)
			{
				DataRow dr = exceptionTypeDetail.NewRow();
				dr["ExceptionType"] = exceptionType.ExceptionType;
				dr["ExceptionOrder"] = exceptionType.ExceptionOrder;
				dr["Message"] = exceptionType.Message;
				dr["MessageDetails"] = exceptionType.MessageDetails;
				dr["MessageCount"] = exceptionType.MessageCount;

				exceptionTypeDetail.Rows.Add(dr);
			}
			ds.Tables.Add(exceptionTypeDetail);

			// Only the detail table gets a placeholder. An empty summary table is returned with
			// zero rows.
			if (ds.Tables["exceptionDetail"].Rows.Count == 0)
			{
				//add this data to no rows the same table so that the report already defined will show the content
				DataRow dr = ds.Tables["exceptionDetail"].NewRow();
				dr["Message"] = "<No Exceptions Found>";
				// ExceptionType is a string column, so 0 is stored as the text "0".
				// ExceptionOrder, MessageDetails and MessageCount stay DBNull in this row.
				dr["ExceptionType"] = 0;
				ds.Tables["exceptionDetail"].Rows.Add(dr);
			}

			return ds;
		}
	}
}
