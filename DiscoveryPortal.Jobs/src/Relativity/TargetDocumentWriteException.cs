using System;
using System.Runtime.Serialization;
using VELMELIA.Communicator;
using VELMELIA.RelativityApi.Import;

namespace DiscoveryPortal.Jobs.Relativity
{
    /// <summary>
    /// The exception that is thrown when there is a <see cref="RowError"/> received while writing a document.
    /// </summary>
    [Serializable]
    public class TargetDocumentWriteException : Exception
    {
        /// <summary>
        /// Keeps the document whose write produced the row error, so callers can tell which one
        /// failed.
        /// </summary>
        internal TargetDocumentWriteException(ITargetDocument document, RowError error)
            : base(error.Message)
        {
            Document = document;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetDocumentWriteException"/> class.
        /// </summary>
        protected TargetDocumentWriteException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Null on an instance rebuilt by the serialization constructor.
        /// </summary>
        public ITargetDocument Document { get; }
    }
}
