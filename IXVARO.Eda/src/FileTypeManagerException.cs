/*
 * A sealed, serializable exception type whose constructors all chain to the message-and-inner
 * form. A missing message leaves the base Exception's default text.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
    [Serializable]
    public sealed class FileTypeManagerException: Exception
    {
        public FileTypeManagerException() : this(null)
        {

        }

        public FileTypeManagerException(string message) : this(message, null)
        {

        }

        public FileTypeManagerException(string message, Exception innerException) : base(message, innerException)
        {

        }

        FileTypeManagerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {

        }
    }
}
