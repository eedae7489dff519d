/*
 * Exception that wraps the failure of a migration run under a fixed message, leaving the cause in
 * the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.SchemaManager
{
    [Serializable]
    public class MigrationException : SchemaManagerException
    {
        protected MigrationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public MigrationException(Exception inner) : base("Migrations failed, see inner exception for more information", inner)
        {
        }
    }
}
