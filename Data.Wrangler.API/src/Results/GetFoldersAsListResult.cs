using System.Collections.Generic;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The folders of one PST as a flat list, parents before their children.
	/// </summary>
	public class GetFoldersAsListResult : BaseFolderResult
	{
		public IList<IPstFolder> FoldersAsList { get; set; }
	}
}
