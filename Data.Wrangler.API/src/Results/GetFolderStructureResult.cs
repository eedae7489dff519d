using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.Results
{
	/// <summary>
	/// The folder tree of one PST, from its root folder.
	/// </summary>
	public class GetFolderStructureResult : BaseFolderResult
	{
		public IPstFolder FolderStructure { get; set; }
	}
}
