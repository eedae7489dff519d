using System.Collections.Generic;

namespace IXVARO.Dps.Hashing
{
    /// <summary>
    /// Hashes a list of strings in the order given.
    /// </summary>
    public interface IStringListHashProvider : IHashProviderConfig
    {
        /// <summary>
        /// Provides the string list to hash.
        /// </summary>
        /// <param name="hashValues">Ordered list of strings to hash</param>
        void HashStringList(IEnumerable<string> hashValues);
    }
}
