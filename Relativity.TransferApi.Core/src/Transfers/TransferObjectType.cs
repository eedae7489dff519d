namespace Relativity.TransferApi.Core.Transfers
{
	/// <summary>
	/// What a transfer moves: one file, a directory tree, or a list of separate files.
	/// </summary>
	internal enum TransferObjectType
	{
		File,
		Directory,
		DiscreteFiles
	}
}
