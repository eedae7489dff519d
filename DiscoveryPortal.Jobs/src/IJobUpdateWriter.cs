namespace DiscoveryPortal.Jobs;

/// <summary>
/// Writes job lifecycle messages from the bus to the job store; it works through its bus
/// subscriptions, so the runner only needs it to exist.
/// </summary>
internal interface IJobUpdateWriter
{
}
