/*
 * One node in a PST folder tree. It is linked to its parent through entry IDs and to its children
 * by reference. Each node keeps its own message count and size along with filtered counterparts.
 * Both Recursive methods return a Tuple<long, int> that puts the size first and the message count
 * second.
 */
using System;
using System.Collections.Generic;

namespace Data.Wrangler.API.Interfaces.DataObjects
{
    public interface IPstFolder
    {
        #region Public Properties

        IList<IPstFolder> Children { get; }

        int Depth { get; set; }

        string EntryId { get; set; }

        bool Filtered { get; set; }

        int FilteredMessageCount { get; set; }

        long FilteredSize { get; set; }

        string FullFolderPath { get; }

        bool HasChildren { get; }

        int MessageCount { get; set; }

        IList<string> MessageIds { get; }

        string Name { get; set; }

        string ParentEntryId { get; set; }

        IList<string> ParentFolders { get; }

        bool Selected { get; set; }

        long Size { get; set; }

        #endregion Public Properties

        #region Public Methods

        IList<string> GetSubFolderList();

        Tuple<long, int> RecursiveFilteredSizeAndMessageCount();

        Tuple<long, int> RecursiveSizeAndMessageCount();

        #endregion Public Methods
    }
}
