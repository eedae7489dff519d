/*
 * Turns text into an integer fingerprint and scores two fingerprints against each other.
 */
namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Algorithm
{
    public interface IComparisonMethod
    {
        int[] GetFingerprint(string input);

        float Compare(int[] hash1, int[] hash2);
    }
}
