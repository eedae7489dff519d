/*
 * Status of a data source: its state, its settings, its job-level errors and a flag for a deleted
 * parent folder.
 */
using System;
using System.Collections.Generic;

using Relativity.Import.V1.Models.Errors;

namespace Relativity.Import.V1.Models.Sources
{
	[Serializable]
	public class DataSourceDetails
	{
		public DataSourceState State { get; set; }
		public DataSourceSettings DataSourceSettings { get; set; }
		public List<ImportError> JobLevelErrors { get; set; }
		public bool IsParentFolderDeleted { get; set; }
	}
}
