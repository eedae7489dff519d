namespace IXVARO.EdaData;

/// <summary>
/// Custodian is 0, the default, and ImportSession is 1.
/// </summary>
public enum OcrFilterType
{
    Custodian,
    ImportSession,
}
