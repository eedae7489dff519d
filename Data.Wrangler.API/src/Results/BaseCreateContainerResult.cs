/*
 * Result base for creating containers: it tracks which input paths finished and which were
 * duplicates, and each subclass supplies its own created-file count.
 */
using System.Collections.Generic;

namespace Data.Wrangler.API.Results
{
	public abstract class BaseCreateContainerResult : BaseCancellableResult
	{
		protected BaseCreateContainerResult()
		{
			CompletedInputFilePaths = new List<string>();
			DuplicateFiles = new List<string>();
		}

		public IList<string> CompletedInputFilePaths { get; }


		public abstract int CreatedFilesCount { get; }


		public IList<string> DuplicateFiles { get; }
	}
}
