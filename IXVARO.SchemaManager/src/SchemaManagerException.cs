/*
 * Base exception for schema management errors. Its message constructors are internal, so only this
 * assembly can construct it with a message, while the public type lets callers catch every subtype
 * together.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.SchemaManager
{
    [Serializable]
    public class SchemaManagerException : Exception
    {
        internal SchemaManagerException(string message) : base(message)
        {
        }

        internal SchemaManagerException(string message, Exception inner) : base(message, inner)
        {
        }

        protected SchemaManagerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
