namespace IXVARO.EdaData;

/// <summary>
/// NotProcessed is 0, so a new value starts as not processed.
/// </summary>
public enum AnalyticsStatus
{
    NotProcessed,
    Processed,
}
