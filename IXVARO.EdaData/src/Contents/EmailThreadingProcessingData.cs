/*
 * Groups what threading needs for one inventory item: its content record, its basic email fields,
 * and its family and hash identifiers, all fixed at creation.
 */
namespace IXVARO.EdaData.Contents;

using System.Diagnostics;
using IXVARO.EdaData.Emails;

[DebuggerDisplay("{InventoryId}, ConversationIndex: {ConversationIndex}")]
public sealed class EmailThreadingProcessingData
{
    #region Properties

    public ContentItem Content { get; init; }

    public string ConversationIndex { get; init; }

    public BasicEmailInfo Email { get; init; }

    public int FamilyPid { get; init; }

    public int InventoryId { get; init; }

    public string Md5Hash { get; init; }
    #endregion Properties
}
