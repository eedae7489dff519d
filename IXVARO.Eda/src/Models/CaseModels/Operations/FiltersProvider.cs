/*
 * Builds the filter set for one case and keeps running included, excluded and container tallies
 * for it. The constructor reads the case's turbo-import flag and filter processing level to decide
 * which filters are created and which join AllFilters, so several typed filter properties can stay
 * null. The count and size properties store their values in the case cache under fixed keys rather
 * than in fields. Values written through one instance can therefore be read through any other that
 * shares that cache. The total properties are recomputed from the included and excluded pairs on
 * every read.
 */
namespace IXVARO.Eda.Models.CaseModels.Operations
{
    using IXVARO.Eda.Filters;
    using IXVARO.Eda.Util;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class FiltersProvider : IFiltersProvider
    {
        /// <summary>
        /// Cache keys for the tallies below. Each getter falls back to 0 when its key holds no
        /// value, so renaming a key makes previously stored values read as 0.
        /// </summary>
        private const string CacheItemsContainerCount = "Filters_ItemsContainerCount";
        private const string CacheItemsContainerSize = "Filters_ItemsContainerSize";
        private const string CacheItemsExcludedCount = "Filters_ItemsExcludedCount";
        private const string CacheItemsExcludedFamilyCount = "Filters_ItemsExcludedFamilyCount";
        private const string CacheItemsExcludedFamilySize = "Filters_ItemsExcludedFamilySize";
        private const string CacheItemsExcludedSize = "Filters_ItemsExcludedSize";
        private const string CacheItemsIncludedCount = "Filters_ItemsIncludedCount";
        private const string CacheItemsIncludedFamilyCount = "Filters_ItemsIncludedFamilyCount";
        private const string CacheItemsIncludedFamilySize = "Filters_ItemsIncludedFamilySize";
        private const string CacheItemsIncludedSize = "Filters_ItemsIncludedSize";

        private readonly IEdaCase EdaCase;
        /// <summary>
        /// Filled on the first read of IgnoredContainerFileTypes and reused afterwards.
        /// </summary>
        private ICollection<int> ignoredContainerFileTypes;

        /// <summary>
        /// AllFilters keeps the order of the Add calls: NistFilter, then DuplicatesFilter, then the
        /// filters that depend on the mode.
        /// </summary>
        internal FiltersProvider(IEdaCase edaCase)
        {
            this.EdaCase = edaCase;

            this.AllFilters = new List<Filter>();

            this.NistFilter = new NistFilter(edaCase);
            this.AllFilters.Add(this.NistFilter);

            this.DuplicatesFilter = new DuplicatesFilter(edaCase);
            this.AllFilters.Add(this.DuplicatesFilter);

            // Always created, so this property is never null, but it joins AllFilters only outside
            // turbo import.
            this.CustomFileHashFilter = new CustomFileHashFilter(edaCase);

            // In turbo import, DateRangeFilter and FileTypeFilter are added, while
            // SenderDomainFilter and LanguageFilter stay null.
            if (edaCase.Properties.IsTurboImportProcessing)
            {
                this.DateRangeFilter = new DateRangeFilter(edaCase);
                this.AllFilters.Add(this.DateRangeFilter);

                this.FileTypeFilter = new FileTypeFilter(edaCase);
                this.AllFilters.Add(this.FileTypeFilter);
            }
            else
            {
                this.AllFilters.Add(this.CustomFileHashFilter);

                // Below the Full level, DateRangeFilter, FileTypeFilter, SenderDomainFilter and
                // LanguageFilter all stay null. AllFilters then holds only NistFilter,
                // DuplicatesFilter and CustomFileHashFilter.
                if (edaCase.Properties.FilterProcessingLevel == FilterProcessingLevels.Full) // VELMELIA-1676
                {
                    this.DateRangeFilter = new DateRangeFilter(edaCase);
                    this.AllFilters.Add(this.DateRangeFilter);

                    this.FileTypeFilter = new FileTypeFilter(edaCase);
                    this.AllFilters.Add(this.FileTypeFilter);

                    this.SenderDomainFilter = new SenderDomainFilter(edaCase);
                    this.AllFilters.Add(this.SenderDomainFilter);

                    this.LanguageFilter = new LanguageFilter(edaCase);
                    this.AllFilters.Add(this.LanguageFilter);
                }
            }
        }

        public ICollection<Filter> AllFilters { get; }

        public CustomFileHashFilter CustomFileHashFilter { get; }

        public DateRangeFilter DateRangeFilter { get; }

        public DuplicatesFilter DuplicatesFilter { get; }

        public FileTypeFilter FileTypeFilter { get; }

        public ICollection<int> IgnoredContainerFileTypes
        {
            get
            {
                // Copies the container type list into an array once, so later changes to the
                // source are not seen. Because the result is an array, Add and Remove on this
                // collection are rejected.
                return this.ignoredContainerFileTypes ?? (this.ignoredContainerFileTypes = Dps.ContainerFileTypes.ToArray());
            }
        }

        public int ItemsContainerCount
        {
            get { return this.Cache.GetIntValue(CacheItemsContainerCount, 0); }
            set { this.Cache.SetValue(CacheItemsContainerCount, value); }
        }

        public double ItemsContainerSize
        {
            get { return this.Cache.GetDoubleValue(CacheItemsContainerSize, 0); }
            set { this.Cache.SetValue(CacheItemsContainerSize, value); }
        }

        public int ItemsExcludedCount
        {
            get { return this.Cache.GetIntValue(CacheItemsExcludedCount, 0); }
            set { this.Cache.SetValue(CacheItemsExcludedCount, value); }
        }

        public int ItemsExcludedFamilyCount
        {
            get { return this.Cache.GetIntValue(CacheItemsExcludedFamilyCount, 0); }
            set { this.Cache.SetValue(CacheItemsExcludedFamilyCount, value); }
        }

        public double ItemsExcludedFamilySize
        {
            get { return this.Cache.GetDoubleValue(CacheItemsExcludedFamilySize, 0); }
            set { this.Cache.SetValue(CacheItemsExcludedFamilySize, value); }
        }

        public double ItemsExcludedSize
        {
            get { return this.Cache.GetDoubleValue(CacheItemsExcludedSize, 0); }
            set { this.Cache.SetValue(CacheItemsExcludedSize, value); }
        }

        public int ItemsIncludedCount
        {
            get { return this.Cache.GetIntValue(CacheItemsIncludedCount, 0); }
            set { this.Cache.SetValue(CacheItemsIncludedCount, value); }
        }

        public int ItemsIncludedFamilyCount
        {
            get { return this.Cache.GetIntValue(CacheItemsIncludedFamilyCount, 0); }
            set { this.Cache.SetValue(CacheItemsIncludedFamilyCount, value); }
        }

        public double ItemsIncludedFamilySize
        {
            get { return this.Cache.GetDoubleValue(CacheItemsIncludedFamilySize, 0); }
            set { this.Cache.SetValue(CacheItemsIncludedFamilySize, value); }
        }

        public double ItemsIncludedSize
        {
            get { return this.Cache.GetDoubleValue(CacheItemsIncludedSize, 0); }
            set { this.Cache.SetValue(CacheItemsIncludedSize, value); }
        }

        /// <summary>
        /// Computed on each read, for example 40 included plus 10 excluded gives 50. No stored
        /// total has to be kept in step.
        /// </summary>
        public int ItemsTotalCount
        {
            get { return this.ItemsIncludedCount + this.ItemsExcludedCount; }
        }

        public int ItemsTotalFamilyCount
        {
            get { return this.ItemsIncludedFamilyCount + this.ItemsExcludedFamilyCount; }
        }

        public double ItemsTotalFamilySize
        {
            get { return this.ItemsIncludedFamilySize + this.ItemsExcludedFamilySize; }
        }

        public double ItemsTotalSize
        {
            get { return this.ItemsIncludedSize + this.ItemsExcludedSize; }
        }

        public LanguageFilter LanguageFilter { get; }

        public NistFilter NistFilter { get; }

        public SenderDomainFilter SenderDomainFilter { get; }

        /// <summary>
        /// Resolved through the case on every access, so all tallies live in the case's own cache.
        /// </summary>
        private CaseCache Cache => EdaCase.Cache;
    }
}
