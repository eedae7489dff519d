/*
 * Wraps one database connector with a SqlDatabase built on it and refuses to finish construction
 * unless the schema manager reports the Near Native schema as up to date. Both properties are set
 * before CheckSchema runs. Any status other than UpToDate throws out of the constructor, so no
 * instance exists for a database that needs creation or migration.
 */
namespace NearNativeImagingLib
{
    #region Using Directives

    using VELMELIA.GenUtils.Sql;
    using IXVARO.SchemaManager;
    using System;

    #endregion

    internal class ApiEnvironment
    {
        public ApiEnvironment(DbConnector imgConnector)
        {
            ImagingConnector = imgConnector;
            // RepositoryDatabase is built from the same connector that the schema check uses, so
            // queries and validation target one database.
            RepositoryDatabase = new SqlDatabase(imgConnector);
            CheckSchema();
        }

        public DbConnector ImagingConnector { get; set; }
        public SqlDatabase RepositoryDatabase { get; set; }

        /// <summary>
        /// Validates the Near Native database schema.
        /// </summary>
        private void CheckSchema()
        {
            string validationMessage;
            var status = Factory.GetNearNativeSchemaManager(ImagingConnector).GetMigrationStatus();
            // Only UpToDate leaves the message empty. Every other status, including values added to
            // the enum later, ends up in the throw below.
            switch (status)
            {
                case MigrationStatus.UpToDate:
                    validationMessage = string.Empty;
                    break;

                case MigrationStatus.CreateRequired:
                    validationMessage = "Near Native database schema does not exist.";
                    break;

                case MigrationStatus.MigrationRequired:
                    validationMessage = "Near Native database schema migrations are required.";
                    break;

                case MigrationStatus.ProgramUpdateRequired:
                    validationMessage = "Near Native database schema was created by a newer version of the program. That version, or higher, must be installed on this machine.";
                    break;

                default:
                    validationMessage = "Unknown error occurred validating Near Native database schema.";
                    break;
            }
            // The empty message is the only signal of success; any assigned text becomes a plain
            // Exception.
            if (!string.IsNullOrEmpty(validationMessage))
            {
                throw new Exception(validationMessage);
            }
        }
    }
}
