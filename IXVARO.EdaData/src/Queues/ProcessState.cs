namespace IXVARO.EdaData;

/// <summary>
/// Values of the queue tables' [ProcessState] column: 0 while queued, 1 once an agent claims the
/// row (the claim SQL sets [ProcessState] = 1), then the outcome the agent writes.
/// </summary>
public enum ProcessState : short
{
    Queued = 0,
    Processing = 1,
    Completed = 2,
    Exception = 3,
}
