/*
 * Maps one input column to a field. The builders set the flags and options, and
 * FileSizeColumnIndex stays null unless a size column is given.
 */
using System;

namespace Relativity.Import.V1.Models.Settings
{
	[Serializable]
	public class FieldMapping
	{
		public int ColumnIndex { get; set; }
		public string Field { get; set; }
		public bool ContainsID { get; set; }
		public bool ContainsFilePath { get; set; }
		public bool MayContainTranscript { get; set; }
		public string Encoding { get; set; }
		public int? FileSizeColumnIndex { get; set; }
	}
}
