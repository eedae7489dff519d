#region Using directives
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.Eda.Reports.DataDefinitions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
#endregion

namespace IXVARO.Eda.Reports
{
	/// <summary>
	/// This class is to return all the reports which are part of Eda
	/// </summary>
	public class Reports
	{
		#region Member Variables

		/// <summary>
		/// Stays null when the parameterless constructor is used, and each report is then created
		/// with a null case.
		/// </summary>
		private IEdaCase _parentCase;
		private ObservableCollection<Report> _allReports;

		#endregion

		#region Public Properties

		/// <summary>
		/// Indicates if the current report is to display the logo in the header
		/// </summary>
		public bool DisplayLogo { get; set; }

		/// <summary>
		/// Logo filename for the header in default reporting window
		/// </summary>
		public string LogoFilename { get; set; }

		/// <summary>
		/// Indicates the location of the logo
		/// </summary>
		public int LogoLocation { get; set; }

		#endregion

		#region Constructor

		public Reports(IEdaCase parentCase)
		{
			_parentCase = parentCase;
		}

		/// <summary>
		/// Overloaded constructor to be used by wrapper application
		/// </summary>
		public Reports()
		{
		}

		#endregion

		#region Observable Collections

		/// <summary>
		/// Built once on first read; later reads return the same collection, together with any
		/// changes made to it.
		/// </summary>
		public ObservableCollection<Report> AllReports
		{
			get
			{
				if (_allReports == null)
				{
					_allReports = new ObservableCollection<Report>();

					DocumentTimelineData docTimelineDS = new DocumentTimelineData(_parentCase);
					_allReports.Add(docTimelineDS);

					ExceptionReportData exReportDS = new ExceptionReportData(_parentCase);
					_allReports.Add(exReportDS);

					ExportExclusionLogData expExclLogDS = new ExportExclusionLogData(_parentCase);
					_allReports.Add(expExclLogDS);

					ExportInclusionLogData expInclLogDS = new ExportInclusionLogData(_parentCase);
					_allReports.Add(expInclLogDS);

					// ExportReportData gets a second argument of null.
					ExportReportData expReportDS = new ExportReportData(_parentCase, null);
					_allReports.Add(expReportDS);

					FileTypeSummaryData fileTypeDS = new FileTypeSummaryData(_parentCase);
					_allReports.Add(fileTypeDS);

					FilterSummaryData filterSummaryDS = new FilterSummaryData(_parentCase);
					_allReports.Add(filterSummaryDS);

					ImportReportData importRptDS = new ImportReportData(_parentCase);

					_allReports.Add(importRptDS);

					LanguageIDSummaryData langDS = new LanguageIDSummaryData(_parentCase);
					_allReports.Add(langDS);

					SearchReportData searchRptDS = new SearchReportData(_parentCase);
					_allReports.Add(searchRptDS);

					Top25FileTypesData top25DS = new Top25FileTypesData(_parentCase);
					_allReports.Add(top25DS);

					AuditLogData userAuditLogDS = new AuditLogData(_parentCase);
					_allReports.Add(userAuditLogDS);


				}

				return _allReports;
			}
		}

		#endregion

		/// <summary>
		/// Returns null when no report in the catalog has the given ID.
		/// </summary>
		public Report GetReport(ReportIDs reportID)
		{
			return AllReports.Where(x => x.ReportID == reportID).FirstOrDefault();
		}

		public Report GetReport(string reportID)
		{
			// Enum.Parse throws for a name that is not a ReportIDs member, so unknown strings do
			// not fall back to null.
			ReportIDs rids = (ReportIDs)Enum.Parse(typeof(ReportIDs), reportID);
			return GetReport(rids);
		}

	}
}
