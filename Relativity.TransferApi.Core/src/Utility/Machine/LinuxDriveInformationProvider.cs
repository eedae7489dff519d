/*
 * Reads drive details on non-Windows hosts by giving the node's absolute path straight to
 * DriveInfo and converting the result to DriveInformation.
 */
using System.IO;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Machine
{
    internal sealed class LinuxDriveInformationProvider : DriveInformationProvider
    {
        public LinuxDriveInformationProvider(ILogger logger, INode node) : base(logger, node)
        {
        }

        protected override DriveInformation GetDriveInformationImpl()
        {
            // The path is used as is, with no walk up to a drive root as on Windows. Any exception
            // goes up to the base class's log-and-rethrow.
            var driveInfo = new DriveInfo(Node.AbsolutePath);
            return DriveInformation.FromDriveInfo(driveInfo);
        }
    }
}
