/*
 * Folder options for a document import; RootFolderID defaults to 0 and FolderPathColumnIndex to
 * null.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class FolderSettings
	{
		public int RootFolderID { get; set; }
		public int? FolderPathColumnIndex { get; set; }
	}
}
