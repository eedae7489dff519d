/*
 * Constant status comment texts for queuing, server assignment, runtime and slot-configuration
 * cases, plus NoComment for entries that carry none.
 */
namespace VELMELIA.WorkflowEngine.Common
{
    public static class StatusComments
    {
        public const string ExceededQueuedTimeLimit = "Exceeded queued time limit";
        public const string FailedAssigningToServer = "Failed to assign TaskInstance to server";
        public const string NoComment = "";
        public const string RuntimeFailure = "Runtime failure";
        public const string ZeroInstanceSlotsConfigured = "Zero task instance slots configured";
    }
}
