/*
 * Builds a two-table DataSet for the report. The first table, "tblBody", holds up to 25 inventory
 * file types ranked by item count, each with a total size, a date range and a description from the
 * file identification provider. The second table holds the item count and total size across every
 * file type. Both queries leave out the case's ignored container file types.
 */
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Reports.DataDefinitions
{
	public class Top25FileTypesData : Report
	{
		public FileSizeUnitsForReporting FileSizeUnits = FileSizeUnitsForReporting.Gigabytes;

		public Top25FileTypesData(IEdaCase parentCase)
		{
			ReportID = ReportIDs.Top25FileTypes;
			Name = "Top 25 File Types";
			Description = "Summarize the documents in the current case by the top 25 file types. This report includes the total number of documents by file type and the total file size of each file type.";
			Category = ReportCategories.Files;
			Icon = ReportIconNames.filetypes;
			IsFooterVisible = true;
			ParentCase = parentCase;
		}

		public override DataSet GetData()
		{
			var bodyTable = new DataTable("tblBody");

			var totalsTable = new DataTable("tblTotals");

			var dataSet = new DataSet();

			var con = new SqlConnection(ParentCase.Connector.GenerateConnectionString(false, 5));

			// The ignored type ids are joined into the text of the SQL NOT IN list, so ids 3 and 7
			// become "3, 7".
			var exclusions = string.Join(", ", ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);

			var cmd = new SqlCommand($"SELECT Top 25 InventoryItems.[FileType],\r\n                      Count(1) as CountOfID, Sum(ISNull(InventoryItems.[Size],0)) as SumFileSize, \r\n                      Min(InventoryItems.[DateFilterLowerBound]) as MinDate, Max(InventoryItems.[DateFilterUpperBound]) as MaxDate\r\n                      FROM InventoryItems{" WHERE InventoryItems.[FileType] NOT IN ("}{exclusions}{") Group by InventoryItems.[FileType] Order By CountOfID DESC"}", con)
			{
				CommandTimeout = ParentCase.Properties.LongCommandTimeout
			};

			var adapter = new SqlDataAdapter(cmd);

			// Fill opens the closed connection itself and closes it again when it is done.
			adapter.Fill(bodyTable);

			bodyTable.Columns.Add("Description", typeof(string));

			// With no rows, a placeholder row with only Description set keeps the report from
			// showing an empty body.
			if (bodyTable.Rows.Count == 0)
			{
				var row = bodyTable.NewRow();

				row["Description"] = "<No Records Found>";

				bodyTable.Rows.Add(row);
			}
			else
			{
				var provider = FileIdentificationFactory.CreateFileIdentificationProvider();

				foreach (DataRow row in bodyTable.Rows)
				{

					// The cast requires the FileType column to come back as an int.
					var result = provider.IdentifyFileType((Int32)row["FileType"]);

					row["Description"] = result.FileTypeDescription;

					row.AcceptChanges();
				}
			}

			dataSet.Tables.Add(bodyTable);

			cmd.Connection.Close();

			var totalsCommand = "SELECT Count(1) as CountOfID, Sum(ISNull(InventoryItems.[Size],0)) as SumFileSize FROM InventoryItems";

			totalsCommand += " WHERE InventoryItems.[FileType] NOT IN (" + exclusions + ")";

			cmd.CommandText = totalsCommand;

			// The same command object is reused with the totals query, so the connection is opened
			// here and the finally block closes it.
			cmd.Connection.Open();

			try
			{
				adapter.SelectCommand = cmd;

				adapter.Fill(totalsTable);
			}
			finally
			{
				cmd.Connection.Close();
			}

			dataSet.Tables.Add(totalsTable);

			return dataSet;
		}
	}
}
