/*
 * Holds a list of data source GUIDs with a TotalCount that is passed in separately rather than
 * computed from the list.
 */
using System;
using System.Collections.Generic;

namespace Relativity.Import.V1.Models
{
	[Serializable]
	public class DataSources
	{
		public DataSources(List<Guid> sources, long totalCount)
		{
			Sources = sources;
			TotalCount = totalCount;
		}

		public List<Guid> Sources { get; set; }
		public long TotalCount { get; set; }
	}
}
