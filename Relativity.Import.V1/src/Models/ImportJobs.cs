/*
 * Holds a list of import job GUIDs with a TotalCount that is passed in separately rather than
 * computed from the list.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Import.V1.Models
{
	[Serializable]
	public class ImportJobs
	{
		public ImportJobs(List<Guid> jobs, long totalCount)
		{
			Jobs = jobs;
			TotalCount = totalCount;
		}

		public List<Guid> Jobs { get; set; }
		public long TotalCount { get; set; }
	}
}
