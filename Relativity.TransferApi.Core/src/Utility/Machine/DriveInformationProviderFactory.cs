/*
 * Chooses which drive information provider to use for a node. On any non-Windows platform it is
 * always the Linux provider. On Windows, a node whose path UncPath recognises as a UNC share gets
 * the UNC provider, and any other path gets the local-drive provider.
 */
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.Utility.Machine;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Machine
{
    internal sealed class DriveInformationProviderFactory : IDriveInformationProviderFactory
    {
        private readonly ILogger _logger;
        private readonly ICrossPlatform _crossPlatform;

        public DriveInformationProviderFactory(ILogger logger, ICrossPlatform crossPlatform)
        {
            _logger = logger;
            _crossPlatform = crossPlatform;
        }

        public IDriveInformationProvider Create(INode node) => _crossPlatform.IsWindows
            ? GetWindowsDriveInformationProvider(node)
            : new LinuxDriveInformationProvider(_logger, node);

        private IDriveInformationProvider GetWindowsDriveInformationProvider(INode node)
        {
            // Passing false makes a non-UNC path return false instead of throwing. The Uri
            // constructor inside IsUnc can still throw for a path it cannot parse.
            if (UncPath.IsUnc(node.AbsolutePath, false))
            {
                return new WindowsUncDriveInformationProvider(_logger, node);
            }

            return new WindowsLocalDriveInformationProvider(_logger, node);
        }
    }
}
