using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Encoding = System.Text.Encoding;
using FileAttributes = System.IO.FileAttributes;
using SearchOption = System.IO.SearchOption;

namespace DiscoveryPortal.Common;

/// <summary>
/// Represents a unique file path.
/// </summary>
public sealed record FilePath
{
    private readonly Lazy<FileInfo> fileInfo;

    private readonly string originalPath;

    private DirectoryPath directory;

    private FileVersionInfo fileVersionInfo;

    /// <summary>
    /// Initializes a new instance of the <see cref="FilePath" /> class.
    /// </summary>
    /// <param name="file">The path.</param>
    public FilePath(string file)
    {
        originalPath = file;
        // Paths of 250 or more characters are made safe before being resolved; shorter ones are
        // used as given. Resolution is deferred until first use.
        fileInfo = new Lazy<FileInfo>(() => new FileInfo(file.Length >= 250 ? FileUtils.MakeSafePath(file) : file));
    }

    /// <summary>
    /// Gets the directory that this file points to.
    /// </summary>
    /// <value>The directory the file is located into.</value>
    public DirectoryPath Directory => directory ?? (directory = new DirectoryPath(Path.GetDirectoryName(originalPath)));

    /// <summary>
    /// Gets a value indicating whether or not the file referenced
    /// by this instance currently exists.
    /// </summary>
    /// <value><c>true</c> if the file exists; otherwise, <c>false</c>.</value>
    public bool Exists
    {
        get
        {
            // Refresh first because the FileInfo is cached and would otherwise report state from
            // its first read.
            FileInfo.Refresh();
            return FileInfo.Exists;
        }
    }

    /// <summary>
    /// Gets the extension of the file.
    /// </summary>
    /// <value>The extension of the file.</value>
    public string Extension => FileInfo.Extension;

    /// <summary>
    /// Gets the name of the file.
    /// </summary>
    /// <value>The name of the file.</value>
    public string FileName => fileInfo.Value.Name;

    /// <summary>
    /// Gets the file version information.
    /// </summary>
    /// <value>File version information.</value>
    public FileVersionInfo FileVersionInfo => fileVersionInfo ?? (fileVersionInfo = FileVersionInfo.GetVersionInfo(FileInfo.FullName));

    /// <summary>
    /// Gets the full path of the file.
    /// </summary>
    /// <value>The full path of the file.</value>
    public string FullPath => FileInfo.FullName;

    public string OriginalPath => originalPath;

