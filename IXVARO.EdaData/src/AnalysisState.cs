namespace IXVARO.EdaData;

/// <summary>
/// Values follow declaration order, so inserting a member renumbers every later one.
/// </summary>
public enum AnalysisState
{
    None,
    NotAnalyzed,
    NotStarted,
    NotQueued,
    Pending,
    Active,
    Analyzing,
    Processing,
    Complete,
    AnalysisCompleted,
}
