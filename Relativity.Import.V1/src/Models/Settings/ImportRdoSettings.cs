/*
 * Root settings object shared by the RDO builder stages; sections that are not set remain null.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class ImportRdoSettings
	{
		public OverlaySettings Overlay { get; set; }
		public FieldsSettings Fields { get; set; }
		public RdoSettings Rdo { get; set; }
	}
}
