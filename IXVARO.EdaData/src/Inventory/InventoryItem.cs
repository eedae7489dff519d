using IXVARO.EdaData;
using IXVARO.EdaData.Queues;
using System;
using System.ComponentModel;

namespace IXVARO.EdaData.Inventory
{
    /// <summary>
    /// Inventory row for one file, attachment or embedded item, with its status codes, hashes and
    /// family links.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Id} {FilenameOrCompositeUri, nq}")]
    public sealed class InventoryItem
    {
        public bool AnalysisFailed { get; init; }

        public bool Analyzed { get; init; }

        public long CompressedSize { get; init; }

        public string CompositeName { get; init; } = string.Empty;

        public string CompositeUri { get; init; } = string.Empty;

        public string ContentAbstract { get; init; } = string.Empty;

        public int ContainerId { get; init; }

        public bool ContentPresent { get; set; }

        public byte ContentStatus { get; init; }

        /// <summary>
        /// Type of content for each record.
        /// Refer to <see cref="ContentTypes"/>.
        /// </summary>
        public long ContentType { get; init; }

        public DateTime Created { get; init; }

        public int CustodianId { get; init; }

        /// <summary>
        /// * This value needs to be manually enabled *
        /// Custom file hash value.
        /// </summary>
        public int? CustomFileHash { get; init; }

        public DateTime? DateFilterLowerBound { get; init; }

        public DateTime? DateFilterUpperBound { get; init; }

        public bool Decrypted { get; init; }

        /// <summary>
        /// 0 No Dedup
        /// 1 File System Dedup
        /// 2 Unused
        /// 3 Unused
        /// 4 Email tree Dedup
        /// </summary>
        public byte DedupStatus { get; init; }

        public int DeletePending { get; init; }

        /// <summary>
        /// 0 Not Processed
        /// 1 Processed
        /// 2 In Progress
        /// 3 Processing Failure
        /// </summary>
        public byte DigestStatus { get; init; }

        public int DirectoryId { get; init; }

        public string DocExt { get; init; }

        public int Duplicate { get; init; }

        /// <summary>
        /// An Integer Offset Pointer to The [.EA.ZIP] Embedded File.
        /// </summary>
        public int EmbedOffset { get; init; }

        public bool Encrypted { get; init; }

        public int FamilyCount { get; init; }

        public int FamilyPid { get; init; }

        public long FamilySize { get; init; }

        /// <summary>
        /// File Type ID From LKFileCategory.
        /// </summary>
        public int FileCat { get; init; }

        public string Filename { get; init; } = string.Empty;

        public string FileTypeDesc { get; init; } = string.Empty;

        public int FileType { get; init; }

        public int FsAttributes { get; init; }

        public DateTime? FsCreated { get; init; }

        public DateTime? FsLastAccessed { get; init; }

        public DateTime? FsLastMod { get; init; }

        public Guid GUID { get; init; }

        public string Hash { get; init; } = string.Empty;

        public bool HasChildren { get; init; }

        public int Id { get; init; }

        /// <summary>
        /// 0 Ident Not Done
        /// 1 Extn Lookup
        /// 2 File Name Lookup
        /// 3 Hex Header lookup
        /// 4 PDF Signature lookup
        /// 5 Voting Phase 1
        /// 6 Voting Phase 2
        /// 7 Voting Phase 3
        /// 8 Voting Phase 4
        /// </summary>
        public byte IdentStatus { get; init; }

        /// <summary>
        /// This value will always reflect the current
        /// ProcessServer's content index.
        /// </summary>
        public int IndexId { get; init; }

        /// <summary>
        /// 0 Not Indexed
        /// 1 Indexed
        /// 2 Deindexing
        /// 3 Unindexable
        /// </summary>
        public byte IndexStatus { get; init; }

        /// <summary>
        /// This value will always reflect the current
        /// ProcessServer's content index.
        /// </summary>
        public int IndexStorageId { get; init; }

        public int InventoryPid { get; init; }

        public bool? IsCompound { get; init; }

        public bool? IsCompoundChild { get; init; }

        public bool IsExportable { get; init; }

        public bool? IsFilterable { get; init; }

