/*
 * Declares one member, which returns a sequence of non-searchable characters.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface ISearchModel
    {
        IEnumerable<char> GetNonSearchableCharacters();
    }
}
