/*
 * Image options filled in by ImageSettingsBuilder; ProductionID and ExtractedTextEncoding stay
 * null unless set.
 */
namespace Relativity.Import.V1.Models.Settings
{
	public class ImageSettings
	{
		public PageNumbering PageNumbering { get; set; }
		public int? ProductionID { get; set; }
		public bool LoadExtractedText { get; set; }
		public FileType FileType { get; set; }
		public string ExtractedTextEncoding { get; set; }
	}
}