        public bool? IsFiltered { get; init; }

        public bool? IsFilteredFamily { get; init; }

        public bool? IsSuspectExt { get; init; }

        /// <summary>
        /// 0 - Not Indexed
        /// 1 - Key Words Identified
        /// 2 - In Progress
        /// 3 - Failure
        /// </summary>
        public byte LangIdStatus { get; init; }

        public byte ListingStatus { get; init; }

        public int Lvl { get; init; }

        public int MailStoreId { get; init; }

        public string Md5Hash { get; init; } = string.Empty;

        /// <summary>
        /// 0 Unknown
        /// 1 Native
        /// 2 Attachment
        /// 3 EmbeddedObject
        /// 4 EmailItem
        /// </summary>
        public byte MetaStatus { get; init; }

        /// <summary>
        /// 0 Unknown
        /// 1 Native
        /// 2 Attachment
        /// 3 EmbeddedObject
        /// 4 EmailItem
        /// </summary>
        public byte MetaType { get; init; }

        public string MimeType { get; init; } = string.Empty;

        public int Nist { get; init; }

        /// <summary>
        /// 0 No NIST
        /// 1 Unknown
        /// 2 Miscellaneous
        /// 3 Application
        /// 4 OS
        /// </summary>
        public byte NistStatus { get; init; }

        /// <summary>
        /// 0 No OCR
        /// 1 Processed
        /// 2 Failed
        /// </summary>
        public byte? OcrStatus { get; set; }

        public int Originator { get; init; }

        public int ParentCat { get; init; }

        /// <summary>
        /// Can be null, since it has no default, unlike the other string fields.
        /// </summary>
        public string Password { get; init; }

        public int Pid { get; init; }

        public long Platform { get; init; }

        public bool Processed { get; init; }

        /// <summary>
        /// Settable so that a queue item can be attached after the row is loaded.
        /// </summary>
        public ProcessQueueItem ProcessQueueItem { get; set; }

        public int ReviewPriorityId { get; init; }

        public long Size { get; init; }

        public string Sha1Hash { get; init; } = string.Empty;

        public int SourceId { get; init; }

        public long StorageMethod { get; init; }

        public string Uuid { get; init; } = string.Empty;

        // Used in the debugger to return a composite URI if available
        // otherwise returns the Filename
        private string FilenameOrCompositeUri
        {
            // Falls back to CompositeUri when Filename is blank, so composite children still show
            // a name.
            get
            {
                if (!string.IsNullOrWhiteSpace(Filename))
                {
                    return Filename;
                }

                return CompositeUri;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string FullPath { get; private set; } = string.Empty;

        /// <summary>
        /// Lvl 0 joins the directory path to Filename. Any higher Lvl joins it to CompositeName
        /// instead, so CompositeName must be filled for nested items.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetFullPath(string directoryEntryPath)
        {
            // It is assumed that Lvl 0 items are top level Directory entries and merely need the Filename joined
            // to the directory path
            // While Lvl 1 items may simply need the CompositeName or have moved a bit further the point would be
            // they need the DirectoryEntry path and the Filename added
            var fullPath = Lvl > 0 ? CombinePathSafe(directoryEntryPath, CompositeName) : CombinePathSafe(directoryEntryPath, Filename);
            FullPath = fullPath;
        }

        /// <summary>
        /// Joins two path parts with exactly one backslash. For example, "C:\a\" and "\b.txt" give
        /// "C:\a\b.txt". If either part is blank, the other is returned unchanged, and two blank
        /// parts return the first one.
        /// </summary>
        private static string CombinePathSafe(string basePath, string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return basePath ?? "";
            }

            if (string.IsNullOrWhiteSpace(basePath))
            {
                return relativePath ?? "";
            }

            // The compiler doesn't understand the above check
            basePath ??= "";
            // Both parts are known to be non-blank here, so these lines only satisfy nullable
            // analysis.
            relativePath ??= "";

            // Only backslashes are trimmed, so forward slashes pass through untouched.
            relativePath = relativePath.TrimStart('\\');

            return basePath.TrimEnd('\\') + "\\" + relativePath;
        }
    }
}
