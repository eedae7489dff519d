namespace EdaIntegrationContract.Filters
{
    using System;

    /// <summary>
    /// Methods available for deduplication.
    /// </summary>
    public enum DeduplicationMethod
    {
        /// <summary>
        /// The custodian variants compare hashes within a custodian only. Identical files held by
        /// different custodians are therefore not deduplicated against each other.
        /// </summary>
        Md5 = 0,
        Sha1 = 1,
        Md5Custodian = 2,
        Sha1Custodian = 3,
        FileName = 4,
        Hash = 5,
        FileNameAndHash = 6,
        PathAndHash = 7
    }

    /// <summary>
    /// Deduplication state of a document.
    /// </summary>
    public enum DeduplicationStatus
    {
        /// <summary>
        /// NotDeduped (0) means deduplication has not run. It is the default and is not the same as
        /// NotDuplicate.
        /// </summary>
        NotDeduped = 0,
        PrimaryDuplicate = 1,
        ChildDuplicate = 2,
        NotDuplicate = 3
    }

    /// <summary>
    /// Represents a single date filter definition.
    /// </summary>
    /// <remarks>
    /// Conceptually, a filter is defined between two time domains, i.e. one that is open on one side or the other.  Consequently,
    /// one filter is applied with the <see cref="IDateRangeFilterManager.AddDateRangeFilter"/> method.
    /// 
    /// When a filter is open on the bottom, e.g. before 1999-12-31, the initial/starting date/time of the filter is one tick
    /// before the beginning of the day of <see cref="EndDate"/>.
    /// 
    /// If the filter is open on the top side, e.g. after 2011-03-01, the terminal/ending date/time of the filter is one tick before
    /// the beginning of the day immediately after <see cref="StartDate"/>.
    /// 
    /// Therefore, conceptually, the two open ended filters above are defined as:
    /// 
    /// <br/><code><![CDATA[ DateRangeFilter(0001-01-01, 1999-12-31) ]]></code>
    /// <br/><code><![CDATA[ DateRangeFilter(2011-03-01, 9999-12-31) ]]></code>
    /// 
    /// Two closed ended date/time domain filters are simply defined where suggested without significant caveat:
    /// 
    /// <br/><code><![CDATA[ DateRangeFilter(2009-01-31, 2009-04-30) ]]></code>
    /// <br/><code><![CDATA[ DateRangeFilter(2010, 2012) ]]></code>
    /// 
    /// The range of time included in any single filter definition will always be at least a day long.  Consequently, filtering is permissive.
    /// A given DateTime value at midnight (0:00) and ending in 000 ticks falls within the range.  The filter does not guarantee that each
    /// value within the filter range will be met.  Rather, the assurance is that each documnet that will be found in filter exists somewhere
    /// (or nowhere) between the extremes of the range.
    /// 
    /// For example, <code><![CDATA[ DateRangeFilter(2009-01-31, 2009-04-30) ]]></code> can yield the same accepted documents in Explore
    /// as <code><![CDATA[ DataRangeFilter(2009-02-01 12:34:00, 2009-05-01) ]]></code>.  There are some situations, such as leap year, in which
    /// the results are the same but the filter has always explicitly allowed for both extremes.  This behavior results from allowing the filter
    /// to be applied in both the date and time domain.  Therefore,
    /// 
    /// <list type="bullet">
    /// <item>All valid documents meeting both intepretations of the filter will be applied to filter;</item>
    /// <item>Documents with invalid dates will never be excluded;</item>
    /// <item>Results that appear to contradict the tighter interpretation of the filter will be allowed; setting a filter to midnight and looking for midnight may result in midnight and 3s, 10s, 11ms, etc.</item>
    /// </list>
    /// </remarks>
    public interface IDateRangeFilterDefinition
    {
        /// <summary>
        /// Gets or sets the filter End date.
        /// </summary>
        DateTime? EndDate { get; set; }

        /// <summary>
        /// Gets or sets the filter id.
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// <para>Gets or sets a value indicating whether filter should exclude when date resolves within filter range.</para>
        /// <para>If null the program will assume items are excluded.</para>
        /// </summary>
        bool? IncludeItems { get; set; }

        /// <summary>
        /// Gets or sets the filter start date.
        /// </summary>
        DateTime? StartDate { get; set; }
    }

    /// <summary>
    /// Provides access to the date range filter.
    /// </summary>
    /// <remarks>
    /// The main pattern for working with filters is to AddDateRangeFilter() and then acquire the IDateRangeFilterDefinition
    /// object that is returned under the covers.  However, if multiple filters are to be added an effeciency can be realized
    /// by turning off the resolving of filters that occurs when adding a single filter.</remarks>
    public interface IDateRangeFilterManager
    {
        /// <summary>
        /// Adds a date range filter which is set and persisted on the database. So users and iscan sessions get the same
        /// date range filter when opening the iscan from the same case database.
        /// </summary>
        /// <param name="startDate">Filter start date.</param>
        /// <param name="endDate">Filter end date.</param>
        /// <param name="includeItems">Whether to include emails <see cref="IDateRangeFilterDefinition.IncludeItems"/>.</param>
        /// <param name="runResolveFilters">Should resolve filter be run when add a filter. when adding more than one filter, you should turn it off to save time</param>
        /// <returns>Returns recently added filter</returns>
        /// <exception cref="FilterErrorException">Unable to add filter.</exception>
        IDateRangeFilterDefinition AddDateRangeFilter(DateTime startDate, DateTime endDate, bool includeItems = true, bool runResolveFilters = true);

        /// <summary>
        /// Deletes all date range filters from the database. Also updates filter results to reflect this.
        /// </summary>
        void DeleteAllDateRangeFilters();

        /// <summary>Deletes the date range filter from the database.</summary>
        /// <param name="filterDefinition">The date range filter definition to delete.</param>
        void DeleteDateRangeFilter(IDateRangeFilterDefinition filterDefinition);

        /// <summary>Deletes a collection of date range filters from the database.</summary>
        /// <param name="filterDefinitions">The date range filters to delete.</param>
        void DeleteDateRangeFilters(System.Collections.Generic.IEnumerable<IDateRangeFilterDefinition> filterDefinitions);

        /// <summary>Gets all labeled (stored) date range filter definitions for given case.</summary>
        System.Collections.Generic.IEnumerable<IDateRangeFilterDefinition> GetAllDateRangeFilters();
    }

    /// <summary>
    /// Provides access to the deduplication process
    /// </summary>
    public interface IDeduplicationManager
    {
        /// <summary>
        /// Gets deduplication properties of the <see cref="IDeduplicationManager"/>
        /// </summary>
        IDeduplicationProperties Properties { get; }

        /// <summary>
        /// Updates the <see cref="Properties"/> in the case.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>Provides access to deduplication settings.</summary>
    public interface IDeduplicationProperties
    {
        /// <summary>Gets a value indicating whether deduplication is enabled.</summary>
        /// <remarks>
        /// Deduplication will apply to the case if and only if <see cref="DeduplicationEnabled"/> is
        /// <c>true</c> and the filter has been otherwise resolved.
        /// </remarks>
        bool DeduplicationEnabled { get; set; }

        /// <summary>Gets the deduplication method to use.</summary>
        DeduplicationMethod DeduplicationMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether duplicate prioritization is enabled.
        /// When enabled if files are determined to be duplicates that are not enabled for export due to other filters configurations
        /// the program will elevate the precedence of these files to be included in exports.
        /// </summary>
        bool DuplicatePrioritizationEnabled { get; set; }

        /// <summary>
        /// <para>Gets or sets a value indicating whether duplicates other than primary, representative items will be included in a filter.</para>
        /// <para>This value is a filter-specific setting.  An independet instance of Explore can have different setting specified for the basic filter, as well as
        /// group, custodian and other aggregated deduplication filters.</para>
        /// </summary>
        bool IncludeDuplicates { get; set; }
    }

    /// <summary>
    /// Management interface for file type filters in scripted processing.
    /// </summary>
    public interface IFileTypeFilterManager
    {
        /// <summary>
        /// Gets the file type filter enabled properties.
        /// </summary>
        IFileTypeFilterProperties Properties { get; }

        /// <summary>
        /// Returns a value indicating if the file type filters has been configured.  If this returns false the Properties
        /// interface has not been setup and will return defaults.  Use the check to determine whether or not to call Properties.Update with
        /// modified values to configure this filter.
        /// </summary>
        bool IsFileTypeManagementConfigured();

        /// <summary>
        /// Updates the file type filter properties.  If there has never been a call to configure file type filter, use IsFileTypeManagementConfigured to
        /// determine if it has been configured.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Specifies properties for the file type filter.
    /// </summary>
    public interface IFileTypeFilterProperties
    {
        /// <summary>
        /// Gets or sets a value indicating whether the file type filter is enabled.
        /// </summary>
        bool FileTypeFilteringEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether unspecified file types are to be included for all actions in filters.
        /// </summary>
        bool IncludeUnspecifiedFileTypes { get; set; }
    }

    /// <summary>
    /// Provides access to manage NIST filtering.
    /// </summary>
    public interface INistManager
    {
        /// <summary>
        /// Gets the NIST properties.
        /// </summary>
        INistProperties Properties { get; }

        /// <summary>
        /// Indicates if NIST filtering is configured.
        /// </summary>
        bool IsNistConfigured();

        /// <summary>
        /// Updates the properties of the NIST filter.
        /// </summary>
        void UpdateProperties();
    }

    /// <summary>
    /// Provides the settings for NIST filtering.
    /// </summary>
    public interface INistProperties
    {
        /// <summary>
        /// Gets or sets a value indicating whether items are included if matched as known.
        /// </summary>
        bool IncludeItems { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether NIST filtering is enabled.
        /// </summary>
        bool NistEnabled { get; set; }
    }
}
