/*
 * Three serializable exception types deriving from DbException, so handlers that catch DbException
 * also catch them. Two of them expose static factories that build an instance with a fixed message
 * for either the management database or the case database.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
    [Serializable]
    public class SchemaMigrationException : DbException
    {
        public SchemaMigrationException() { }
        public SchemaMigrationException(string message) : base(message) { }
        public SchemaMigrationException(string message, Exception inner) : base(message, inner) { }
        protected SchemaMigrationException(
            SerializationInfo info,
            StreamingContext context) : base(info, context) { }
    }


    [Serializable]
	public class MigrationsRequiredException : DbException
	{
	    /// <summary>
	    /// A public factory for the management-database variant. The caller throws the result, as
	    /// in throw MigrationsRequiredException.ManagementMigrationsRequired().
	    /// </summary>
	    public static MigrationsRequiredException ManagementMigrationsRequired()
        {
            return new MigrationsRequiredException("Data upgrades are required for the management database");
        }

        /// <summary>
        /// Internal and typed as Exception, so only this assembly builds the case variant. Both
        /// variants share one type and differ only in their message.
        /// </summary>
        internal static Exception CaseMigrationsRequired()
        {
            return new MigrationsRequiredException("Data upgrades are required for the case database");
        }

        public MigrationsRequiredException() { }
	    public MigrationsRequiredException(string message) : base(message) { }
	    public MigrationsRequiredException(string message, Exception inner) : base(message, inner) { }
        protected MigrationsRequiredException(
			SerializationInfo info,
			StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class ProgramUpdateRequiredException : DbException
	{
		/// <summary>
		/// Same pattern as MigrationsRequiredException: a public management factory and an internal
		/// case factory that can be told apart only by their messages.
		/// </summary>
		public static ProgramUpdateRequiredException ManagementProgramUpdateRequired()
		{
			return new ProgramUpdateRequiredException("The management database was created/opened by a newer version of the program. That version, or higher, must be installed on this machine.");
		}

		internal static Exception CaseProgramUpdateRequired()
		{
			return new ProgramUpdateRequiredException("This case was created/opened by a newer version of the program. That version, or higher, must be installed on this machine before opening this case.");
		}

		public ProgramUpdateRequiredException() { }
		public ProgramUpdateRequiredException(string message) : base(message) { }
		public ProgramUpdateRequiredException(string message, Exception inner) : base(message, inner) { }
		protected ProgramUpdateRequiredException(
			SerializationInfo info,
			StreamingContext context) : base(info, context) { }
	}
}
