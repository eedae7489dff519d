/*
 * Raised when an operation finds a migration status other than the one it needs; for example,
 * expecting CreateRequired and finding UpToDate gives "Invalid status, expected CreateRequired,
 * but found UpToDate".
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.SchemaManager
{
    [Serializable]
    public class InvalidSchemaStatusException : SchemaManagerException
    {
        public InvalidSchemaStatusException(MigrationStatus expected, MigrationStatus actual) : base(
            $"Invalid status, expected {expected.ToString()}, but found {actual.ToString()}")
        {
        }

        protected InvalidSchemaStatusException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
