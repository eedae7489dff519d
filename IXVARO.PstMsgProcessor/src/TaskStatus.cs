/*
 * Task progress states numbered 0 to 4 by declaration order.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum TaskStatus
    {
        NotStarted,
        InProgress,
        Complete,
        Waiting,
        Deferred
    }
}
