/*
 * Wraps a failure to compress one file, putting the path and the inner exception's message into
 * its own message and keeping the path for callers.
 */
using System;
using System.Runtime.Serialization;

namespace DiscoveryPortal.DalveVan.Upload
{
    [Serializable]
    public class FileCompressionException : CompressionException
    {
        public FileCompressionException(string path, Exception inner)
            : base($"Failed to compress file {path}. {inner.Message}", inner)
        {
            Path = path;
        }

        protected FileCompressionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public string Path { get; }
    }
}
