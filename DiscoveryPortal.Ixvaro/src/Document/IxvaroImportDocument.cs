namespace DiscoveryPortal.Ixvaro.Document
{
	/// <summary>
	/// This is a minimal description of a document going into the processing system, as opposed to
	/// the much larger IxvaroExportDocument that comes out of it.
	/// </summary>
	public class IxvaroImportDocument
	{
		public string DocExtension { get; init; }

		public string DocId { get; init; }

		public string FileName { get; init; }

		public long FileSize { get; init; }

		public bool IsPasswordProtected { get; init; }

		public string SourcePath { get; init; }

		public string TimeZoneProc { get; init; }
	}
}
