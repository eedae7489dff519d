using System;
using System.Runtime.Serialization;
using VELMELIA.RelativityApi.Import;

namespace DiscoveryPortal.Jobs.Relativity
{
    /// <summary>
    /// Relativity job exception
    /// </summary>
    [Serializable]
    public class RelativityJobException : Exception
    {
        /// <summary>
        /// Carries the failing row's identifier and number alongside its message.
        /// </summary>
        public RelativityJobException(RowError error)
            : base(error.Message)
        {
            Identifier = error.Identifier;
            RowNumber = error.RowNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RelativityJobException"/> class.
        /// </summary>
        protected RelativityJobException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Identifier { get; }

        public long RowNumber { get; }
    }
}
