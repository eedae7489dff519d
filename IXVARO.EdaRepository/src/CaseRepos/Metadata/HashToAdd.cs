/*
 * Pairs a hash string with the HashItem it belongs to; both values are set only at construction.
 */
using IXVARO.EdaData.Emails;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    public sealed class HashToAdd
    {
        public string Hash { get; init; }
        public HashItem Item { get; init; }

        public HashToAdd(HashItem item, string hash)
        {
            Item = item;
            Hash = hash;
        }
    }
}
