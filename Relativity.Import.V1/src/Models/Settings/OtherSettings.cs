/*
 * Wraps the extracted-text options; ExtractedText is null until assigned.
 */
namespace Relativity.Import.V1.Models.Settings
{
	public class OtherSettings
	{
		public ExtractedTextSettings ExtractedText { get; set; }
	}
}
