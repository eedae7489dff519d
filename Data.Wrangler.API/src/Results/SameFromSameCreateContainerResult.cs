using System.Collections.Generic;
using System.Linq;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Result of building one output container (or its split parts) from each input PST.
	/// </summary>
	public class SameFromSameCreateContainerResult : BaseCreateContainerResult
	{
		public SameFromSameCreateContainerResult()
		{
			OriginalAndCreatedFilePaths = new Dictionary<string, IList<string>>();
		}

		/// <summary>
		/// The files created (split parts included) across all inputs.
		/// </summary>
		public override int CreatedFilesCount => OriginalAndCreatedFilePaths.Values.Sum(paths => paths.Count);

		/// <summary>
		/// The created file paths, keyed by input file path.
		/// </summary>
		public IDictionary<string, IList<string>> OriginalAndCreatedFilePaths { get; set; }
	}
}
