namespace IXVARO.EdaData.Audit;

/// <summary>
/// One row of a case's Audits table.
/// </summary>
public sealed class AuditEntry
{
    public int Id { get; init; }
    public DateTime Timestamp { get; init; }
    public string UserName { get; init; }
    public AuditAction Action { get; init; }
    /// <summary>
    /// ReportingType maps to the table's Type column, both when read and when bulk copied.
    /// </summary>
    public string ReportingType { get; init; }
    public int AffectedId { get; init; }
    public string AffectedDescription { get; init; }
    public string Value { get; init; }
    public string ValueData { get; init; }
}
