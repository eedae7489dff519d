/*
 * Two read-only counters: containers processed now and those processed before.
 */
namespace IXVARO.Dps.ContainerProgress
{
    public interface IContainerProgress
    {
        long ContainerProcessed { get; }
        long ContainerPreviouslyProcessed { get; }
    }
}
