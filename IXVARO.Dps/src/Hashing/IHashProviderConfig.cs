/*
 * Algos selects Md5, Sha1 or both; the results are exposed as strings.
 */
namespace IXVARO.Dps.Hashing
{
    public interface IHashProviderConfig
    {
        HashAlgorithms Algos { get; set; }

        string Md5Hash { get; }

        string Sha1Hash { get; }

        void Reset();
    }
}
