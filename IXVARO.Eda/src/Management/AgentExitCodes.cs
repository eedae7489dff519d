/*
 * Agent process outcomes with fixed values, from -1 for KilledByService to 5 for Aborted.
 */
namespace IXVARO.Eda.Management
{
    public enum AgentExitCodes
    {
        KilledByService = -1,
        Unknown = 0,
        ExternalTermination = 1,
        Completed = 2,
        Cancelled = 3,
        Failed = 4,
        Aborted = 5,
    }
}
