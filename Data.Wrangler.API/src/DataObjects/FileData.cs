/*
 * Describes one file: its full path, size, timestamps, attribute flags, custodian and two file
 * types. One type comes from the file extension and is fixed; the other can be replaced by a later
 * content-based identification. Path, name and extension are all derived from FullPath when read.
 * The flag properties test bits in Attributes, and both string methods build readable summaries
 * from these values.
 */
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using Data.Wrangler.API.Common;

namespace Data.Wrangler.API.DataObjects
{
    [ExcludeFromCodeCoverage]
    public class FileData : IFileData
    {
        public FileData(Filetype filetype)
            {
                // FiletypeByExtension must be assigned before RemoveEnhancedIdentification runs,
                // because that method copies it into Filetype; a new instance therefore starts
                // with FiletypeChanged false.
                AlreadyAccessed = false;
                FiletypeByExtension = filetype;
                RemoveEnhancedIdentification();
            }

        public bool AlreadyAccessed { get; set; }

        public FileAttributes Attributes { get; set; }

        public DateTime CreationTime { get; set; }

        public string Custodian { get; set; }

        /// <summary>
        /// The path pieces are recomputed from FullPath on every read. For FullPath
        /// "C:\docs\report.pdf", Extension is ".pdf", FullName is "report.pdf", Name is "report"
        /// and Path is "C:\docs".
        /// </summary>
        public string Extension => System.IO.Path.GetExtension(FullPath);

        public string FileCopyRoot { get; set; }

        public Filetype Filetype { get; set; }

        public Filetype FiletypeByExtension { get; }

        /// <summary>
        /// True only after something assigns Filetype a value that differs from the one derived
        /// from the extension; RemoveEnhancedIdentification makes it false again.
        /// </summary>
        public bool FiletypeChanged => Filetype != FiletypeByExtension;

        public string FullName => System.IO.Path.GetFileName(FullPath);

        public string FullPath { get; set; }

        public string IdentifiedDescription { get; set; }

        public IList<string> IdentifiedExtensions { get; set; }

        /// <summary>
        /// Each flag property masks a single FileAttributes bit. Setting Attributes to Archive |
        /// Hidden makes IsArchive and IsHidden true and every other flag false.
        /// </summary>
        public bool IsArchive => (Attributes & FileAttributes.Archive) == FileAttributes.Archive;

        public bool IsCompressed => (Attributes & FileAttributes.Compressed) == FileAttributes.Compressed;

        public bool IsEncrypted => (Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted;

        public bool IsHidden => (Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;

        public bool IsNormal => (Attributes & FileAttributes.Normal) == FileAttributes.Normal;

        public bool IsOffline => (Attributes & FileAttributes.Offline) == FileAttributes.Offline;

        /// <summary>
        /// Unlike the flags around it, this property is stored on its own and is not read from the
        /// ReadOnly bit in Attributes, so the two can disagree.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool IsSystem => (Attributes & FileAttributes.System) == FileAttributes.System;

        public bool IsTemporary => (Attributes & FileAttributes.Temporary) == FileAttributes.Temporary;

        public DateTime LastAccessTime { get; set; }

        public DateTime LastWriteTime { get; set; }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(FullPath);

        public string Path => System.IO.Path.GetDirectoryName(FullPath);

        public long Size { get; set; }

        /// <summary>
        /// Labels are added in a fixed order and joined with "; "; Archive | Hidden gives "Archive;
        /// Hidden", and an empty string results when no flag is set.
        /// </summary>
        public string GetAttributeList()
            {
                var attribs = new List<string>();

                if (IsArchive)
                    attribs.Add("Archive");

                if (IsCompressed)
                    attribs.Add("Compressed");

                if (IsEncrypted)
                    attribs.Add("Encrypted");

                if (IsHidden)
                    attribs.Add("Hidden");

                if (IsNormal)
                    attribs.Add("Normal");

                if (IsOffline)
                    attribs.Add("Offline");

                // Reads the separately stored IsReadOnly property, not Attributes.
                if (IsReadOnly)
                    attribs.Add("Read Only");

                if (IsSystem)
                    attribs.Add("System");

                if (IsTemporary)
                    attribs.Add("Temporary");

                return string.Join("; ", attribs);
            }

        public string GetFiletypeAndExtensionComparison()
        {
            // IdentifiedExtensions must not be null here, since string.Join throws on a null
            // sequence; the constructor and RemoveEnhancedIdentification both assign an empty
            // list.
            return $"Identified File Type: {ApiUtilities.TypeString(Filetype)}; Identified Description: {IdentifiedDescription}; Identified Extensions: {string.Join(", ", IdentifiedExtensions)}; Physical Extension: {Extension}; File Type By Extension: {ApiUtilities.TypeString(FiletypeByExtension)}";
        }

        /// <summary>
        /// Undoes any content-based identification: the type falls back to the extension-derived
        /// value and the description and extension list are cleared.
        /// </summary>
        public void RemoveEnhancedIdentification()
        {
            Filetype = FiletypeByExtension;
            IdentifiedDescription = string.Empty;
            IdentifiedExtensions = new List<string>();
        }

        /// <inheritdoc />
        public override string ToString()
            {
                // An empty or null custodian is shown as "<unassigned>".
                var custodian = string.IsNullOrEmpty(Custodian) ? "<unassigned>" : Custodian;
                var sb = new StringBuilder();

                sb.Append($"Path: {Path}; Name: {FullName}; Size: {ApiUtilities.SizeInAppropriateUnits(Size)}; File Type: {ApiUtilities.TypeString(Filetype)}; Creation Time: {CreationTime}; Last Access Time: {LastAccessTime}; Last Write Time:{LastWriteTime}; Custodian: {custodian}");

                // When Attributes is 0 the text ends with "."; otherwise the attribute list is
                // appended with no trailing period. When Attributes is 0, a true IsReadOnly is not
                // shown, because GetAttributeList is not called.
                return Attributes == 0 ? sb.ToString() + "." : sb.ToString() + "; Attributes: " + GetAttributeList();
            }
        }
}
