/*
 * Exception raised when a connection test against the database server fails; it keeps the
 * connector that was tried, so a caller can report which server or database could not be reached.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.SchemaManager
{
    [Serializable]
    public class CannotConnectException : SchemaManagerException
    {
        protected CannotConnectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        internal CannotConnectException(VELMELIA.GenUtils.Sql.DbConnector databaseConnector, Exception inner) : base("Unable to connect to database server.", inner)
        {
            Connector = databaseConnector;
        }
        public VELMELIA.GenUtils.Sql.DbConnector Connector { get; }
    }
}
