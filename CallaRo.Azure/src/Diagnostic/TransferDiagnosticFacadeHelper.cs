using System;
using System.Threading.Tasks;
using CallaRo.Azure.Interfaces.Diagnostic;
using CallaRo.Azure.Utility;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Options;
using CallaRo.Interfaces.Paths;
using Serilog;

namespace CallaRo.Azure.Diagnostic
{
	/// <summary>
	/// Registers the throughput check's upload job with the transfer service as a throughput check, into
	/// the check's own destination directory, before the upload runs.
	/// </summary>
	internal sealed class TransferDiagnosticFacadeHelper : ITransferDiagnosticFacadeHelper
	{
		public async Task CreateThroughputCheckUploadDirectoryTransferAsync(
			Guid transferJobId,
			DirectoryPath source,
			DirectoryPath destination,
			UploadDirectoryOptions options,
			IRelativityAuthenticationProvider relativityAuthenticationProvider,
			int workspaceId,
			ILogger logger)
		{
			var connector = TransferServiceConnectorBuilder.CreateTransferServiceConnector(logger, relativityAuthenticationProvider, workspaceId);
			logger.Information("Registering throughput check job {JobId} from '{Source}'.", transferJobId, source.Path);
			await connector.RegisterThroughputCheckUploadJobAsync(transferJobId, destination.Path).ConfigureAwait(false);
		}
	}
}
