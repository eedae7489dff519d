using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DirectoryInfo = System.IO.DirectoryInfo;
using Enumerable = System.Linq.Enumerable;
using Environment = System.Environment;
using Exception = System.Exception;
using File = System.IO.File;
using Path = System.IO.Path;
using SearchOption = System.IO.SearchOption;

namespace DiscoveryPortal.Common;

/// <summary>
/// Represents a unique path for a directory.
/// </summary>
public sealed record DirectoryPath
{
    public static readonly char AltDirectorySeparatorChar = Path.AltDirectorySeparatorChar;
    public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;
    public static readonly char PathSeparator = Path.PathSeparator;
    public static readonly char VolumeSeparatorChar = Path.VolumeSeparatorChar;

    private DirectoryInfo directoryInfo;

    private readonly string originalPath;

    /// <inheritdoc />
    public bool Equals(DirectoryPath other) => other is not null && string.Equals(originalPath, other.originalPath);

    /// <inheritdoc />
    public override int GetHashCode() => originalPath?.GetHashCode() ?? 0;

    /// <inheritdoc />
    public DirectoryPath(string directory)
    {
        // The path is kept exactly as given; it is only made safe and resolved when DirectoryInfo
        // is first read, so a bad path fails there and not here.
        originalPath = directory;
    }

    /// <inheritdoc />
    public DirectoryPath(Environment.SpecialFolder specialFolder)
    {
        originalPath = Environment.GetFolderPath(specialFolder);
    }

    /// <summary>
    /// Gets a value indicating whether or not this directory exists.
    /// </summary>
    /// <value><c>true</c> if this directory exists; otherwise, <c>false</c>.</value>
    public bool Exists => DirectoryInfo.Exists;

    /// <summary>
    /// Gets the full path (including the directory name).
    /// </summary>
    /// <value>The path to the directory.</value>
    public string FullPath => DirectoryInfo.FullName;

    /// <summary>
    /// Gets the name of the directory.
    /// </summary>
    /// <value>The name of the directory.</value>
    public string Name => DirectoryInfo.Name;

    /// <summary>
    /// The unresolved string passed to the constructor, before any safe-path conversion.
    /// </summary>
    public string OriginalPath => originalPath;

    /// <summary>
    /// Gets the underlying directory information.
    /// </summary>
    /// <value>The <see cref="DirectoryInfo"/> instance.</value>
    private DirectoryInfo DirectoryInfo => directoryInfo ?? (directoryInfo = CreateSafe(OriginalPath));

    /// <summary>
    /// Create a new <see cref="DirectoryPath"/> from a root directory and one or more paths.
    /// </summary>
    /// <param name="directory">The root directory.</param>
    /// <param name="paths">The paths to combine.</param>
    /// <returns></returns>
    public static DirectoryPath Create(string directory, params string[] paths)
    {
        // A null paths array throws ArgumentNullException from Any rather than this
        // ArgumentException.
        if(!paths.Any())
        {
            throw new ArgumentException("Expected at least one path.", nameof(paths));
        }
        return new DirectoryPath(directory).CombineDirectory(paths);
    }

    /// <summary>
    /// Create a new <see cref="DirectoryPath"/> from a special folder and one or more paths.
    /// </summary>
    /// <param name="specialPath">The special folder.</param>
    /// <param name="paths">The paths to combine.</param>
    /// <returns></returns>
    public static DirectoryPath Create(Environment.SpecialFolder specialPath, params string[] paths)
    {
        // Unlike the string overload, an empty paths list is allowed here and yields the special
        // folder itself.
        return new DirectoryPath(specialPath).CombineDirectory(paths);
    }

    public static string CreateFullPath(params string[] paths)
    {
        if(!paths.Any())
        { throw new ArgumentException("Expected at least one path.", nameof(paths)); }
        // The first entry is the root and the rest are appended to it, so one entry returns that
        // path fully resolved.
        return new DirectoryPath(paths[0]).CombineDirectory(paths.Skip(1).ToArray()).FullPath;
    }

    /// <summary>
    /// Returns the temporary folder of the current user.
    /// </summary>
    /// <returns>The temporary directory.</returns>
    public static DirectoryPath TempPath()
    {
        return new DirectoryPath(Path.GetTempPath());
    }
    
    /// <summary>
    /// Returns a new file based on the current directory.
    /// The file name will be relative to the file name of the
    /// file passed to the method.
    /// </summary>
    /// <param name="file">The file to use for its filename.</param>
    /// <returns>A file based on the current directory.</returns>
    public FilePath WithFileNameFrom(FilePath file)
    {
        if(file == null)
        {
            throw new ArgumentNullException(nameof(file));
        }

        // Only the file name is taken from the argument; its own directory is discarded.
        return new FilePath(Path.Combine(DirectoryInfo.FullName, file.FileName));
    }

    /// <summary>
    /// Combines the current path with another.
    /// </summary>
    /// <param name="segments">The segments to combine with.</param>
    /// <returns></returns>
    public DirectoryPath CombineDirectory(params string[] segments)
    {
        // Combines against the resolved full path, not the original string, so a relative root is
        // fixed to the current directory at first use. A rooted segment replaces everything before
        // it.
        return new DirectoryPath(Path.Combine(new[] { DirectoryInfo.FullName }.Concat(segments).ToArray()));
    }

    /// <summary>
    /// Ensures that the directory exists. If it doesn't exist, it will be created.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the directory did not exist and was created;
    /// <c>false</c> if the directory already existed.
    /// </returns>
    public bool EnsureExists()
    {
        if(!DirectoryInfo.Exists)
        {
            // Create also makes any missing parent directories.
            DirectoryInfo.Create();
            // The cached DirectoryInfo is not refreshed, so Exists may still report false after
            // this returns.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Gets all the files known to this directory, based on the specified
    /// filter and search option.
    /// </summary>
    /// <param name="filter">The file filter.</param>
    /// <param name="options">The search options.</param>
    /// <returns>All files named known to this directory.</returns>
    public IEnumerable<FilePath> GetFiles(string filter, SearchOption options)
    {
        // The search runs eagerly; only the FilePath projection is deferred.
        return DirectoryInfo.GetFiles(filter, options).Select(d => new FilePath(d.FullName));
    }

    /// <summary>
    /// Returns a file based on the current directory.
    /// </summary>
    /// <param name="segments">The file name (and/or paths).</param>
    /// <returns>A file based on the current directory.</returns>
    public FilePath ToFile(params string[] segments)
    {
        if(segments == null || !segments.Any())
        {
            // An empty array is reported as ArgumentNullException too, so callers see one
            // exception type for both cases.
            throw new ArgumentNullException(nameof(segments), "One or more segments should be specified.");
        }
        return new FilePath(Path.Combine(new[] { DirectoryInfo.FullName }.Concat(segments).ToArray()));
    }

    /// <summary>
    /// Creates an instance of <see cref="DirectoryInfo"/> based on the specified folder,
    /// using a safe form of its path.
    /// </summary>
    /// <param name="folder"></param>
    /// <returns></returns>
    private DirectoryInfo CreateSafe(string folder)
    {
        return new DirectoryInfo(FileUtils.MakeSafePath(folder));
    }
}
