using System.Collections.Generic;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// Result of building one output PST (or its split parts) from many input PSTs.
	/// </summary>
	public class OneFromManyCreatePstResult : BaseCreateContainerResult
	{
		public OneFromManyCreatePstResult()
		{
			CreatedFilePaths = new List<string>();
		}

		public IList<string> CreatedFilePaths { get; set; }

		public override int CreatedFilesCount => CreatedFilePaths.Count;

		/// <summary>
		/// The input being processed when a cancel was requested.
		/// </summary>
		public string InProgressInputFilePath { get; set; }
	}
}
