using System.IO;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Machine
{
    /// <summary>
    /// Walks up from the node until a drive root is found and reads that drive.
    /// </summary>
    internal sealed class WindowsLocalDriveInformationProvider : DriveInformationProvider
    {
        public WindowsLocalDriveInformationProvider(ILogger logger, INode node) : base(logger, node)
        {
        }

        protected override DriveInformation GetDriveInformationImpl()
        {
            INode logicalRootNode = Node;
            // Assumes some ancestor is a drive; a chain without one would reach a null parent and
            // fail.
            while (!logicalRootNode.IsDrive())
            {
                logicalRootNode = logicalRootNode.Parent;
            }
            
            var driveInfo = new DriveInfo(logicalRootNode.AbsolutePath);
            return DriveInformation.FromDriveInfo(driveInfo);
        }
    }
}
