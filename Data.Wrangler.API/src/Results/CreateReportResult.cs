using System.Collections.Generic;
using System.Linq;
using Data.Wrangler.API.Results.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The report files a report call wrote.
	/// </summary>
	public class CreateReportResult : BaseResult
	{
		public CreateReportResult()
		{
			Reports = new List<ReportData>();
		}

		/// <summary>
		/// Computed from Reports on every read, so it always equals the number of entries added
		/// through AddReportData.
		/// </summary>
		public int NumberOfFilesCreated => Reports.Count;

		public IList<ReportData> Reports { get; }

		public void AddReportData(string fullReportPath, long fileSize, bool overwritten)
		{
			Reports.Add(new ReportData(fullReportPath, fileSize, overwritten));
		}

		public IList<string> GetReportFilesFullPaths()
		{
			return Reports.Select(r => r.FullFilePath).ToList();
		}
	}
}
