namespace IXVARO.EdaData.Audit;

/// <summary>
/// Members are numbered by position, and Add, the first, is the default 0.
/// </summary>
public enum GlobalAuditActions
{
    Add,
    Modify,
    Delete,
    UpdateDefaults,
}