    /// <summary>
    /// Determines whether this instance and another refer to the same path.
    /// </summary>
    /// <param name="other">The other file path.</param>
    /// <returns><c>true</c> if both were built from the same path; otherwise, <c>false</c>.</returns>
    public bool Equals(FilePath other)
    {
        return other is not null && string.Equals(originalPath, other.originalPath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns a hash code based on the path.
    /// </summary>
    /// <returns>The hash code.</returns>
    public override int GetHashCode()
    {
        return originalPath?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// The full path: the record's generated text would read every property, and the version info
    /// of a missing file throws.
    /// </summary>
    public override string ToString() => FullPath;

    /// <summary>
    /// Gets the size of the file in bytes.
    /// </summary>
    /// <value>The size in bytes.</value>
    public long Size
    {
        get
        {
            // No refresh here, so the result may reflect cached state; a missing file reports size
            // 0 instead of throwing.
            if(!FileInfo.Exists)
            {
                return 0;
            }
            return FileInfo.Length;
        }
    }

    /// <summary>
    /// Gets the underlying file information instance.
    /// </summary>
    /// <value>The file information.</value>
    private FileInfo FileInfo => fileInfo.Value;

    public static FilePath FromSpecialFolder(Environment.SpecialFolder specialFolder, string filename)
    {
        var directory = new DirectoryPath(specialFolder);
        return directory.ToFile(filename);
    }

    public static DirectoryPath GetDirectory(string file)
    {
        return PathUtils.GetDirectory(file);
    }
    
    public static FilePath GetTempFileName()
    {
        return new FilePath(Path.GetTempFileName());
    }

    /// <summary>
    /// Copies this file to another file path.
    /// </summary>
    /// <param name="file">The file to copy to.</param>
    public void CopyTo(FilePath file)
    {
        CopyTo(file, false);
    }

    public void CopyTo(Stream stream)
    {
        using var readStream = OpenRead();
        readStream.CopyTo(stream);
        
    }

    /// <summary>
    /// Copies this file to another file path.
    /// </summary>
    /// <param name="file">The file to copy to.</param>
    /// <param name="overwrite">Overwrite existing file if true.</param>
    public void CopyTo(FilePath file, bool overwrite)
    {
        if(overwrite && file.Exists)
        {
            // A read-only target would make File.Copy fail even with overwrite, so the attribute
            // is cleared first.
            if((File.GetAttributes(file.FullPath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                file.SetAttributes(FileAttributes.Normal);
            }
        }

        File.Copy(FullPath, file.FullPath, overwrite);
    }

    /// <summary>
    /// Deletes the current <see cref="FilePath" />.
    /// </summary>
    public void Delete()
    {
        // Deleting a file that is not there is a no-op.
        if(Exists)
        {
            FileInfo.Delete();
        }
    }

    /// <summary>
    /// Gets the file name without extension.
    /// </summary>
    /// <returns>The file name without extension.</returns>
    public string GetFileNameWithoutExtension()
    {
        return Path.GetFileNameWithoutExtension(FullPath);
    }

    /// <summary>
    /// Returns the last write time to the specified file.
    /// </summary>
    public DateTime GetLastWriteTime()
    {
        return File.GetLastWriteTime(FullPath);
    }

    /// <summary>
    /// Sets the file attributes on the specified file path.
    /// </summary>
    /// <param name="fileAttributes">The <see cref="FileAttributes"/>.</param>
    public void SetAttributes(FileAttributes fileAttributes)
    {
        File.SetAttributes(FullPath, fileAttributes);
    }

    /// <summary>
    /// Move the current file to another file path.
    /// </summary>
    /// <param name="file">The file to move to.</param>
    public void MoveTo(FilePath file)
    {
        // Copy to the new location.
        FileInfo.CopyTo(file.FullPath, true);

        // Delete the old one.
        FileInfo.Delete();
    }

    /// <summary>
    /// Open a stream in read mode.
    /// </summary>
    /// <returns>An open <see cref="Stream" />.</returns>
    public Stream OpenRead()
    {
        return FileInfo.OpenRead();
    }

    /// <summary>
    /// Open a stream in writing mode.
    /// </summary>
    /// <returns>An open <see cref="Stream" />.</returns>
    public Stream OpenWrite()
    {
        return FileInfo.OpenWrite();
    }

    /// <summary>
    /// Reads the entire contents of a file as a byte array.
    /// </summary>
    /// <returns></returns>
    public byte[] ReadAllBytes()
    {
        return File.ReadAllBytes(FullPath);
    }

    /// <summary>
    /// Reads the entire contents of a text file.
    /// </summary>
    /// <returns></returns>
    public string ReadAllText()
    {
        // Defaults to UTF-8 for both reading and writing so round trips through these helpers
        // match.
        return ReadAllText(Encoding.UTF8);
    }

    /// <summary>
    /// Reads the entire contents of a text file.
    /// </summary>
    /// <param name="encoding"></param>
    /// <returns></returns>
    public string ReadAllText(Encoding encoding)
    {
        return File.ReadAllText(FullPath, encoding);
    }

    /// <summary>
    /// Writes bytes to a file from an open readable stream.
    /// </summary>
    /// <param name="input"></param>
    public void WriteAllBytes(Stream input)
    {
        // Deleted first because OpenWrite does not truncate, so a shorter input would otherwise
        // leave old trailing bytes.
        if(Exists)
        {
            Delete();
        }
        
        using var output = OpenWrite();
        // Copies from the input's current position to its end; the caller owns and disposes the
        // input stream.
        input.CopyTo(output);
    }

    /// <summary>
    /// Writes bytes to a file.
    /// </summary>
    /// <param name="bytes"></param>
    public void WriteAllBytes(IEnumerable<byte> bytes)
    {
        File.WriteAllBytes(FullPath, bytes.ToArray());
    }

    /// <summary>
    /// Writes text to a file.
    /// </summary>
    /// <param name="text"></param>
    public void WriteAllText(string text)
    {
        WriteAllText(text, Encoding.UTF8);
    }

    /// <summary>
    /// Writes text to a file.
    /// </summary>
    /// <param name="text"></param>
    /// <param name="encoding"></param>
    public void WriteAllText(string text, Encoding encoding)
    {
        File.WriteAllText(FullPath, text, encoding);
    }
}
