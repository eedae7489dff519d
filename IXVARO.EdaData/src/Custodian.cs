/*
 * Describes a custodian record and the factory methods that create new ones. Both NewCustodian
 * overloads pass the requested name through GetName, which swaps a blank name for the default
 * label and otherwise trims and caps it through FormatCustodianName. The creator is always the
 * current OS user name.
 */
using System.Diagnostics;

namespace IXVARO.EdaData;

[DebuggerDisplay("{Id} {Name}, Order: {Order}")]
public sealed class Custodian
{
    public const int NameMaxLength = 100;
    public const string NewCustodianName = "New Custodian";
    public const string UnassignedCustodianName = "Unknown Custodian";

    public DateTime Created { get; init; }

    public string Creator { get; init; }

    public string Description { get; init; } = string.Empty;

    public int Id { get; init; }

    public DateTime LastMod { get; init; }

    public string Name { get; init; }

    public int Order { get; init; }

    public string UfdrPhoneNumbers { get; init; } = string.Empty;

    /// <summary>
    /// Trims outer whitespace and then keeps at most NameMaxLength characters; null or empty input
    /// comes back unchanged. For example, a 120-character name with no outer spaces becomes its
    /// first 100 characters.
    /// </summary>
    public static string FormatCustodianName(string rawCustodianName)
    {
        if (string.IsNullOrEmpty(rawCustodianName))
        {
            return rawCustodianName;
        }

        var result = rawCustodianName.Trim();
        if (result.Length > NameMaxLength)
        {
            result = result.Substring(0, NameMaxLength);
        }

        return result;
    }

    public static Custodian NewCustodian(string name = "")
    {
        return new Custodian { Name = GetName(name), Creator = Environment.UserName };
    }

    public static Custodian NewCustodian(string name, string ufdrPhoneNumbers)
    {
        return new Custodian { Name = GetName(name), Creator = Environment.UserName, UfdrPhoneNumbers = ufdrPhoneNumbers };
    }

    public static Custodian NewUnassignedCustodian()
    {
        return new Custodian { Name = UnassignedCustodianName, Creator = Environment.UserName };
    }

    private static string GetName(string name) => string.IsNullOrWhiteSpace(name) ? NewCustodianName : FormatCustodianName(name);
}
