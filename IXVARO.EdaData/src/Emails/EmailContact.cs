/*
 * Init-only contact card for one inventory item, keyed by InventoryId, with every address, phone
 * number and email value kept as an unparsed string.
 */
namespace IXVARO.EdaData.Emails;

using System;
using System.Diagnostics;

/// <summary>
/// The nq specifier shows DisplayName in the debugger without surrounding quotes.
/// </summary>
[DebuggerDisplay("{InventoryId} {DisplayName, nq}")]
public sealed class EmailContact
{
    #region Properties

    public string AssistantName { get; init; }

    public string AssistantPhone { get; init; }

    /// <summary>
    /// Birthday and WeddingAnniversary are nullable, so an absent date stays null instead of
    /// becoming DateTime.MinValue.
    /// </summary>
    public DateTime? Birthday { get; init; }

    public string BusinessAddress { get; init; }

    public string BusinessFax { get; init; }

    public string BusinessHomePage { get; init; }

    public string BusinessPhone { get; init; }

    public string BusinessPhone2 { get; init; }

    public string CellularPhone { get; init; }

    public string Company { get; init; }

    public string CompanyMainPhone { get; init; }

    /// <summary>
    /// The three email slots are separate properties, each paired with its own DisplayAs text,
    /// rather than a collection, so adding a fourth means adding new members.
    /// </summary>
    public string ContactEmail { get; init; }

    public string ContactEmail2 { get; init; }

    public string ContactEmail2DisplayAs { get; init; }

    public string ContactEmail3 { get; init; }

    public string ContactEmail3DisplayAs { get; init; }

    public string ContactEmailDisplayAs { get; init; }

    public string CustomerId { get; init; }

    public string DepartmentName { get; init; }

    public string DisplayName { get; init; }

    public string DisplayNamePrefix { get; init; }

    public string GovernmentId { get; init; }

    public string HomeAddress { get; init; }

    public string HomeFax { get; init; }

    public string HomePhone { get; init; }

    public string HomePhone2 { get; init; }

    public string InstantMessengerAddress { get; init; }

    public int InventoryId { get; init; }

    public string JobTitle { get; init; }

    public string ManagerName { get; init; }

    public string OfficeLocation { get; init; }

    public string OtherAddress { get; init; }

    public string PersonalHomePage { get; init; }

    public string Spouse { get; init; }

    public DateTime? WeddingAnniversary { get; init; }

    #endregion Properties
}
