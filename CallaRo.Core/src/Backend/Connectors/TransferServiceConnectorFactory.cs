/*
 * Creates transfer service connectors tied to a given authentication provider and workspace. Each
 * Create call asks the REST service factory for a Refit client. That client uses a
 * System.Text.Json serializer with TransferServiceJsonConfiguration.Default, the same options the
 * connector uses to deserialize responses. The client is then wrapped with the workspace ID.
 */
#region Using Directives

using System.Text.Json;
using Refit;
using CallaRo.Core.Backend.Services;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Utility;
using CallaRo.Interfaces.Authentication;

#endregion

namespace CallaRo.Core.Backend.Connectors
{
	internal class TransferServiceConnectorFactory : IServiceConnectorFactory<ITransferServiceConnector>
	{
		// Backend Api
		private readonly IRestServiceFactory<ITransferService> _restServiceFactory;

		#region CORE

		/// <summary>
		/// Creates an instance of <see cref="TransferServiceConnectorFactory"/>.
		/// </summary>
		/// <param name="restServiceFactory">The factory creating the Refit REST clients used by the connectors.</param>
		public TransferServiceConnectorFactory(IRestServiceFactory<ITransferService> restServiceFactory)
		{
			this._restServiceFactory = restServiceFactory;
		}

		/// <inheritdoc />
		public ITransferServiceConnector Create(IRelativityAuthenticationProvider relOneAuthenticationProvider, int workspaceId)
		{
			// A new connector and new RefitSettings are built on every call.
			return new TransferServiceConnector(
				_restServiceFactory.Create(relOneAuthenticationProvider, new RefitSettings()
				{
					ContentSerializer = new SystemTextJsonContentSerializer(TransferServiceJsonConfiguration.Default)
				}),
				workspaceId
			);
		}
		#endregion
	}
}
