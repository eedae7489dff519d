/*
 * Exception type for INI serialization errors, optionally wrapping the underlying cause.
 */
using System;

namespace VELMELIA.GenUtils
{
    public class IniSerializationException : Exception
    {
        public IniSerializationException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
