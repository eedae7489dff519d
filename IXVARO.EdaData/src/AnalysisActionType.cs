namespace IXVARO.EdaData;

/// <summary>
/// None is 0, so an unset field of this type reads as None.
/// </summary>
public enum AnalysisActionType
{
    None,
    AnalyzeDocument,
    AnalyzeItem,
    Default,
    Lotus,
    QueueFor32BitAgent,
    TerminateScope,
    UnpackContainer,
}
