/*
 * One PST folder with its own and recursive message counts and sizes, fixed at construction.
 */
namespace DiscoveryPortal.Domain.DataWrangling.DataObjects;

public sealed record WranglerPstFolder(
  string? PstName,
  string? PstPath,
  string? Name,
  string? EntryId,
  string? ParentEntryId,
  string? FullFolderPath,
  bool HasChildren,
  bool Filtered,
  int Depth,
  int MessageCount,
  long Size,
  int RecursiveMessageCount,
  long RecursiveSize)
{
  /// <summary>
  /// The four filtered totals start at zero and stay settable after the record is built.
  /// </summary>
  public int FilteredMessageCount { get; set; }

  public long FilteredSize { get; set; }

  public int RecursiveFilteredMessageCount { get; set; }

  public long RecursiveFilteredSize { get; set; }
}
