/*
 * Who holds a task copy; values 0 to 2 follow declaration order.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum TaskOwnership
    {
        NotAssigned,
        AssignersCopy,
        AssigneesCopy
    }
}
