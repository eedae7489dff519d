using PriviDor.QuaroVik.FileSystems;
using System;
using System.IO;

namespace PriviDor.QuaroVik.UfdrDataModel.Interfaces
{
    /// <summary>
    /// Defines an artifact attachment.
    /// </summary>
    public interface IAttachment
    {
        /// <summary>
        /// The Sha1 Hash of the Guid asString data found within the chunk.
        /// </summary>
        string IdentityHash { get; }
        /// <summary>
        /// The course name for the file, including the extension (0054.xml).
        /// </summary>
        string FileName { get; }
        /// <summary>
        /// The extension if found, no dot is included.
        /// </summary>
        string Extension { get; }
        /// <summary>
        /// The original attachment file-name.
        /// </summary>
        string OriginalFileName { get; }
        /// <summary>
        /// The original extracted data path for forensic traceability.
        /// </summary>
        string OriginalExtractedPath { get; }
        /// <summary>
        /// The archive status of the file if has been extracted or failed along with messaging.
        /// </summary>
        UfdrResponse ArchiveStatus { get; }
        /// <summary>
        /// The order in which the file appeared in the archive for extraction.
        /// </summary>
        public int Index { get; }
        /// <summary>
        /// The archive path relative to UfdrFile.UfdrRootFolder.
        /// </summary>
        string ArchivePath { get; }
        /// <summary>
        /// The unpacked file size.
        /// </summary>
        public ulong Size { get; }
        /// <summary>
        /// The packed (as stored in the archive) file size.
        /// </summary>
        public ulong PackedSize { get; }
        /// <summary>
        /// The last file modified date.
        /// </summary>
        public DateTime LastWriteTime { get; }
        /// <summary>
        /// The creation date.
        /// </summary>
        public DateTime CreationTime { get; }
        /// <summary>
        /// The last date/time the file was accessed.
        /// </summary>
        public DateTime LastAccessTime { get; }

        /// <summary>
        /// Extract the attachment to the specified stream.
        /// </summary>
        /// <param name="outputStream">An open Stream with write permissions to extract the attachment to.</param>
        void Extract(Stream outputStream);

    }
}
