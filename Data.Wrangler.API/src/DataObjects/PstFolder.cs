/*
 * Models a folder node in a tree of mail folders. Each node has its own size and message count,
 * filtered counterparts, message ids, child folders and the names of its ancestor folders.
 * FullFolderPath and GetSubFolderList build paths from ParentFolders plus Name. The two Recursive
 * methods share one depth-first walk that adds up the node and all its descendants, and ToString
 * uses them to report totals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Data.Wrangler.API.Interfaces.DataObjects;

namespace Data.Wrangler.API.DataObjects
{
    [ExcludeFromCodeCoverage]
    public class PstFolder : IPstFolder
    {
        /// <inheritdoc />
        public PstFolder()
        {
            // ParentEntryId starts as an empty string, which ToString shows as "<NONE>"; EntryId
            // and Name stay null until assigned.
            Children = new List<IPstFolder>();
            MessageIds = new List<string>();
            ParentFolders = new List<string>();
            ParentEntryId = string.Empty;
        }

        /// <inheritdoc />
        public IList<IPstFolder> Children { get; }

        /// <inheritdoc />
        public int Depth { get; set; }

        /// <inheritdoc />
        public string EntryId { get; set; }

        /// <inheritdoc />
        public bool Filtered { get; set; }

        /// <inheritdoc />
        public int FilteredMessageCount { get; set; }

        /// <inheritdoc />
        public long FilteredSize { get; set; }

        /// <inheritdoc />
        public string FullFolderPath => (ParentFolders.Any() ? @"\" + string.Join(@"\", ParentFolders) : string.Empty) +
                                        @"\" + Name;

        /// <inheritdoc />
        public bool HasChildren => Children.Any();

        /// <inheritdoc />
        public int MessageCount { get; set; }

        /// <inheritdoc />
        public IList<string> MessageIds { get; }

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public string ParentEntryId { get; set; }

        /// <inheritdoc />
        public IList<string> ParentFolders { get; }

        /// <inheritdoc />
        public bool Selected { get; set; }

        /// <inheritdoc />
        public long Size { get; set; }

        /// <inheritdoc />
        public IList<string> GetSubFolderList()
        {
            // Drops the first ancestor and keeps the rest plus this folder's name. ["Top",
            // "Inbox"] with Name "Sub" yields ["Inbox", "Sub"]; with one or no ancestors the
            // result is just [Name].
            var folders = new List<string>();

            if (ParentFolders.Count > 1)
                for (var i = 1; i < ParentFolders.Count; i++)
                    folders.Add(ParentFolders[i]);

            folders.Add(Name);
            return folders;
        }

        /// <inheritdoc />
        public Tuple<long, int> RecursiveFilteredSizeAndMessageCount()
        {
            long size = 0;
            var count = 0;

            // The totals include this folder's own filtered values as well as those of every
            // descendant, not the descendants alone.
            WalkChildrenForSizeAndCount(this, true, ref size, ref count);

            return new Tuple<long, int>(size, count);
        }

        /// <inheritdoc />
        public Tuple<long, int> RecursiveSizeAndMessageCount()
        {
            long size = 0;
            var count = 0;

            // For a folder with Size 100 and MessageCount 2 and one child with Size 50 and
            // MessageCount 1, this returns (150, 3).
            WalkChildrenForSizeAndCount(this, false, ref size, ref count);

            return new Tuple<long, int>(size, count);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Lists only the direct children's names, e.g. "(2) 'A', 'B'"; grandchildren are not
            // named.
            var childList = HasChildren
                ? $"({Children.Count}) '{string.Join("', '", Children.Select(p => p.Name))}'"
                : "<None>";

            var parentEntryId = string.IsNullOrEmpty(ParentEntryId) ? "<NONE>" : ParentEntryId;
            var summary =
                $"Full Path: '{FullFolderPath}'; EntryID: {EntryId}; Parent Entry ID: {parentEntryId}; Message Count: {MessageCount}; Depth: {Depth}; Children: {childList}; Size: {Size:N0} bytes";

            // Recursive totals are added only when there are children, because without children
            // they would equal the folder's own Size and MessageCount.
            if (HasChildren)
            {
                var (totalSize, totalCount) = RecursiveSizeAndMessageCount();
                summary += $"; Recursive Messages: {totalCount}; Size: {totalSize:N0} bytes";
            }

            summary += ".";

            // The filtered figures are reported only when Filtered is set. Otherwise the summary
            // states that the folder was not filtered, even if FilteredSize or
            // FilteredMessageCount hold values.
            if (Filtered)
            {
                summary +=
                    $" Folder was filtered: Filtered Count: {FilteredMessageCount}; Filtered Size: {FilteredSize:N0} bytes";

                if (HasChildren)
                {
                    var (totalSize, totalCount) = RecursiveFilteredSizeAndMessageCount();
                    summary +=
                        $"; Recursive Filtered Messages: {totalCount}; Size: {totalSize:N0} bytes";
                }

                summary += ".";
            }
            else
            {
                summary += " Folder was not filtered.";
            }

            return summary;
        }

        /// <summary>
        /// Adds the chosen pair of values for this node and then recurses into each child in order,
        /// with size and count accumulated through ref. A folder that appears more than once among
        /// the children is counted once for each appearance.
        /// </summary>
        private static void WalkChildrenForSizeAndCount(IPstFolder parent, bool getFilteredData, ref long size,
            ref int count)
        {
            if (getFilteredData)
            {
                size += parent.FilteredSize;
                count += parent.FilteredMessageCount;
            }
            else
            {
                size += parent.Size;
                count += parent.MessageCount;
            }

            if (!parent.HasChildren)
                return;

            foreach (var child in parent.Children)
                WalkChildrenForSizeAndCount(child, getFilteredData, ref size, ref count);
        }
    }
}
