/*
 * Declares name storage: a map from an int id to a set of matched ids, lookups of addresses and
 * names, matching per address or per name, and dropping old inferences.
 */
namespace ZalsaRen.Analytics.EmailThreading.Processing.MessageThreader
{
    using System.Collections.Generic;

    public interface INameRepository
    {
        #region functions

        Dictionary<int, HashSet<int>> GetNameMatches();

        IList<string> GetAddressesWithMultipleNames();

        void MatchNamesWithSameEmailAddress(string address);

        IList<string> GetNamesWithoutTheAddress();

        void MatchNamesForName(string name);

        void DropOldInferences();

        #endregion functions
    }
}
