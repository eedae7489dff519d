namespace IXVARO.EdaData;

/// <summary>
/// NotExported is 0, so an unset status reads as not exported.
/// </summary>
public enum IsExportedStatus
{
    NotExported,
    Exported,
    ExportsFinalized,
    IncompleteItemsOnly,
    Queued,
}
