/*
 * Exception types for this SQL library. Each builds its whole message in its constructor and
 * derives from one abstract base, so callers can catch them all together.
 */
using System;
using System.Data;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// Abstract with a protected constructor, so only the types below are ever thrown. Each carries
    /// just a message.
    /// </summary>
    public abstract class GenUtilsSqlException : Exception
    {
        protected GenUtilsSqlException(string message)
            : base(message) { }
    }

    [Serializable]
    public sealed class DatabaseVersionException : GenUtilsSqlException
    {
        public DatabaseVersionException(string message) : base(message) { }
    }

    [Serializable]
    public sealed class SqlValueNullException : GenUtilsSqlException
    {
        /// <summary>
        /// Thrown by the strict DbDataReader getters when a column holds DBNull.
        /// </summary>
        public SqlValueNullException(string message) : base(message) { }
    }

    [Serializable]
    public sealed class NoResultParserException : GenUtilsSqlException
    {
        /// <summary>
        /// The message names the requested type through its ToString.
        /// </summary>
        public NoResultParserException(Type parserReturnType) : base($"No ResultParser was provided and no default ResultParser exists for type: {parserReturnType.ToString()}") { }
    }

    [Serializable]
    public sealed class DbParameterTypeMismatchException : GenUtilsSqlException
    {
        /// <summary>
        /// There are two overloads, so DbType and SqlDbType mismatches produce the same message
        /// text.
        /// </summary>
        public DbParameterTypeMismatchException(DbType expectedType, DbType actualType) : base($"Attempt to update DbParameter value failed as the expected type ({expectedType}) does not match the actual type of the existing DbParameter ({actualType}).") { }
        public DbParameterTypeMismatchException(SqlDbType expectedType, SqlDbType actualType) : base($"Attempt to update DbParameter value failed as the expected type ({expectedType}) does not match the actual type of the existing DbParameter ({actualType}).") { }
    }

    [Serializable]
    public sealed class DbParameterAlreadyExists : GenUtilsSqlException
    {
        public DbParameterAlreadyExists(string paramName) : base($"A parameter with the name {paramName} already exists.") { }
    }

    [Serializable]
    public sealed class NoValidExecutionTargetException : GenUtilsSqlException
    {
        /// <summary>
        /// The message includes the item count that no target's threshold exceeded.
        /// </summary>
        public NoValidExecutionTargetException(int countOfItems) : base($"There are no valid execution targets that have a threshold of more than the count of items to be executed ({countOfItems})") { }
    }

    [Serializable]
    public sealed class DuplicateExecutionTargetException : GenUtilsSqlException
    {
        /// <summary>
        /// The message reports the threshold that was already taken.
        /// </summary>
        public DuplicateExecutionTargetException(int threshold) : base($"There is already an execution target with a threshold of {threshold}.") { }
    }

    public sealed class MustBeMsSqlServerDatabase : GenUtilsSqlException
    {
        public MustBeMsSqlServerDatabase(string message) : base(message) { }
    }

    public sealed class InvalidTypeException : GenUtilsSqlException
    {
        /// <summary>
        /// All three strings are placed into the message exactly as given.
        /// </summary>
        public InvalidTypeException(string parameterName, string expectedType, string actualType) : base($"Only a {expectedType} type may be passed in for {parameterName}, but a {actualType} type was supplied.") { }
    }

}
