/*
 * Job lifecycle states, numbered in declaration order with Created as zero.
 */
namespace DiscoveryPortal.Domain.Jobs;

public enum JobStatusEnum
{
    Created,
    Running,
    CompletedWithErrors,
    Complete,
    Fatal,
    Cancelled,
    Waiting,
    Paused,
    Resuming,
    Cancelling,
    Editing
}
