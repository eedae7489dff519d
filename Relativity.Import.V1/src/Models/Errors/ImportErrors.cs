/*
 * Carries one page of import errors for a data source, together with paging counts.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Import.V1.Models.Errors
{
	[Serializable]
	public sealed class ImportErrors
	{
		public ImportErrors(Guid dataSourceId, List<ImportError> errors, int totalCount,
			int numberOfSkippedRecords, int numberOfRecords)
		{
			DataSourceID = dataSourceId;
			Errors = errors;
			TotalCount = totalCount;
			NumberOfSkippedRecords = numberOfSkippedRecords;
			NumberOfRecords = numberOfRecords;
		}

		public Guid DataSourceID { get; set; }
		public List<ImportError> Errors { get; set; }
		public int TotalCount { get; set; }
		public int NumberOfSkippedRecords { get; set; }
		public int NumberOfRecords { get; set; }
		/// <summary>
		/// This is true when records remain beyond this page. With 100 skipped, 50 returned and a
		/// total of 200, 150 &lt; 200 gives true; with a total of 150 it gives false.
		/// </summary>
		public bool HasMoreRecords => NumberOfSkippedRecords + NumberOfRecords < TotalCount;
	}
}
