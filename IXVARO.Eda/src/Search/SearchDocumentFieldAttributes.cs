/*
 * Attribute marking a member with whether it goes into the index, whether it appears in search
 * results and whether it holds a sequence of values. The two-argument constructor leaves
 * IsEnumerableField false; the three-argument one chains to it and then sets that flag.
 */
using System;

namespace IXVARO.Eda.Search
{
    public class SearchDocumentFieldAttributes : Attribute
    {
        public bool IncludeInIndex { get; set; }
        public bool IncludeInSearchResults { get; set; }
        public bool IsEnumerableField { get; set; }

        public SearchDocumentFieldAttributes(bool includeInIndex, bool includeInSearchResults)
        {
            this.IncludeInIndex = includeInIndex;
            this.IncludeInSearchResults = includeInSearchResults;
            this.IsEnumerableField = false;
        }
        
        public SearchDocumentFieldAttributes(bool includeInIndex, bool includeInSearchResults, bool isEnumerableField) 
            : this(includeInIndex, includeInSearchResults)
        {
            this.IsEnumerableField = isEnumerableField;
        }
    }
}
