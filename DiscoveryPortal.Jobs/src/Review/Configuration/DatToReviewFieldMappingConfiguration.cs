using DiscoveryPortal.Domain.Review;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.LoadFile;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
	/// <summary>
	/// Immutable settings for mapping one production load file into review fields; the list
	/// defaults are empty rather than null, so they can be enumerated without a null check.
	/// </summary>
	public sealed record DatToReviewFieldMappingConfiguration
	{
		public IReadOnlyCollection<ReviewMappingField> CustomReviewFieldList { get; init; } = new List<ReviewMappingField>();

		/// <summary>
		/// Format of date fields in the .dat file
		/// </summary>
		public string DatFileDateFormat { get; init; } = "MM/DD/YYYY";

		/// <summary>
		/// Encoding of the .dat file. -1 indicates that the encoding of the file should be auto-detected.
		/// </summary>
		public int DatFileEncoding { get; init; } = -1;

		/// <summary>
		/// Disk location of the .dat file. Must be a local filepath that is accessible to the Review Loader Worker service agent running this job
		/// </summary>
		public string DatFilePath { get; init; }

		/// <summary>
		/// Characters which represent delimiters in the .dat file
		/// </summary>
		public DatFileDelimiters Delimiters { get; init; }

		/// <summary>
		/// The list of field mappings to use for this production loadfile
		/// </summary>
		public IReadOnlyCollection<DatToReviewFieldMapping> FieldMappingList { get; init; } = new List<DatToReviewFieldMapping>();

		/// <summary>
		/// Whether this job is loading metadata from a .dat file
		/// </summary>
		public bool HasDatFile { get; init; }

		/// <summary>
		/// Whether this job is loading images from a .*f file
		/// </summary>
		public bool HasImageLoadFile { get; init; }

		/// <summary>
		/// Name of the directory group containing the production image directories
		/// </summary>
		public string ImageDirectoriesGroupName => "<IMAGEFILES>";

		/// <summary>
		/// Disk location of the .*f file. Must be a local filepath that is accessible to the Review Loader Worker service agent running this job
		/// </summary>
		public string ImageLoadFilePath { get; init; }

		/// <summary>
		/// Indicates whether this job is overlaying the existing metadata of each record. Will only be true if running a
		/// job from a production context
		/// </summary>
		public bool IsOverlay { get; init; }

		/// <summary>
		/// Key field to use when matching lines in the .dat file to lines in the .*f file. Common keyfield values are 'Control Number' and 'Bates Number'
		/// </summary>
		public string KeyFieldName { get; init; } = string.Empty;

		/// <summary>
		/// Fixed name of the directory group holding native files; computed on each read and not
		/// settable through an initializer.
		/// </summary>
		public string NativeDirectoriesGroupName => "<NATIVES>";

		/// <summary>
		/// Name of the .dat field containing the filename of the native file of each record. Only required when uploading native files
		/// </summary>
		public string NativeFileDatField { get; init; } = string.Empty;

		/// <summary>
		/// Fixed name of the directory group holding extracted text files; like the other group
		/// names it cannot be overridden.
		/// </summary>
		public string TextDirectoriesGroupName => "<TEXTFILES>";

		/// <summary>
		/// Name of the .dat field containing the filename of the extracted text file of each record. Only required when uploading extracted text files
		/// </summary>
		public string TextFileDatField { get; init; } = string.Empty;

		/// <summary>
		/// Defaults to zero when not set, so a count must be supplied explicitly by whoever builds
		/// the job.
		/// </summary>
		public int TotalFileCount { get; init; }
	}



	/// <summary>
	/// Delimiters are given as character codes, not characters; the defaults apply only when the
	/// positional argument is omitted, and records compare these codes by value.
	/// </summary>
	public sealed record DatFileDelimiters(
		int Comma = 20,
		int Newline = 174,
		int Quote = 254);
}
