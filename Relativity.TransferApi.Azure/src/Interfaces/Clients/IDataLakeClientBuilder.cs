using System;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Clients;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Journal;
using Relativity.TransferApi.Interfaces.Toggles;

namespace Relativity.TransferApi.Azure.Interfaces.Clients
{
	public interface IDataLakeClientBuilder : ITransferClientBuilder
	{
		/// <summary>
		///     Specifies concrete transfer status handler.
		/// </summary>
		/// <param name="transferStatusHandler">Transfer status handler to be used</param>
		/// <returns>The builder to continue with.</returns>
		IDataLakeClientBuilder ReportTransferStatus(ITransferStatusHandler transferStatusHandler);

		/// <summary>
		///     Specifies a transfer state to be persisted in a file
		/// </summary>
		/// <param name="streamProvider">The persister to be used</param>
		/// <returns>The builder to continue with.</returns>
		IDataLakeClientBuilder SaveTransferStateTo(IJournalStreamProvider streamProvider);

		/// <summary>
		///     Specifies requesters relativity context.
		/// </summary>
		/// <param name="context">The context to be used in storage operations</param>
		/// <returns>The builder to continue with.</returns>
		IDataLakeClientBuilder WithRelativityContext(RelativityContext context);

		/// <summary>
		///     Provides additional available features to configure.
		/// </summary>
		/// <param name="featureToggles">List of features</param>
		/// <remarks>This methods can be used to enable some features in Transfer client. Please use wisely and carefully</remarks>
		new IDataLakeClientBuilder ConfigureFeatures(params FeatureToggle[] featureToggles);
		
		/// <summary>
		///     Specify client instance for the unique operation purposes
		/// </summary>
		/// <param name="instanceIdentifier">Guid which represent the instance </param>
		/// <returns>The builder to continue with.</returns>
		IDataLakeClientBuilder WithInstanceIdentifier(Guid instanceIdentifier);
	}
}
