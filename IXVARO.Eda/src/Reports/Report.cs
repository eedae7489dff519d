#region Using directives

using IXVARO.Eda.Models;
using System.Data;
using Microsoft.Data.SqlClient;

#endregion

namespace IXVARO.Eda.Reports
{
	/// <summary>
	/// Report
	/// </summary>
	public class Report
	{
		#region Public Properties
		/// <summary>
		/// Holds the Report ID, mandatory field.
		/// </summary>
		public ReportIDs ReportID { get; set; }

		/// <summary>
		/// Name of the Report
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Description of the Report
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Displays or Hides Folder footer.
		/// </summary>
		public bool IsFooterVisible { get; set; }

		/// <summary>
		/// Represents weather the report is log based.
		/// </summary>
		public bool IsLogReport { get; set; }

		/// <summary>
		/// Holds the value of the Report Category, mandatory field.
		/// </summary>
		public ReportCategories Category { get; set; }

		/// <summary>
		/// Icon name to be used with this report
		/// </summary>
		public ReportIconNames Icon { get; set; }

		/// <summary>
		/// SimpleReport
		/// </summary>
		public string SimpleSQL { get; set; }

		/// <summary>
		/// Must be set before GetData, which takes its connection string from this case.
		/// </summary>
		public IEdaCase ParentCase { get; set; }
		#endregion

		#region Public properties
		/// <summary>
		/// Subreports for the Report
		/// </summary>
		public Report[] SubReports
		{
			get
			{
				return _subReports;
			}
		}
		#endregion
		#region Private field
		Report[] _subReports;
		#endregion

		#region Public methods
		/// <summary>
		/// Gets the Case Report Data. 
		/// </summary>
		/// <returns>DataSet.</returns>
		public virtual DataSet GetData()
		{
			DataTable dt = new DataTable("tempTable");

			// The connection is never opened here; SqlDataAdapter.Fill opens it and closes it
			// again.
			SqlConnection conn = new SqlConnection(ParentCase.Connector.GenerateConnectionString(false, 5));

			SqlDataAdapter da = new SqlDataAdapter(new SqlCommand(this.SimpleSQL, conn));
			da.Fill(dt);

			// Returns a single-table DataSet whose table is named "tempTable".
			return new DataSet { Tables = { dt } };
		}
		/// <summary>
		/// No Description Text Default Value.
		/// </summary>
		public string NoDescText = "<No Description>";
		#endregion
	}
}
