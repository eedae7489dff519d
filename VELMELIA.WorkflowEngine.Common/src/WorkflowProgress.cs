namespace VELMELIA.WorkflowEngine.Common;

/// <summary>
/// Overall  progress of a workflow (in number of steps)
/// </summary>
[DebuggerDisplay("{ProgressInfo, nq}")]

public sealed class WorkflowProgress
{
    /// <summary>
    /// Stored form is "complete:total", for example "3:7" is 3 of 7 steps done.
    /// </summary>
    public const string DefaultValue = "0:0";
    private const char Separator = ':';

    public WorkflowProgress(string progressInfo)
    {
        // Blank input leaves both counts at 0, the same as DefaultValue.
        if (string.IsNullOrWhiteSpace(progressInfo))
        {
            return;
        }

        // Fewer than two parts throws IndexOutOfRange; parts past the second are ignored.
        var s = progressInfo.Split(Separator);

        StepsComplete = int.Parse(s[0]);
        TotalSteps = int.Parse(s[1]);
    }

    public WorkflowProgress(int stepsComplete, int totalSteps)
    {
        StepsComplete = stepsComplete;
        TotalSteps = totalSteps;
    }

    /// <summary>
    /// String version of the progress.
    /// </summary>
    public string ProgressInfo => ToProgressInfo(StepsComplete, TotalSteps);

    /// <summary>
    /// Number of steps complete.
    /// </summary>
    public int StepsComplete { get; }

    /// <summary>
    /// Number of total steps (including next steps).
    /// </summary>
    public int TotalSteps { get; }

    /// <summary>
    /// The inverse of the string constructor; for example (2, 5) gives "2:5".
    /// </summary>
    public static string ToProgressInfo(int stepsComplete, int totalSteps) => $"{stepsComplete}{Separator}{totalSteps }";
}
