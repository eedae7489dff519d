namespace Relativity.TransferApi.Interfaces.Nodes
{
	#pragma warning disable SA1600 // Elements should be documented

	/// <summary>
	/// Provides methods to build <see cref="INode"/>.
	/// </summary>
	public interface IPathProvider
	{
		/// <summary>
		/// Provides methods to build <see cref="INode"/> based on the absolute path.
		/// </summary>
		INodeGenericBuilder WithAbsolutePath(string absolutePath);

		#pragma warning restore SA1600 // Elements should be documented
	}
}
