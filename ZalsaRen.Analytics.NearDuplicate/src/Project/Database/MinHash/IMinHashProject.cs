/*
 * Extends the base project for MinHash with a settable comparison threshold and ingestion batch
 * size, a group repository, and a group engine factory.
 */
using ZalsaRen.Analytics.NearDuplicate.MinHash.Processing;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    public interface IMinHashProject : IProject
    {
        float ComparisonThreshold { get; set; }
        int IngestionBatchSize { get; set; }

        IMinHashGroupRepository GroupRepository { get; }

        IMinHashGroupEngine CreateGroupEngine();
    }
}
