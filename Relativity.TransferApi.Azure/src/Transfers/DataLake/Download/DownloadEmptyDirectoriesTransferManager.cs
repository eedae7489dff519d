/*
 * Concrete download form of EmptyDirectoriesTransferManager: it forwards its four dependencies and
 * overrides nothing, so ValidateRequestAsync keeps its default that accepts every request and no
 * directory is reported as skipped for validation.
 */
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Transfers.EmptyDirectories;
using Relativity.TransferApi.Azure.Transfers.DataLake.EmptyDirectories;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Serilog;

namespace Relativity.TransferApi.Azure.Transfers.DataLake.Download
{
	internal class DownloadEmptyDirectoriesTransferManager : EmptyDirectoriesTransferManager
	{
		public DownloadEmptyDirectoriesTransferManager(ILogger logger, IEnumerationOrchestrator enumerationOrchestrator,
			IEmptyDirectoryCreator emptyDirectoryCreator, IEmptyDirectoryRequestCreator emptyDirectoryRequestCreator)
			: base(logger, enumerationOrchestrator, emptyDirectoryCreator, emptyDirectoryRequestCreator)
		{
		}
	}
}
