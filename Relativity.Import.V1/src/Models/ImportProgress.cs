/*
 * Reports record counts for an import, with optional per-element progress.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Import.V1.Models
{
	[Serializable]
	public sealed class ImportProgress
	{
		public ImportProgress(int totalRecords, int importedRecords, int erroredRecords,
			List<ProgressElement> detailedProgress = null)
		{
			TotalRecords = totalRecords;
			ImportedRecords = importedRecords;
			ErroredRecords = erroredRecords;
			// A null or omitted list becomes an empty one, so DetailedProgress is non-null right
			// after construction.
			DetailedProgress = detailedProgress ?? new List<ProgressElement>();
		}

		public int TotalRecords { get; set; }
		public int ImportedRecords { get; set; }
		public int ErroredRecords { get; set; }
		public List<ProgressElement> DetailedProgress { get; set; }
	}
}
