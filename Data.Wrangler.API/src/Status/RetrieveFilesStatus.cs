/*
 * Progress flags and counters for a file retrieval pass that may be followed by an identification
 * pass, each with its own completed and cancelled flags.
 */
using Data.Wrangler.API.Enums;

namespace Data.Wrangler.API.Status
{
	public class RetrieveFilesStatus
	{

		public string CurrentDirectory { get; set; }


		public string CurrentFile { get; set; }


		// NOTE - Units = bytes
		public long CurrentFileSize { get; set; }


		// Added for PST identification when enhanced file identification is true
		public Filetype CurrentFiletype { get; set; }


		public int DirectoriesVisited { get; set; }


		public bool EnhancedFileIdentification { get; set; }


		public bool IdentificationCancelled { get; set; }


		public bool IdentificationComplete { get; set; }


		public int FilesIdentified { get; set; }


		public int FilesRetrieved { get; set; }


		public long FilesSize { get; set; }


		/// <summary>
		/// Example: RetrievalComplete true and EnhancedFileIdentification false gives true even
		/// while IdentificationComplete is false.
		/// </summary>
		public bool ProgressComplete => RetrievalComplete && (!EnhancedFileIdentification || IdentificationComplete);


		public bool RetrievalCancelled { get; set; }


		public bool RetrievalComplete { get; set; }
	}
}
