namespace IXVARO.EdaData;

/// <summary>
/// NotAnalyzed is 0, the default for a new value, and the other members are numbered by position.
/// </summary>
public enum AnalysisProcessState
{
    NotAnalyzed,
    FullyAnalyzed,
    PartiallyAnalyzed,
    ReadyReanalyze,
    Suspended,
}
