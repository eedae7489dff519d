/*
 * Declares a cancelable engine comparing NameSet lists, single NameSets, or a NameSet against a
 * list, each returning a bool. InferNameMatches takes no arguments, and four counts report names
 * to match and names matched, by name and by address.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
    using System.Collections.Generic;

    using ZalsaRen.Analytics.EmailThreading.Objects;

    public interface INameMatchingEngine : ICancelableEngine
    {
        #region functions
            
        bool NameListsMatch(IList<NameSet> list1, IList<NameSet> list2);

        bool NamesMatch(NameSet name1, NameSet name2);

        bool ListContainsName(IList<NameSet> list, NameSet name);

        void InferNameMatches();

        #endregion functions

        #region properties

        int NamesToMatchByNameCount { get; }

        int NamesToMatchByAddressCount { get; }

        int NamesMatchedByName { get; }

        int NamesMatchedByAddress { get; }

        #endregion properties
    }
}
