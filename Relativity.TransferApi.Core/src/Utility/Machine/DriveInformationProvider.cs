/*
 * Base for providers that read drive details for a node. Subclasses implement
 * GetDriveInformationImpl using the protected Node. GetDriveInformation wraps that call so any
 * exception is logged with a fixed message and then rethrown unchanged to the caller.
 */
using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Interfaces.Utility.Machine;
using Serilog;

namespace Relativity.TransferApi.Core.Utility.Machine
{
    internal abstract class DriveInformationProvider : IDriveInformationProvider
    {
        private readonly ILogger _logger;
        
        protected abstract DriveInformation GetDriveInformationImpl();
        
        protected INode Node { get; }

        protected DriveInformationProvider(ILogger logger, INode node)
        {
            _logger = logger;
            Node = node;
        }

        public DriveInformation GetDriveInformation()
        {
            try
            {
                return GetDriveInformationImpl();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Exception while checking drive information.");
                // A bare throw keeps the original stack trace. Callers still see the subclass's
                // exception, for example a Win32Exception from the UNC provider.
                throw;
            }
        }
    }
}
