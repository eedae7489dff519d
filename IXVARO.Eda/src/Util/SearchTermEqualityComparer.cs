/*
 * Treats two saved searches as equal when their SearchTerm values are equal, hashing on the same
 * member so the two stay consistent.
 */
using System;
using System.Collections.Generic;

using IXVARO.EdaData.Search;

namespace IXVARO.Eda.Util
{
    public sealed class SearchTermEqualityComparer : IEqualityComparer<SavedSearch>
    {
		public bool Equals(SavedSearch x, SavedSearch y)
		{
			return x.SearchTerm.Equals(y.SearchTerm);
		}

		public int GetHashCode(SavedSearch obj)
		{
			return obj.SearchTerm.GetHashCode();
		}
	}
}
