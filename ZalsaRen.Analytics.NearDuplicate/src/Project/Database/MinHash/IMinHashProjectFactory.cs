/*
 * Adds a creation overload fixing fingerprint length, shingle size and comparison threshold.
 */
using IXVARO.Analytics.Common.Database;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    public interface IMinHashProjectFactory : IProjectFactory
    {
        IMinHashProject Create(IDatabase database, int fingerprintLength, int shingleSize, float threshold);
    }
}
