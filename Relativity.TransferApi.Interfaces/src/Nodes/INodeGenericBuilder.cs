namespace Relativity.TransferApi.Interfaces.Nodes
{
	using System.Diagnostics.CodeAnalysis;
	using Relativity.DataTransfer.Nodes;

	/// <summary>
	/// Provides methods to build <see cref="INode"/>.
	/// </summary>
	[SuppressMessage("Naming", "CA1716:v", Justification = "The name fits the product convention.")]
	public interface INodeGenericBuilder
	{
		/// <summary>
		/// Builds a <see cref="INode"/> object with the builder's settings.
		/// </summary>
		/// <returns>
		/// An object of type <see cref="INode"/>.
		/// </returns>
		T Create<T>()
			where T : class, INode;
	}
}
