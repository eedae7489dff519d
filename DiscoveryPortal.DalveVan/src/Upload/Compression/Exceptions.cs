/*
 * Defines the exception types for compression failures. One carries a message and an optional
 * inner exception, and a subtype also keeps the path of the file that failed. Both have
 * serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.DalveVan.Upload.Compression
{
    [Serializable]
    public class Exceptions : Exception
    {
        public Exceptions(string message)
            : base(message) { }

        public Exceptions(string message, Exception inner)
            : base(message, inner) { }

        protected Exceptions(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    [Serializable]
    public class FileCompressionException : Exceptions
    {
        public FileCompressionException(string path, Exception inner)
            : base($"Failed to compress file {path}. {inner.Message}", inner)
        {
            Path = path;
        }

        protected FileCompressionException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public string Path { get; }
    }
}
