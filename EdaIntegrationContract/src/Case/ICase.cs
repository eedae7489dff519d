namespace EdaIntegrationContract.Case
{
    using System;
    using System.Collections.Generic;
    using Import;

    /// <summary>
    /// Processing types
    /// </summary>
    public enum CaseProcessingType
    {
        /// <summary>
        /// The numeric values are explicit, so they may be stored or exchanged. Add members only
        /// with new numbers and never renumber.
        /// </summary>
        Eda = 0,
        TurboImport = 1,
        DalveVan = 2
    }

    /// <summary>
    /// Represents a case within Explore.  Provides access to inventory, indexes, tags and provides base capabilities for exporting data.
    /// </summary>
    public interface ICase
    {
        /// <summary>
        /// Read-only after creation. ICaseManager.Create either takes it or derives it from the
        /// configured base directory and the case name.
        /// </summary>
        string CaseDirectory { get; }
        string Client { get; set; }
        /// <summary>
        /// Nullable because a case may not report a creation time. Callers must handle null and not
        /// assume a value.
        /// </summary>
        DateTime? Created { get; }

        /// <summary>
        /// Gets or sets custodians for this case.
        /// </summary>
        ICustodianManager Custodians { get; }

        /// <summary>
        /// Gets an interface for accessing the date range filter.
        /// </summary>
        Filters.IDateRangeFilterManager DateRangeFilter { get; }

        /// <summary>
        /// Gets an interface for accessing the deduplication.
        /// </summary>
        Filters.IDeduplicationManager Deduplication { get; }
        string Description { get; set; }

        /// <summary>
        /// Gets information on the documents within this case.
        /// </summary>
        Document.IDocumentManager Documents { get; }

        /// <summary>
        /// Gets an interface for managing email threading.
        /// </summary>
        EmailThreading.IEmailThreadingManager EmailThreading { get; }

        /// <summary>
        /// Gets information on exceptions raised during case processing.
        /// </summary>
        Exceptions.IExceptionManager Exceptions { get; }

        /// <summary>
        /// Gets information on exports performed on this case.
        /// </summary>
        Exports.IExportManager Exports { get; }

        /// <summary>
        /// Gets an interface for accessing the file type filter.
        /// </summary>
        Filters.IFileTypeFilterManager FileTypeFilter { get; }
        /// <summary>
        /// Unique key for the case and the value passed to OpenCaseById and Delete.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets import information for this case.
        /// </summary>
        Import.IImportManager Imports { get; }

        /// <summary>
        /// Gets an interface to access the indicies within this case.
        /// </summary>
        Indexing.IIndexManager Index { get; }

        /// <summary>
        /// Exposes the conversion of an EDL case to a Turbo Import case. That conversion changes
        /// which kind of case this is.
        /// </summary>
        EDLConversion.IEDLConversionManager EDLConversion { get; }


        /// <summary>
        /// Specifies if this is the active case.  There can only be only one active case.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Null when the case has no recorded access time.
        /// </summary>
        DateTime? LastAccessed { get; }
        string Name { get; }

        /// <summary>
        /// Gets an interface for accessing the DHash filter.
        /// </summary>
        NearDuplicate.INearDuplicateManager NearDuplicates { get; }

        /// <summary>
        /// Gets an interface for accessing the NIST list.
        /// </summary>
        Filters.INistManager Nist { get; }

        /// <summary>
        /// Gets an interface to acces OCR in this case.
        /// </summary>
        OCR.IOcrManager OCR { get; }


        /// <summary>
        /// Gets the status of all processing.
        /// </summary>
        Process.ProcessingStatus ProcessingStatus { get; }

        /// <summary>
        /// Gets an interface to access general case properties that are not specific to any other manager.
        /// </summary>
        IGeneralCaseProperties Properties { get; }

        /// <summary>
        /// Gets import source information for the given case.
        /// </summary>
        Import.ISourceManager Sources { get; }

        /// <summary>
        /// Gets statistics for this case.
        /// </summary>
        Statistics.IStatisticsManager Statistics { get; }

        /// <summary>
        /// Gets an interface to manage tagging.
        /// </summary>
        Tagging.ITagManager Tags { get; }

        /// <summary>
        /// Returns all background activities that are currently performed on this case.
        /// </summary>
        IEnumerable<string> GetPendingActivities();

        /// <summary>
        /// Updates general case properties.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Provides a list of cases.
    /// </summary>
    public interface ICaseListing
    {
        string Name { get; }
        /// <summary>
        /// A string here, while ICase.Id is a Guid. Parse it before calling OpenCaseById.
        /// </summary>
        string Id { get; }
        string Description { get; }
        string Client { get; }
        string CaseDirectory { get; }
        DateTime? Created { get; }
        DateTime? LastAccessed { get; }

        /// <summary>
        /// Indicates if the case has migrations that need to be implemented.
        /// </summary>
        bool MigrationsRequired { get; }

        /// <summary>
        /// Indicate if the program needs a program update to work with this case.
        /// </summary>
        bool ProgramUpdateRequired { get; }
    }

    /// <summary>
    /// Contains the properties in EDA case that stay outside the scope of controls to main and help maintain compartibility between EDA and TI
    /// </summary>
    public interface IGeneralCaseProperties    
    {
        /// <summary>
        /// Settable like Client and Description. Changes are persisted only through
        /// UpdateProperties or ICaseManager.Update.
        /// </summary>
        string IxvaroCaseDir { get; set; }

        /// <summary>
        /// Read-only through this contract. When true, callers should expect attempts to change
        /// settings to be refused.
        /// </summary>
        bool LockCaseSettings { get; }

        bool ProcessingSessionsEnabled { get; }

        /// <summary>
        /// Holds a time zone identifier string, while ICase.Properties covers settings not owned by
        /// any other manager.
        /// </summary>
        string TimeZoneId { get; set; }
    }

}
