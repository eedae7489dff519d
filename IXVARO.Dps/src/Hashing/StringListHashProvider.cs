/*
 * Hashes a sequence of strings as one continuous ASCII input. There is no separator between items,
 * so ["ab","c"] and ["a","bc"] give the same MD5 and SHA-1.
 */
using System.Collections.Generic;

namespace IXVARO.Dps.Hashing
{
    public class StringListHashProvider : IStringListHashProvider, IHashProviderConfig
    {
        private readonly IncrementalHashProvider _hash = new IncrementalHashProvider();

        public HashAlgorithms Algos
        {
            get { return _hash.Algos; }
            set { _hash.Algos = value; }
        }

        public string Md5Hash { get { return _hash.Md5Hash; } }
        public string Sha1Hash { get { return _hash.Sha1Hash; } }

        /// <summary>
        /// An empty sequence still finalizes and yields the digest of empty input.
        /// </summary>
        public void HashStringList(IEnumerable<string> hashValues)
        {
            _hash.StartHash();
            foreach (var hashValue in hashValues)
            {
                _hash.AddString(hashValue);
            }
            _hash.FinalizeHash();
        }
        /// <summary>
        /// Clears only the stored hex strings; the next HashStringList starts a new hash anyway.
        /// </summary>
        public void Reset()
        {
            _hash.Md5Hash = string.Empty;
            _hash.Sha1Hash = string.Empty;
        }
    }
}
