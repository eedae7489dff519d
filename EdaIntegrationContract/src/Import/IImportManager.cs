namespace EdaIntegrationContract.Import
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides access to manage import sets within a case.
    /// </summary>
    public interface IImportManager
    {
        /// <summary>
        /// Gets information for working on import sets.
        /// </summary>
        IImportSetManager ImportSets { get; }

        /// <summary>
        /// Gets import properties.
        /// </summary>
        IImportProperties Properties { get; }

        /// <summary>
        /// Updates property settings.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Properties for import data.
    /// </summary>
    public interface IImportProperties
    {
        /// <summary>
        /// Gets or sets a value indicating whether assigns the suspect extensions.
        /// </summary>
        bool AssignSuspectExtensions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the extract compound documents.
        /// </summary>
        bool ExpandCompoundDocuments { get; set; }

        /// <summary>
        /// Gets or sets a value.
        /// </summary>
        bool ExtractCustomMetadataOffice { get; set; }

        /// <summary>
        /// Gets or sets a value.
        /// </summary>
        bool ExtractExifMetadata { get; set; }

        /// <summary>
        /// Gets or sets a value.
        /// </summary>
        bool LanguageRecognitionCommonLanguages { get; set; }

        /// <summary>
        /// Gets or sets a value.
        /// </summary>
        bool LanguageRecognitionEnabled { get; set; }

        /// <summary>
        /// Indicates whether plugins are allowed to hint at the presence of hidden text within a document
        /// and if such documents should be identified.  If false those plugins will not be used.  If true plugins will be used
        /// and may result documents being marked containing hidden text.
        /// </summary>
        bool IdentifyHiddenText { get; set; }

        /// <summary>
        /// Gets or sets the maximum analysis agents.
        /// </summary>
        int MaxAnalysisAgents { get; set; }

        /// <summary>
        /// Gets the maximum number of passwords.
        /// </summary>
        int MaxPasswords { get; }

        /// <summary>
        /// Gets or sets the passwords.
        /// </summary>
        IEnumerable<string> Passwords { get; set; }

        /// <summary>
        /// Determines whether to import chats for UFDR import
        /// </summary>
        bool UfdrImportChats { get; set; }

        /// <summary>
        /// Determines whether to import call logs for UFDR import
        /// </summary>
        bool UfdrImportCallLogs { get; set; }

        /// <summary>
        /// Determines whether to import voice mails for UFDR import
        /// </summary>
        bool UfdrImportVoiceMails { get; set; }

        /// <summary>
        /// Max size of a single attachment to import in MBs
        /// </summary>
        int UfdrMaxAttachmentSizeMB { get; set; }
    }
}
