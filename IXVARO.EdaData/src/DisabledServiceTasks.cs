namespace IXVARO.EdaData;

/// <summary>
/// A flags enum with None = 0 as its only member, meaning no task is set.
/// </summary>
[Flags]
public enum DisabledServiceTasks
{
    None = 0,
}
