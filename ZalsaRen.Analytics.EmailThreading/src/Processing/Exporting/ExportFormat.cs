/*
 * Mutable settings that the ExportFormattingEngine constructor reads once, turning null strings
 * into empty ones; changes made afterwards do not reach the engine.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.Exporting
{
	public class ExportFormat
	{
		public string QuoteDelimiter { get; set; }
		public string CommaDelimiter { get; set; }
		public string ValueSeparator { get; set; }
		public string ThreadIdFormat { get; set; }
		public string MessageIdFormat { get; set; }
		public ExportFields SelectedFields { get; set; }
	}
}
