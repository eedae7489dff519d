using Relativity.TransferApi.Azure.Interfaces.Clients;

namespace Relativity.TransferApi.Azure.Clients
{
	/// <summary>
	/// Specifies the 'required' parameters that must be provided to build DataLake client.
	/// </summary>
	internal sealed class DataLakeClientRequiredParams : RequiredBuilderParams<IDataLakeClientBuilder>
	{
		/// <summary>
		/// Called by WithClientName, the last required step. It passes in this params object so the
		/// builder reads its collected values.
		/// </summary>
		protected override IDataLakeClientBuilder GetBuilder()
		{
			// Each call returns a new builder that shares these params, including the mutable
			// telemetry sink list.
			return new DataLakeClientBuilder(this);
		}
	}
}
