/*
 * Queues a job from its configuration and returns the resulting job definition.
 */
namespace DiscoveryPortal.Domain.Jobs;

public interface IJobQueuer
{
    JobDefinition Queue<T>(T configuration) where T : JobConfiguration;
}
