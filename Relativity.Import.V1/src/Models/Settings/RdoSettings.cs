/*
 * RDO type and optional parent column; ParentColumnIndex stays null unless set.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class RdoSettings
	{
		public int ArtifactTypeID { get; set; }
		public int? ParentColumnIndex { get; set; }
	}
}
