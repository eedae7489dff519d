/*
 * Filter over inventory items by recognised language. It records one definition per language id,
 * with the language name as its value, through the case's filter model. It pages through items
 * whose language matches a definition's ValueID. It is active only when language recognition is
 * enabled for the case.
 */
namespace IXVARO.Eda.Filters
{
    using IXVARO.Eda.Models;
    using IXVARO.EdaData.Filtering;

    using System;
    using System.Collections.Generic;

    public sealed class LanguageFilter : IXVARO.Eda.Filters.Filter
    {
        internal LanguageFilter(IXVARO.Eda.Models.IEdaCase edaCase) : 
                base(edaCase, "Language", "Language")
        {
        }
        public sealed override string FilterName
        {
            get
            {
                return "LanguageFilter";
            }
        }
        public sealed override bool IsEnabled
        {
            get
            {
                return EdaCase.Properties.LanguageRecognitionEnabled;
            }
        }
        /// <summary>
        /// Builds one definition per id, with IncludeItems left null and the name taken from the
        /// language-id lookup, and adds them all in one call. Duplicate ids yield duplicate
        /// definitions, and an empty list passes an empty list on.
        /// </summary>
        public void AddFilterDefinitions(System.Collections.Generic.IList<int> languageIds)
        {
            System.Collections.Generic.List<IXVARO.EdaData.Filtering.FilterDefinition> filterDefinitions = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(languageIds, ((int x) => new IXVARO.EdaData.Filtering.FilterDefinition {
                                FilterType = this.FilterName, 
                                Value = IXVARO.Eda.Util.Dps.GetLanguageFromLanguageId(x), 
                                ValueID = x, 
                                IncludeItems = null
                            }
                        )));
            EdaCase.FiltersModel.AddDefinitions(filterDefinitions);
        }
        protected sealed override System.Func<int, int, System.Collections.Generic.ICollection<IXVARO.EdaData.Inventory.InventoryItem>> GetPagedQuery(IXVARO.EdaData.Filtering.FilterDefinition filterDefinition)
        {
            // Captures the definition, so each page call fetches items of that definition's
            // language id.
            return ((int p, int n) => EdaCase.InventoryItemModel.GetPagedFilterableInventoryItemsByLanguageId(p, n, filterDefinition.ValueID));
        }
    }
}
