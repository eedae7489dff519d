/*
 * Builds month-by-month gap analysis figures for a case, optionally narrowed by custodian and
 * import session IDs that are passed straight to the inventory report model. GetData makes two
 * model calls. The first returns records without dates, whose counts and sizes become the Null
 * totals. The second returns dated records, which are grouped by month and document type, and each
 * month becomes one GapAnalysisDataItem with e-document and email figures side by side.
 */
#region using
using IXVARO.Eda.Models;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion
namespace IXVARO.Eda.Reports
{
	public class GapAnalysis
	{
		private IEdaCase _edaCase;
		public GapAnalysis(IEdaCase edaCase)
		{
			_edaCase = edaCase;
		}
		public GapAnalysisData GetData(int custodianID = 0, int importSessionID = 0)
		{
			GapAnalysisData gapAnalysisData = new GapAnalysisData();
			var data = _edaCase.InventoryItemReportsModel.GetGapAnalysisDataNullDates(custodianID, importSessionID);
			// MetaType 0 feeds the EDoc totals and MetaType 1 the Email totals. Records with any
			// other MetaType are counted in neither, here or in the monthly items.
			gapAnalysisData.EDocFamilyCountNull = data.Count(p => p.MetaType == 0);
			var eDocSize = data.Where(p => p.MetaType == 0).Select(p => p.FamilySize);
			gapAnalysisData.EDocSizeNull = (eDocSize.Any()) ? eDocSize.Sum() : 0;
			gapAnalysisData.EmailFamilyCountNull = data.Count(p => p.MetaType == 1);
			var emailSize = data.Where(p => p.MetaType == 1).Select(p => p.FamilySize);
			gapAnalysisData.EmailSizeNull = (emailSize.Any()) ? data.Where(p => p.MetaType == 1).Select(p => p.FamilySize).Sum() : 0;
			// This reads DateFilterUpperBound.Value, so every dated record must carry a value.
			// Groups are sorted by year then month, and YearMonth pads the month, so month 3
			// becomes "-03".
			var allData = _edaCase.InventoryItemReportsModel.GetGapAnalysisData(custodianID, importSessionID)
				.GroupBy(x => new { x.DateFilterUpperBound.Value.Month, x.DateFilterUpperBound.Value.Year, DocumentType = x.MetaType })
				.Select(d => new
				{
					Month = d.Key.Month,
					Year = d.Key.Year,
					YearMonth = d.Key.Year + "-" + d.Key.Month.ToString().PadLeft(2, '0'),
					DocumentType = d.Key.DocumentType,
					FamilySize = d.Sum(v => v.FamilySize),
					FamilyCount = d.Sum(v => v.FamilyCount),
					EDocumentFamilies = d.Count()
				}).OrderBy(y => y.Year).ThenBy(y => y.Month).ToArray();
			List<GapAnalysisDataItem> gapAnalysisDataItems = new List<GapAnalysisDataItem>();
			foreach (var item in allData.Select(x => x.YearMonth).Distinct())
			{
				var eDocItem = allData.Where(x => x.YearMonth == item && x.DocumentType == 0).FirstOrDefault();
				var emailDocItem = allData.Where(x => x.YearMonth == item && x.DocumentType == 1).FirstOrDefault();
				// A month is kept if either type has a nonzero year and month. Months without
				// records are never added, so gaps appear as missing entries rather than zero
				// rows. A type that is absent in a kept month leaves its values at 0.
				if (((eDocItem != null && eDocItem.Year != 0) && (eDocItem.Month != 0)) || ((emailDocItem != null && emailDocItem.Year != 0) && (emailDocItem.Month != 0)))
				{
					GapAnalysisDataItem gapItem = new GapAnalysisDataItem();
					if (eDocItem != null)
					{
						gapItem.DateByMonth = new DateTime(eDocItem.Year, eDocItem.Month, 1);
						gapItem.EDocFamilyCountValue = eDocItem.FamilyCount;
						gapItem.EDocSizeValue = eDocItem.FamilySize;
					}
					if (emailDocItem != null)
					{
						gapItem.DateByMonth = new DateTime(emailDocItem.Year, emailDocItem.Month, 1);
						gapItem.EmailFamilyCountValue = emailDocItem.FamilyCount;
						gapItem.EmailSizeValue = emailDocItem.FamilySize;
					}
					gapAnalysisDataItems.Add(gapItem);
				}
			}
			gapAnalysisData.GapAnalysisDataItems = gapAnalysisDataItems.ToArray();
			return gapAnalysisData;
		}
	}
	public class GapAnalysisData
	{
		public double EDocFamilyCountNull { get; set; }
		public double EDocSizeNull { get; set; }
		public double EmailFamilyCountNull { get; set; }
		public double EmailSizeNull { get; set; }

		public GapAnalysisDataItem[] GapAnalysisDataItems { get; set; }
	}
	public class GapAnalysisDataItem
	{
		public DateTime DateByMonth { get; set; }
		public double EDocFamilyCountValue { get; set; }
		public double EDocSizeValue { get; set; }
		/// <summary>
		/// Divides by 1,048,576, so an EDocSizeValue of 5,242,880 gives 5.0.
		/// </summary>
		public double EDocSizeValueInMB { get { return EDocSizeValue / (double)(1024 * 1024); } }
		public double EmailFamilyCountValue { get; set; }
		public double EmailSizeValue { get; set; }
		public double EmailSizeValueInMB { get { return EmailSizeValue / (double)(1024 * 1024); } }
	}
}
