using System.Collections.Generic;
using System;

namespace Norbenor.Transfer
{
    /// <summary>
    /// JobOrder object
    /// </summary>
    /// <remarks>An object encapsulating all of the parameters necessary for a file transfer job.</remarks>
    /// <param name="source">An object that contains the source file transfer information.</param>
    /// <param name="destination"> An object containing the destination file transfer information.</param>
    /// <param name="xferParams"> An object containing the file transfer job configuration.</param>
    public class JobOrder
    {
        /// <summary>
        /// A LocalFileLocation or RemoteFileLocation object
        /// </summary>
        /// <returns> FileLocation object</returns>
        public FileLocation getSource()
        {
            return source;
        }

        /// <summary>
        /// A LocalFileLocation or RemoteFileLocation object
        /// </summary>
        /// <returns> FileLocation object</returns>
        public FileLocation getDestination()
        {
            return destination;
        }

        /// <summary>
        /// An object containing file transfer job configuration.
        /// </summary>
        /// <returns> XferParams object</returns>
        public XferParams getXferParams()
        {
            return xferParams;
        }

        public JobOrder(FileLocation source, FileLocation destination, XferParams xferParams)
        {
            this.source = source;
            this.destination = destination;
            this.xferParams = xferParams;

            // Validation runs in the constructor, so a JobOrder that exists has always passed
            // validate().
            validate();
        }

        private FileLocation source;
        private FileLocation destination;
        private XferParams xferParams;

        /// <summary>
        /// Builds the command passed to ascp.
        /// </summary>
        /// <param name="xferId"> The UUID to assign to the transfer, if any</param>
        /// <param name="xferRetry"> If this is a transfer retry set this to a non-zero value.</param>
        /// <returns></returns>
        internal protected List<string> buildCommand(Guid xferId, int xferRetry = 0)
        {
            List<string> command = new List<string>();

            // Set the ascp mode and get access to the remote file location object
            command.Add("--mode");
            RemoteFileLocation remoteLocation;
            // validate() guarantees exactly one side is remote, so whichever side is not the
            // remote source must be the remote destination and the cast below holds.
            if (source is RemoteFileLocation)
            {
                remoteLocation = (RemoteFileLocation)source;
                command.Add("recv");

            }
            else
            {
                remoteLocation = (RemoteFileLocation)destination;
                command.Add("send");
            }

            // If the remote host is an IPv6 address add the "-6" option
            if (remoteLocation.IsHostIPv6())
            {
                // The host has its brackets stripped in RemoteFileLocation, so a bare IPv6 literal
                // is detected here and the tool is told to use IPv6.
                command.Add("-6");
            }

            // Add the XferParams cmdline
            command.Add("-q");
            // Transfer parameters come after the mode and address-family flags and before the
            // user, host and paths.
            command.AddRange(xferParams.buildCommand(isUpload(), xferId, xferRetry));

            //
            // Add User, IP, and Identity
            //

            if (remoteLocation.IsPartialFileTransfer())
            {
                // A byte range is added only when start or end is non-zero; for example
                // setByteRange(100, 200) adds "-@100:200".
                command.Add(remoteLocation.getRangeCmdString());
            }
            if (remoteLocation.getIdentity() != null)
            {
                command.Add("-i");
                command.Add(remoteLocation.getIdentity());
            }
            // we're just going to assume this is basic transfer auth (user/password)
            command.Add("--user");
            command.Add(remoteLocation.getUser());
            command.Add("--host");
            command.Add(remoteLocation.getHost());
            // add keepalive if we're a persistent session
            if (xferParams.persist)
                command.Add("--keepalive");

            // Add sources
            string sourcePath = source.buildCommand();
            // An empty source string is left out so no blank argument reaches the tool.
            if (sourcePath.Length > 0)
                command.Add(sourcePath);

            // Add destination
            string destPath = xferParams.getDestinationRoot();
            // getDestinationRoot already returns the default for null or blank input, so this
            // check only repeats it.
            if (string.IsNullOrEmpty(destPath) || destPath.Trim().Length == 0)
                destPath = XferParams.DEFAULT_DESTINATION_ROOT;

            //(note xferParams getDestinationRoot default behavior is weird and legacy)
            if (destPath.Length == 0 && !string.IsNullOrEmpty(destination.getFirstPath()) && destination.getFirstPath().Trim().Length > 0)
                destPath = destination.getFirstPath();

            // The destination is always the last argument, even when it is empty.
            command.Add(destPath);
            return command;
        }

        /// <summary>
        /// Determines if this job order is an upload or download
        /// </summary>
        /// <returns>True if this is an upload; False if it is a download</returns>
        public bool isUpload()
        {
            // Only remote-to-local counts as a download; every other combination, including ones
            // validate() rejects, reports an upload.
            if (source is RemoteFileLocation && destination is LocalFileLocation)
                return false;
            else
                return true;
        }

        private void validate()
        {
            // Verify that we have non-null xferParams
            String errorMsg = "";
            if (xferParams == null)
            {
                errorMsg = "XferParams must be non null";
                throw new FaspManagerException("JobOrder validation failed: " + errorMsg);
            }
            // XferParams are checked before the locations, so a params error is reported even if
            // source or destination is also missing.
            xferParams.validate();

            // Verify that we have non-null source/destination
            if (source == null || destination == null)
            {
                errorMsg = "The source and destination must be non null";
                throw new FaspManagerException("JobOrder validation failed: " + errorMsg);
            }

            // Verify that one file location is a RemoteFileLocation and the other a LocalFileLocation
            if ((source is RemoteFileLocation && destination is RemoteFileLocation)
                || (source is LocalFileLocation && destination is LocalFileLocation))
            {
                errorMsg = "One of the source and destination must be local and the other remote";
                throw new FaspManagerException("JobOrder validation failed: " + errorMsg);
            }

            // if we're doing a persistent transfer don't allow a path set on the file locations since they'll be ignored
            if (xferParams.persist)
            {
                // For a persistent transfer, the source is checked by its first path and the
                // destination by its path count; any non-empty value rejects the order.
                if (source.getFirstPath().Length > 0 || destination.getPaths().Count > 0)
                {
                    throw new FaspManagerException("When starting a persistent transfer do not specify any paths on the source/destination object");
                }
            }
            else if (source.getFirstPath().Length <= 0)
            {
                // There must be at least one path in the job order if it is NOT persistent
                throw new FaspManagerException("There must be at least one source path or source/destination pair.");
            }
        }
    }
}
