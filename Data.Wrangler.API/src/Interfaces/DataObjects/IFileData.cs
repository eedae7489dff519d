/*
 * Describes one source file for selection, copying and reporting: its location, timestamps, size,
 * attribute flags, custodian and file type. The file type appears twice, once as a settable value
 * and once derived from the extension. FiletypeChanged and GetFiletypeAndExtensionComparison
 * report on the two together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Data.Wrangler.API.Enums;

namespace Data.Wrangler.API.Interfaces.DataObjects
{
    public interface IFileData
    {
        bool AlreadyAccessed { get; set; }

        FileAttributes Attributes { get; set; }

        DateTime CreationTime { get; set; }

        string Custodian { get; set; }

        string Extension { get; }

        string FileCopyRoot { get; set; }

        Filetype Filetype { get; set; }

        /// <summary>
        /// Read-only, unlike Filetype, because it follows from Extension rather than from
        /// identification.
        /// </summary>
        Filetype FiletypeByExtension { get; }

        bool FiletypeChanged { get; }

        string FullName { get; }

        string FullPath { get; set; }

        string IdentifiedDescription { get; set; }

        IList<string> IdentifiedExtensions { get; set; }

        bool IsArchive { get; }

        bool IsCompressed { get; }

        bool IsEncrypted { get; }

        bool IsHidden { get; }

        bool IsNormal { get; }

        bool IsOffline { get; }

        /// <summary>
        /// The only attribute flag with a setter; the other Is flags can only be read.
        /// </summary>
        bool IsReadOnly { get; set; }

        bool IsSystem { get; }

        bool IsTemporary { get; }

        DateTime LastAccessTime { get; set; }

        DateTime LastWriteTime { get; set; }

        string Name { get; }

        string Path { get; }

        long Size { get; set; }

        string GetAttributeList();

        string GetFiletypeAndExtensionComparison();

        void RemoveEnhancedIdentification();
    }
}
