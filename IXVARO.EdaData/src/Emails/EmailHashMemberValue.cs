/*
 * Describes one field that can serve as a hash member, by table, column, property and display
 * name.
 */
namespace IXVARO.EdaData.Emails;

using System.Diagnostics;

[DebuggerDisplay("{Id} {DisplayName, nq}")]
public sealed class EmailHashMemberValue
{
    #region Properties

    public string ColumnName { get; init; }

    public string DisplayName { get; init; }

    public int Id { get; init; }

    public string PropertyName { get; init; }

    /// <summary>
    /// Joins table and column with a dot, so TableName "T" and ColumnName "C" give "T.C".
    /// </summary>
    public string TableColumnName => this.TableName + "." + this.ColumnName;

    public string TableName { get; init; }
    #endregion Properties

    public bool IsCalculatedValue()
    {
        // Case-sensitive ordinal match against the literal table name CalculatedValue.
        return this.TableName == "CalculatedValue";
    }
}
