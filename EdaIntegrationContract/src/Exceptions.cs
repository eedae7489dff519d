namespace EdaIntegrationContract
{
    using System;

    /// <summary>
    /// Provides information on exceptions encountered during processing
    /// </summary>
    public class EdaApiException : Exception
    {
        /// <summary>
        /// Raised for general failures in the contract. The inner-exception overload keeps the
        /// underlying cause, so wrapping code should use it rather than flatten the cause into the
        /// message.
        /// </summary>
        public EdaApiException(string message) : base(message) { }
        public EdaApiException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Thrown when attempting to connect to an EDA case configuration requiring upgrades.
    /// </summary>
    public class MigrationsRequiredException : Exception
    {
        /// <summary>
        /// Signals that the case schema is behind. ICaseListing.MigrationsRequired shows this in
        /// advance, and opening with runMigrations set is the way to proceed.
        /// </summary>
        public MigrationsRequiredException(string message) : base(message) { }
        public MigrationsRequiredException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Thrown when the program must be updated to work with an EDA case.
    /// </summary>
    public class ProgramUpdateRequiredException : Exception
    {
        /// <summary>
        /// The reverse of MigrationsRequiredException: the case is ahead of this program.
        /// ICaseListing.ProgramUpdateRequired reports it before an open is attempted.
        /// </summary>
        public ProgramUpdateRequiredException(string message) : base(message) { }
        public ProgramUpdateRequiredException(string message, Exception innerException) : base(message, innerException) { }
    }
}
