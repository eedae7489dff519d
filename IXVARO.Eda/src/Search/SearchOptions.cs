/*
 * Exposes a case's search settings as bindable properties and turns them into dtSearch arguments.
 * Each property reads and writes EdaCase.Properties directly and raises a change notification only
 * when the value actually changes. SEARCH_PROPERTY_NAMES lists the same settings by name for the
 * last-change timestamp and for Refresh. A setting left out of that list is neither timed nor
 * reloaded. GetSearchFlags and GetFuzziness feed the SearchJob built in Search.Execute.
 */
using System;
using IXVARO.EdaCommon.Util;
using System.Linq;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Search;
using dtSearch.Engine;

namespace IXVARO.Eda.Search
{
    public class SearchOptions : NotifyPropertyBase
    {
        /// <summary>
        /// Passed by name to the case's admin and property store; each entry matches a property of
        /// this class.
        /// </summary>
        private static readonly string[] SEARCH_PROPERTY_NAMES =
        {
            "SearchSynonyms",
            "WordNetRelated",
            "WordNetSynonyms",
            "UserSynonyms",
            "StemmingSearch",
            "PhonicSearch",
            "FuzzySearch",
            "FuzzySearchValue",
            "Boolean",
            "AllWords",
            "AnyWords",
            "RegExp"
        };

        private readonly IEdaCase EdaCase;

        public SearchOptions(IEdaCase edaCase)
        {
            this.EdaCase = edaCase;
        }

        public DateTime OptionsLastChanged
        {
            get
            {
                // Returns the latest LastMod among the search settings, or DateTime.MinValue when
                // none come back, so any real change compares as newer.
                var properties = EdaCase.Admin.GetCaseProperties(SEARCH_PROPERTY_NAMES);
                if (properties.Any())
                {
                    return properties.Max(x => x.LastMod);
                }
                return DateTime.MinValue;
            }
        }

        public void Refresh()
        {
            EdaCase.Properties.Refresh(SEARCH_PROPERTY_NAMES);
            // All twelve settings were reloaded at once; by the usual change-notification
            // convention, a null name tells listeners that every property may have changed.
            RaisePropertyChanged(null);
        }

        public bool SearchSynonyms
        {
            get { return EdaCase.Properties.SearchSynonyms; }
            set
            {
                // Skipping equal values avoids rewriting the stored property and raising a
                // needless notification. Every setter below follows this pattern.
                if (value == EdaCase.Properties.SearchSynonyms) return;
                EdaCase.Properties.SearchSynonyms = value;
                RaisePropertyChanged();
            }
        }

        public bool WordNetRelated
        {
            get { return EdaCase.Properties.WordNetRelated; }
            set
            {
                if (value == EdaCase.Properties.WordNetRelated) return;
                EdaCase.Properties.WordNetRelated = value;
                RaisePropertyChanged();
            }
        }

        public bool WordNetSynonyms
        {
            get { return EdaCase.Properties.WordNetSynonyms; }
            set
            {
                if (value == EdaCase.Properties.WordNetSynonyms) return;
                EdaCase.Properties.WordNetSynonyms = value;
                RaisePropertyChanged();
            }
        }

        public bool UserSynonyms
        {
            get { return EdaCase.Properties.UserSynonyms; }
            set
            {
                if (value == EdaCase.Properties.UserSynonyms) return;
                EdaCase.Properties.UserSynonyms = value;
                RaisePropertyChanged();
            }
        }

        public bool StemmingSearch
        {
            get { return EdaCase.Properties.StemmingSearch; }
            set
            {
                if (value == EdaCase.Properties.StemmingSearch) return;
                EdaCase.Properties.StemmingSearch = value;
                RaisePropertyChanged();
            }
        }

        public bool PhonicSearch
        {
            get { return EdaCase.Properties.PhonicSearch; }
            set
            {
                if (value == EdaCase.Properties.PhonicSearch) return;
                EdaCase.Properties.PhonicSearch = value;
                RaisePropertyChanged();
            }
        }

        public bool FuzzySearch
        {
            get { return EdaCase.Properties.FuzzySearch; }
            set
            {
                if (value == EdaCase.Properties.FuzzySearch) return;
                EdaCase.Properties.FuzzySearch = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Only values from 1 to 10 reach the search; GetFuzziness turns anything else into 0.
        /// </summary>
        public int FuzzySearchValue
        {
            get { return EdaCase.Properties.FuzzySearchValue; }
            set
            {
                if (value == EdaCase.Properties.FuzzySearchValue) return;
                EdaCase.Properties.FuzzySearchValue = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Boolean has no matching flag in GetSearchFlags.
        /// </summary>
        public bool Boolean
        {
            get { return EdaCase.Properties.Boolean; }
            set
            {
                if (value == EdaCase.Properties.Boolean) return;
                EdaCase.Properties.Boolean = value;
                RaisePropertyChanged();
            }
        }

        public bool AllWords
        {
            get { return EdaCase.Properties.AllWords; }
            set
            {
                if (value == EdaCase.Properties.AllWords) return;
                EdaCase.Properties.AllWords = value;
                RaisePropertyChanged();
            }
        }

        public bool AnyWords
        {
            get { return EdaCase.Properties.AnyWords; }
            set
            {
                if (value == EdaCase.Properties.AnyWords) return;
                EdaCase.Properties.AnyWords = value;
                RaisePropertyChanged();
            }
        }

        public bool RegExp
        {
            get { return EdaCase.Properties.RegExp; }
            set
            {
                if (value == EdaCase.Properties.RegExp) return;
                EdaCase.Properties.RegExp = value;
                RaisePropertyChanged();
            }
        }

        public SearchFlags GetSearchFlags()
        {
            // Starts with no flags and ORs in one per enabled option. For example, Stemming plus
            // AnyWords gives dtsSearchStemming | dtsSearchTypeAnyWords.
            SearchFlags searchFlags = 0;

            if (StemmingSearch) searchFlags |= SearchFlags.dtsSearchStemming;
            if (PhonicSearch) searchFlags |= SearchFlags.dtsSearchPhonic;
            if (FuzzySearch) searchFlags |= SearchFlags.dtsSearchFuzzy;
            if (AllWords) searchFlags |= SearchFlags.dtsSearchTypeAllWords;
            if (AnyWords) searchFlags |= SearchFlags.dtsSearchTypeAnyWords;
            if (RegExp) searchFlags |= SearchFlags.dtsSearchRegularExpression;

            // The three synonym sources count only when SearchSynonyms is on, so WordNetSynonyms
            // alone adds nothing.
            if (SearchSynonyms)
            {
                searchFlags |= SearchFlags.dtsSearchSynonyms;

                if (WordNetSynonyms) searchFlags |= SearchFlags.dtsSearchWordNetSynonyms;
                if (WordNetRelated) searchFlags |= SearchFlags.dtsSearchWordNetRelated;
                if (UserSynonyms) searchFlags |= SearchFlags.dtsSearchUserSynonyms;
            }

            return searchFlags;
        }

        public int GetFuzziness()
        {
            int fuzziness = 0;

            // Reads through EdaCase.SearchOptions and returns 0 when fuzzy search is off or the
            // value is outside 1 to 10. A value of 12 gives 0; a value of 4 gives 4.
            if (EdaCase.SearchOptions.FuzzySearch)
            {
                if (EdaCase.SearchOptions.FuzzySearchValue >= 1 && EdaCase.SearchOptions.FuzzySearchValue <= 10)
                {
                    fuzziness = EdaCase.SearchOptions.FuzzySearchValue;
                }
            }

            return fuzziness;
        }
    }
}
