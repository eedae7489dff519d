/*
 * Task states with explicit values 0 to 4; Unknown is -1, outside that range.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum TaskState
    {
        Unknown = -1,
        EmbeddedInTaskRejection = 0,
        NotAssigned = 1,
        AssigneesCopyOfAssignedTask = 2,
        AssignersCopyOfAssignedTask = 3,
        AssignersCopyOfRejectedTask = 4
    }
}
