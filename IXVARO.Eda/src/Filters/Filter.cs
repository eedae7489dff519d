/*
 * Base class for item filters. It gives each filter a name, enablement and counts of items and
 * family members included and excluded, by number and by size. These counts are kept in the case
 * cache under the key FilterName_property, so they live outside the filter object. A subclass
 * supplies FilterName and a paged query, which GetLazyQuery wraps in a lazy query sized by the
 * definition's Count.
 */
namespace IXVARO.Eda.Filters
{
    using IXVARO.Eda.Data;
    using IXVARO.Eda.Models;
    using IXVARO.EdaData.Filtering;

    using System;
    using System.Collections.Generic;

    public abstract class Filter
    {
        protected Filter(IXVARO.Eda.Models.IEdaCase edaCase, string displayName, string description)
        {
            this.EdaCase = edaCase;
            this.DisplayName = displayName;
            this.Description = description;
        }
        public abstract string FilterName
        {
            get;
        }
        public string Description
        {
            get;
        }
        public string DisplayName
        {
            get;
        }
        public virtual bool IsEnabled
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Asks the filter model with this filter's name; the false argument's meaning is defined
        /// there.
        /// </summary>
        public virtual bool IsExcludingItems
        {
            get
            {
                return EdaCase.FiltersModel.IsFilterExcludingItems(FilterName, false);
            }
        }
        /// <summary>
        /// Each property reads and writes the case cache rather than a field. For example,
        /// FileTypeFilter's value lives under "FileTypeFilter_ItemsExcludedCount", so two instances
        /// for the same case share it.
        /// </summary>
        public int ItemsExcludedCount
        {
            get
            {
                return Cache.GetIntValue(GetCacheName("ItemsExcludedCount"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsExcludedCount"), value);
            }
        }
        public int ItemsExcludedFamilyCount
        {
            get
            {
                return Cache.GetIntValue(GetCacheName("ItemsExcludedFamilyCount"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsExcludedFamilyCount"), value);
            }
        }
        public long ItemsExcludedFamilySize
        {
            get
            {
                return Cache.GetLongValue(GetCacheName("ItemsExcludedFamilySize"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsExcludedFamilySize"), value);
            }
        }
        public long ItemsExcludedSize
        {
            get
            {
                return Cache.GetLongValue(GetCacheName("ItemsExcludedSize"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsExcludedSize"), value);
            }
        }
        public int ItemsIncludedCount
        {
            get
            {
                return Cache.GetIntValue(GetCacheName("ItemsIncludedCount"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsIncludedCount"), value);
            }
        }
        public int ItemsIncludedFamilyCount
        {
            get
            {
                return Cache.GetIntValue(GetCacheName("ItemsIncludedFamilyCount"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsIncludedFamilyCount"), value);
            }
        }
        public long ItemsIncludedFamilySize
        {
            get
            {
                return Cache.GetLongValue(GetCacheName("ItemsIncludedFamilySize"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsIncludedFamilySize"), value);
            }
        }
        public long ItemsIncludedSize
        {
            get
            {
                return Cache.GetLongValue(GetCacheName("ItemsIncludedSize"));
            }
            set
            {
                Cache.SetValue(GetCacheName("ItemsIncludedSize"), value);
            }
        }
        /// <summary>
        /// The total properties are computed on every read as included plus excluded and have no
        /// storage of their own.
        /// </summary>
        public int ItemsTotalCount
        {
            get
            {
                return (ItemsIncludedCount + ItemsExcludedCount);
            }
        }
        public int ItemsTotalFamilyCount
        {
            get
            {
                return (ItemsIncludedFamilyCount + ItemsExcludedFamilyCount);
            }
        }
        public long ItemsTotalFamilySize
        {
            get
            {
                return (ItemsIncludedFamilySize + ItemsExcludedFamilySize);
            }
        }
        public long ItemsTotalSize
        {
            get
            {
                return (ItemsIncludedSize + ItemsExcludedSize);
            }
        }
        protected IXVARO.Eda.Models.IEdaCase EdaCase
        {
            get;
        }
        private CaseCache Cache
        {
            get
            {
                return EdaCase.Cache;
            }
        }
        public System.Collections.Generic.ICollection<IXVARO.EdaData.Filtering.FilterDefinition> GetFilterDefinitions()
        {
            return EdaCase.FiltersModel.GetFilterDefinitions(FilterName);
        }
        /// <summary>
        /// The paged function from the subclass is called as pages are needed;
        /// filterDefinition.Count supplies the expected total.
        /// </summary>
        public IXVARO.Eda.Data.LazyQuery<IXVARO.EdaData.Inventory.InventoryItem> GetLazyQuery(IXVARO.EdaData.Filtering.FilterDefinition filterDefinition)
        {
            return new IXVARO.Eda.Data.LazySqlQuery<IXVARO.EdaData.Inventory.InventoryItem>(GetPagedQuery(filterDefinition), filterDefinition.Count);
        }
        /// <summary>
        /// Because FilterName is the key prefix, two filters with the same name would share cached
        /// counts.
        /// </summary>
        private string GetCacheName(string propertyName)
        {
            return (FilterName + ("_" + propertyName));
        }
        /// <summary>
        /// Returns a function taking two ints, forwarded by the subclasses as page and page size,
        /// that fetches one page of items matched by the definition.
        /// </summary>
        protected abstract System.Func<int, int, System.Collections.Generic.ICollection<IXVARO.EdaData.Inventory.InventoryItem>> GetPagedQuery(IXVARO.EdaData.Filtering.FilterDefinition filterDefinition);
    }
}
