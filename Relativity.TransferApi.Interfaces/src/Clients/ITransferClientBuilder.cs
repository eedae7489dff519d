namespace Relativity.TransferApi.Interfaces.Clients
{
	using System.Diagnostics.CodeAnalysis;

	/// <summary>
	/// Provides methods to build <see cref="ITransferClient"/> instances.
	/// </summary>
	[SuppressMessage("Naming", "CA1716:v", Justification = "The name fits the product convention.")]
	public interface ITransferClientBuilder
	{
		/// <summary>
		/// Builds a <see cref="ITransferClient"/> instance configured with the builder's settings.
		/// </summary>
		/// <returns><see cref="ITransferClient"/> instance</returns>
		ITransferClient Build();
	}
}
