/*
 * Root settings object that every document builder stage writes into. Any section that no stage
 * sets stays null.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class ImportDocumentSettings
	{
		public OverlaySettings Overlay { get; set; }
		public NativeSettings Native { get; set; }
		public ImageSettings Image { get; set; }
		public FieldsSettings Fields { get; set; }
		public FolderSettings Folder { get; set; }
		public OtherSettings Other { get; set; }
	}
}
