namespace EdaIntegrationContract.Exports
{
    /// <summary>
    /// Indicates the supported export data formats
    /// </summary>
    public enum LoadFileFormat
    {
        /// <summary>
        /// None = 0 is the default, so a new config generates no load file until this is set.
        /// </summary>
        None = 0,
        EDRM,
        DAT,
        Impact = 3,
        Concordance = 4
    }

    /// <summary>
    /// <para>Determines the method that should be used for email item ordering.  <seealso cref="IExportConfig"/></para>
    /// </summary>
    public enum EmailItemOrderBy
    {
        /// <summary>
        /// SentOnOldestToNewest is value 0, so it is the default email order.
        /// </summary>
        SentOnOldestToNewest,
        SentOnNewestToOldest,
        SentDateTimeUsingReceivedInDisplayTZ,
        TimezoneOffsetSenderTime
    }

    /// <summary>
    /// <para>Specifies the message Body type format for PreciseExport</para>
    /// <para>Used by:</para>
    /// <para><seealso cref="IExportConfig.MessageFormat"/></para>
    /// <para><seealso cref="IExportConfig.AuxiliaryMessageFormat"/></para>
    /// </summary>
    public enum ExportMessageFormat
    {
        /// <summary>
        /// Native is value 0 and the default. MessageFormat set to Native requires
        /// AuxiliaryMessageFormat to be something other than Native.
        /// </summary>
        Native,
        Html,
        HtmlOrMhtml,
        Mhtml,
        TextFromWebBrowser,
        TextFromMessage,
        None
    }

    /// <summary>
    /// Specifies what subset of the documents should be included in the export.  For example, Tagged indicates that only documents included in one or more of the tags
    /// specified on the ExportConfig.
    /// </summary>
    public enum ExportScope
    {
        /// <summary>
        /// Tagged is the default scope. With Tagged and no TagsToInclude, no item matches an
        /// include tag.
        /// </summary>
        Tagged = 0,
        Filtered
    }

    /// <summary>
    /// Specifies criteria used to sort the collection of custodians <see cref="IExportConfig"/>
    /// </summary>
    public enum ExportSetOrderBy
    {
        /// <summary>
        /// Sorts based on order: Custodian -> session -> source
        /// </summary>
        Custodian = 0,

        /// <summary>
        /// Sorts based on order: session -> Custodian -> source
        /// </summary>
        Session = 1,

        /// <summary>
        /// Sorts based on order: source -> Custodian -> session 
        /// </summary>
        Source = 2,
        SortByDocumentAttachmentLevel = 3,
        SortByDocumentLevelSortOrder = 4,
        InventoryNumber = 5,
        IxvaroBatesNumber = 7
    }

    /// <summary>
    /// Represents the current state of the export
    /// </summary>
    public enum ExportState
    {
        /// <summary>
        /// Export has not been completed.  Has been started.
        /// </summary>
        Pending,

        /// <summary>
        /// A batch in the export is currently processing
        /// </summary>
        InProgress,

        /// <summary>
        /// Export has completed.
        /// </summary>
        Complete,

        /// <summary>
        /// Export stopped due to an unrecoverable exception.
        /// </summary>
        ExceptionOccurred,

        /// <summary>
        /// A stop was requested and the export is winding down.
        /// </summary>
        Stopping,
    }

    /// <summary>
    /// Specifies how the export will be performed.
    /// </summary>
    public enum ExportType
    {
        /// <summary>
        /// Native is the default export type and is passed to IExportManager.Create.
        /// </summary>
        Native = 0,
        IXVARODirect,
        PriviDorDirect,
        Imaging,
        Pdf,
        DalveVan,
    }
}
