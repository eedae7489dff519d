/*
 * Reads and writes persisted settings: the hash method, byte-valued cluster and family thresholds,
 * and the maximum size for precise comparison.
 */
namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public interface ISettingsRepository
    {
        HashType GetHashMethod();
        void SetHashMethod(HashType toString);

        byte GetClusterThreshold();
        void SetClusterThreshold(byte value);
        byte GetFamilyThreshold();
        void SetFamilyThreshold(byte value);

        int GetMaximumSizeForPreciseComparison();
        void SetMaximumSizeForPreciseComparison(int value);
    }
}
