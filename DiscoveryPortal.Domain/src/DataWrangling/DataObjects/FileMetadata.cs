using System.IO;
using DiscoveryPortal.Common;

namespace DiscoveryPortal.Domain.DataWrangling.DataObjects;

/// <summary>
/// Represents the metadata for a file to be wrangled.
/// </summary>
/// <param name="FullPath">The full path to the file.</param>
/// <param name="FiletypeByExtension">The filetype of the file.</param>
/// <param name="Custodian">The custodian of the file.</param>
/// <param name="FileCopyRoot">The copy root of the file.</param>
/// <param name="Size">The size of the file in bytes.</param>
/// <param name="CreationTime">The creation time of the file.</param>
/// <param name="LastAccessTime">The last access time of the file.</param>
/// <param name="LastWriteTime">The last write time of the file.</param>
/// <param name="Attributes">The file attributes.</param>
/// <param name="AlreadyAccessed">A value indicating whether the file has already been accessed.</param>
public sealed record FileMetadata(
    string FullPath,
    string FiletypeByExtension,
    string Custodian,
    string FileCopyRoot,
    long Size,
    DateTime CreationTime,
    DateTime LastAccessTime,
    DateTime LastWriteTime,
    FileAttributes Attributes,
    bool AlreadyAccessed)
{
    /// <summary>
    /// Built lazily by the FilePath property on first use, so a record whose path parts are never
    /// read never parses FullPath. The cache is per instance and is not recomputed if a copy made
    /// with a with-expression changes FullPath.
    /// </summary>
    private FilePath? filePath;
    /// <summary>
    /// Starts equal to the extension-based type so FiletypeChanged is false until identification
    /// sets a different value; the positional FiletypeByExtension stays unchanged as the baseline
    /// for that comparison.
    /// </summary>
    private string filetype = FiletypeByExtension;
    private string identifiedDescription = string.Empty;
    /// <summary>
    /// Defaults to an empty list rather than null, so readers can enumerate IdentifiedExtensions
    /// before identification has run.
    /// </summary>
    private IList<string> identifiedExtensions = new List<string>();

    /// <summary>
    /// Gets the file path.
    /// </summary>
    private FilePath FilePath => filePath ??= new FilePath(FullPath);

    /// <summary>
    /// Compares all state except the lazily built path cache.
    /// </summary>
    /// <param name="other">The record to compare with.</param>
    /// <returns>True if the records hold equal values.</returns>
    public bool Equals(FileMetadata? other) =>
        other is not null
        && FullPath == other.FullPath
        && FiletypeByExtension == other.FiletypeByExtension
        && Custodian == other.Custodian
        && FileCopyRoot == other.FileCopyRoot
        && Size == other.Size
        && CreationTime == other.CreationTime
        && LastAccessTime == other.LastAccessTime
        && LastWriteTime == other.LastWriteTime
        && Attributes == other.Attributes
        && AlreadyAccessed == other.AlreadyAccessed
        && filetype == other.filetype
        && identifiedDescription == other.identifiedDescription
        && EqualityComparer<IList<string>>.Default.Equals(identifiedExtensions, other.identifiedExtensions);

    /// <summary>
    /// Hashes the record's values that Equals compares, without the lazily built path cache.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode() =>
        (FullPath, FiletypeByExtension, Custodian, FileCopyRoot, Size, CreationTime, LastAccessTime, LastWriteTime, Attributes, AlreadyAccessed, filetype, identifiedDescription, identifiedExtensions).GetHashCode();

    /// <summary>
    /// Gets the extension of the file.
    /// </summary>
    public string Extension => FilePath.Extension;

    /// <summary>
    /// Gets or sets the filetype of the file.
    /// </summary>
    public string Filetype { get => filetype; set => filetype = value; }

    /// <summary>
    /// Gets a value indicating whether the filetype has changed.
    /// </summary>
    public bool FiletypeChanged => Filetype != FiletypeByExtension;

    /// <summary>
    /// Gets the full name of the file.
    /// </summary>
    public string FullName => FilePath.FileName;

    /// <summary>
    /// Gets or sets the identified description of the file.
    /// </summary>
    public string IdentifiedDescription { get => identifiedDescription; set => identifiedDescription = value; }

    /// <summary>
    /// Gets or sets the identified extensions of the file.
    /// </summary>
    public IList<string> IdentifiedExtensions { get => identifiedExtensions; set => identifiedExtensions = value; }

    /// <summary>
    /// Gets a value indicating whether the file is an archive.
    /// </summary>
    public bool IsArchive => Attributes.HasFlag(FileAttributes.Archive);

    /// <summary>
    /// Gets a value indicating whether the file is compressed.
    /// </summary>
    public bool IsCompressed => Attributes.HasFlag(FileAttributes.Compressed);

    /// <summary>
    /// Gets a value indicating whether the file is encrypted.
    /// </summary>
    public bool IsEncrypted => Attributes.HasFlag(FileAttributes.Encrypted);

    /// <summary>
    /// Gets a value indicating whether the file is hidden.
    /// </summary>
    public bool IsHidden => Attributes.HasFlag(FileAttributes.Hidden);

    /// <summary>
    /// Gets a value indicating whether the file is normal.
    /// </summary>
    public bool IsNormal => Attributes.HasFlag(FileAttributes.Normal);

    /// <summary>
    /// Gets a value indicating whether the file is offline.
    /// </summary>
    public bool IsOffline => Attributes.HasFlag(FileAttributes.Offline);

    /// <summary>
    /// Gets a value indicating whether the file is read-only.
    /// </summary>
    public bool IsReadOnly => Attributes.HasFlag(FileAttributes.ReadOnly);

    /// <summary>
    /// Gets a value indicating whether the file is a system file.
    /// </summary>
    public bool IsSystem => Attributes.HasFlag(FileAttributes.System);

    /// <summary>
    /// Gets a value indicating whether the file is temporary.
    /// </summary>
    public bool IsTemporary => Attributes.HasFlag(FileAttributes.Temporary);

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    public string Name => FilePath.GetFileNameWithoutExtension();

    /// <summary>
    /// Gets the path of the file.
    /// </summary>
    public string Path => FilePath.Directory.OriginalPath;

    /// <summary>
    /// Sets the extended identification properties of the file.
    /// </summary>
    /// <param name="filetype">The filetype of the file.</param>
    /// <param name="identifiedDescription">The identified description of the file.</param>
    /// <param name="identifiedExtensions">The identified extensions of the file.</param>
    public void SetExtendedIdentificationProperties(string? filetype, string? identifiedDescription, IList<string> identifiedExtensions)
    {
        // The nullable arguments are stored as given. A null filetype differs from any non-null
        // FiletypeByExtension, so FiletypeChanged then reads true. All three values are replaced
        // together; passing only some of them is not possible.
        Filetype = filetype;
        IdentifiedDescription = identifiedDescription;
        IdentifiedExtensions = identifiedExtensions;
    }
}
