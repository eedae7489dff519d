/*
 * Reports whether a job can be created, together with the machine store path.
 */
namespace DiscoveryPortal.Api.Jobs;

public sealed class GetJobStoreAccessResponse
{
    public bool CanCreateJob { get; set; } = true;

    public string MachineStoreFilePath { get; set; }
}
