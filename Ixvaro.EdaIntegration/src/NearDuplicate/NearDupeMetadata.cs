/*
 * Copies a near-duplicate group entry's master id, master flag and similarity into the contract's
 * metadata shape at construction; all three are value copies.
 */
using EdaIntegrationContract.NearDuplicate;
using IXVARO.Eda.Analytics;

namespace Ixvaro.EdaIntegration.NearDuplicate
{
    internal class NearDupeMetadata : INearDupeMetadata
    {
        internal NearDupeMetadata(NearDupeGroupItem ndItem)
        {
            Master = ndItem.Master;
            IsMaster = ndItem.IsMaster;
            Similarity = ndItem.Similarity;
        }

        public bool IsMaster { get; set; }
        public int Master { get; set; }
        public int Similarity { get; set; }
    }
}
