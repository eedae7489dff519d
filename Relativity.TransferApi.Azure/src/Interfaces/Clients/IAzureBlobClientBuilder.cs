using System;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Clients;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Journal;
using Relativity.TransferApi.Interfaces.Toggles;

namespace Relativity.TransferApi.Azure.Interfaces.Clients
{
	/// <summary>
	/// Returns the base ITransferClientBuilder from ConfigureFeatures, so chaining after it loses
	/// the blob-specific methods.
	/// </summary>
	[Obsolete("Use IDataLakeClientBuilder instead")]
	public interface IAzureBlobClientBuilder : ITransferClientBuilder
	{
		/// <summary>
		///     Specifies concrete transfer status handler.
		/// </summary>
		/// <param name="transferStatusHandler">Transfer status handler to be used</param>
		/// <returns>The builder to continue with.</returns>
		IAzureBlobClientBuilder ReportTransferStatus(ITransferStatusHandler transferStatusHandler);

		/// <summary>
		///     Specifies a transfer state to be persisted in a file
		/// </summary>
		/// <param name="streamProvider">The persister to be used</param>
		/// <returns>The builder to continue with.</returns>
		IAzureBlobClientBuilder SaveTransferStateTo(IJournalStreamProvider streamProvider);


		/// <summary>
		///     Specifies requesters relativity context.
		/// </summary>
		/// <param name="context">The context to be used in storage operations</param>
		/// <returns>The builder to continue with.</returns>
		IAzureBlobClientBuilder WithRelativityContext(RelativityContext context);

		/// <summary>
		///     Provides additional available features to configure.
		/// </summary>
		/// <param name="featureToggles">List of features</param>
		/// <remarks>This methods can be used to enable some features in Transfer client. Please use wisely and carefully</remarks>
		new ITransferClientBuilder ConfigureFeatures(params FeatureToggle[] featureToggles);
	}
}
