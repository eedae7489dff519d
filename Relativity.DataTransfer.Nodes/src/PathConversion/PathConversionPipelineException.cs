/*
 * Exception for failures in the path conversion pipeline. The parameterless constructor supplies a
 * default message, and the protected constructor supports serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Relativity.DataTransfer.Nodes.PathConversion
{
    [Serializable]
    public class PathConversionPipelineException : Exception
    {
        public PathConversionPipelineException() : base("Path conversion pipeline is broken.")
        {
        }

        public PathConversionPipelineException(string message) : base(message)
        {
        }

        public PathConversionPipelineException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed so a [Serializable] exception can be rebuilt from SerializationInfo.
        /// </summary>
        protected PathConversionPipelineException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
