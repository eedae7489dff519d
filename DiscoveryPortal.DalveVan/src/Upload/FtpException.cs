/*
 * Reports FTP upload failures; FtpContainerWriter throws it when a started transfer finishes
 * without success.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.DalveVan.Upload
{
    [Serializable]
    public class FtpException : Exception
    {
        public FtpException(string message)
            : base(message)
        {
        }

        public FtpException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected FtpException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
