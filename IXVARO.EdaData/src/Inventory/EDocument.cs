/*
 * Flat record of one document's metadata, tied to an inventory entry by InventoryId. Many
 * properties come in Doc and Fs pairs with matching suffixes (Author, Title, Revision, Subject and
 * so on). Values are set once through object initializers, and no logic runs here.
 */
using System;
using System.Diagnostics;

namespace IXVARO.EdaData.Inventory
{
    [DebuggerDisplay("Id: {InventoryId}")]
    public sealed class EDocument
    {
        public string DocApplicationName { get; init; }

        public string DocAuthor { get; init; }

        public string DocCategory { get; init; }

        public string DocComments { get; init; }

        /// <summary>
        /// Dates and most flags are nullable, so an absent value is null rather than
        /// DateTime.MinValue or false.
        /// </summary>
        public DateTime? DocCreated { get; init; }

        public bool? DocHasComments { get; init; }

        public bool? DocHasHiddenRowsCols { get; init; }

        public bool? DocHasHiddenSheets { get; init; }

        public bool? DocHasHiddenSlides { get; init; }

        public bool? DocHasHiddenText { get; init; }

        /// <summary>
        /// Unlike the other DocHas flags, this one is not nullable, so an unset value reads as
        /// false.
        /// </summary>
        public bool DocHasImages { get; init; }

        public bool? DocHasSpeakerNotes { get; init; }

        public bool? DocHasTrackedChanges { get; init; }

        public string DocKeywords { get; init; }

        public string DocLastAuthor { get; init; }

        public DateTime? DocLastMod { get; init; }

        /// <summary>
        /// 0 FileSystem
        /// 1 Document properties
        /// </summary>
        public byte DateSource { get; init; }

        public DateTime? DocLastPrint { get; init; }

        public string DocOrganization { get; init; }

        /// <summary>
        /// Revisions are plain ints, so a missing revision reads as 0 rather than null.
        /// </summary>
        public int DocRevision { get; init; }

        public string DocSource { get; init; }

        public string DocSubject { get; init; }

        public string DocTemplate { get; init; }

        public string DocTitle { get; init; }

        public string FsAuthor { get; init; }

        public string FsCategory { get; init; }

        public string FsComments { get; init; }

        public string FsKeywords { get; init; }

        public int FsRevision { get; init; }

        public string FsSource { get; init; }

        public string FsSubject { get; init; }

        public string FsTitle { get; init; }

        public int InventoryId { get; init; }

        /// <summary>
        /// Held as a plain string. Nothing in this class parses or checks it.
        /// </summary>
        public string PropXml { get; init; }
    }
}
