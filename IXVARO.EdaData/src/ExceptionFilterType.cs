namespace IXVARO.EdaData;

/// <summary>
/// Custodian is 0, the default, so NoFilter is not the default value.
/// </summary>
public enum ExceptionFilterType
{
    Custodian,
    FileType,
    ImportSet,
    Source,
    NoFilter,
    ImportSession,
    Analysis,
    Discovery,
    Processing,
    Export,
}
