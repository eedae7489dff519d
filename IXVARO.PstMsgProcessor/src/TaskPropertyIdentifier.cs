namespace IXVARO.PstMsgProcessor
{
    public enum TaskPropertyIdentifier : uint
    {
        /// <summary>
        /// Implicit members count up from the last explicit value. For example, TaskDueDate is
        /// 0x8105, and 0x8106 is skipped.
        /// </summary>
        PidLidTaskStatus = 0x00008101,
        PidLidPercentComplete, //PT_DOUBLE 
        PidLidTeamTask, //PT_BOOLEAN 
        PidLidTaskStartDate, //PT_SYSTIME 
        PidLidTaskDueDate, //PT_SYSTIME 

        PidLidTaskResetReminder = 0x00008107, //PT_BOOLEAN 
        PidLidTaskAccepted, //PT_BOOLEAN 
        PidLidTaskDeadOccurrence, //PT_BOOLEAN 

        /// <summary>
        /// After the gap, the values run from 0x810F through TaskState at 0x8113.
        /// </summary>
        PidLidTaskDateCompleted = 0x0000810F, //PT_SYSTIME 
        PidLidTaskActualEffort, //PT_LONG 
        PidLidTaskEstimatedEffort, //PT_LONG 
        PidLidTaskVersion, //PT_LONG 
        PidLidTaskState, //PT_LONG 

        PidLidTaskLastUpdate = 0x00008115, //PT_SYSTIME 
        PidLidTaskRecurrence, //PT_BINARY 
        PidLidTaskAssigners, //PT_UNICODE 

        PidLidTaskStatusOnComplete = 0x00008119, //PT_LONG 
        PidLidTaskHistory, //PT_LONG 
        PidLidTaskUpdates, //PT_MV_BINARY 
        PidLidTaskComplete, //PT_BOOLEAN 

        /// <summary>
        /// This run goes from 0x811E up to TaskRole at 0x8128.
        /// </summary>
        PidLidTaskFCreator = 0x0000811E, //PT_BOOLEAN 
        PidLidTaskOwner, //PT_UNICODE 
        PidLidTaskMultipleRecipients, //PT_BOOLEAN 
        PidLidTaskAssigner, //PT_UNICODE 
        PidLidTaskLastUser, //PT_UNICODE 
        PidLidTaskOrdinal, //PT_LONG 
        PidLidTaskNoCompute, //PT_BOOLEAN 
        PidLidTaskLastDelegate, //PT_UNICODE 
        PidLidTaskFRecurring, //PT_BOOLEAN 
        PidLidTaskRole, //PT_BINARY 

        /// <summary>
        /// AcceptanceState becomes 0x812A, and the next member skips 0x812B.
        /// </summary>
        PidLidTaskOwnership = 0x00008129, //PT_LONG 
        PidLidTaskAcceptanceState, //PT_LONG 

        PidLidTaskFFixOffline = 0x0000812C //PT_BOOLEAN
    }
}
