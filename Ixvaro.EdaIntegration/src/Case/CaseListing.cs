/*
 * Read-only snapshot of a stored case listing, exposed through the contract. The migration and
 * program-update flags are worked out once, when it is built. It is the object CaseManager returns
 * when listing cases.
 */
using System;
using EdaIntegrationContract.Case;
using IXVARO.Eda;
using IXVARO.EdaData.Management;

namespace Ixvaro.EdaIntegration.Case
{
    public class CaseListing : ICaseListing
    {
        internal CaseListing(EdaCaseListing edaCaseListing)
        {
            CaseDirectory = edaCaseListing.HomeDir;
            Client = edaCaseListing.Client;
            Created = edaCaseListing.Created;
            Description = edaCaseListing.Description;
            // Kept as the raw string, unlike Case.Id, so a listing with a malformed Uuid can still
            // be listed without a parse error.
            Id = edaCaseListing.Uuid;
            LastAccessed = edaCaseListing.LastOpened;
            Name = edaCaseListing.Name;
            // Both flags are evaluated once here, so they reflect the case state at the time the
            // listing was built, not when they are read.
            MigrationsRequired = edaCaseListing.IsSchemaMigrationsRequired();
            ProgramUpdateRequired = edaCaseListing.IsProgramUpdateRequired();
        }

        public string CaseDirectory { get; private set; }

        public string Client { get; private set; }

        public DateTime? Created { get; private set; }

        public string Description { get; private set; }

        public string Id { get; private set; }

        public DateTime? LastAccessed { get; private set; }

        public string Name { get; private set; }
        
        public bool MigrationsRequired { get; private set; }

        /// <summary>
        /// Indicates the version of EDA that created this case is
        /// newer than this version of EDA
        /// </summary>
        public bool ProgramUpdateRequired { get; }
    }
}
