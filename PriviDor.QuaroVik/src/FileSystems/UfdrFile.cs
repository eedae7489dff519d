/*
 * Opens a UFDR file as a SevenZipArchive, then finds and extracts entries in it by name or index.
 * Initialize must run first; it drops any earlier state, opens the file stream and the archive,
 * and can load TaggedFilesMap from a pre-parse chunk directory. Name lookups go through
 * FindSpecificFile, which builds a case-insensitive name-to-index dictionary on first use and then
 * reads entries by index. LocateAttachment tries a local path, then an extracted path, then a file
 * name, and records in LocationResolutions flags which inputs were given, which matched and which
 * missed. The recording search can also try fixed folders under files\. Close and Dispose release
 * the archive, the stream and the index.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PriviDor.QuaroVik.ExtensionLibrary;
using PriviDor.QuaroVik.FileSystems.Cellebrite;

using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;

using IXVARO.SevenZipUtils.SevenZipLib;

namespace PriviDor.QuaroVik.FileSystems;

public class UfdrFile : IDisposable
{
    /// <summary>
    /// Bits are combined with |. For example, a local-path miss followed by an extracted-path hit
    /// yields LocalPathPresent|LocalPathMissing|ExtractedPathPresent|ExtractedPathUsed =
    /// 0x8|0x20|0x40|0x80 = 0xE8.
    /// </summary>
    [Flags]
    public enum LocationResolutions : UInt16
    {
        None = 0,
        FileIdPresent = 2,
        FileIdMappedToLocalPath = 4,
        LocalPathPresent = 8,
        LocalPathUsed = 0x10,
        LocalPathMissing = 0x20,
        ExtractedPathPresent = 0x40,
        ExtractedPathUsed = 0x80,
        ExtractedPathMissing = 0x100,
        FileNamePresent = 0x200,
        FileNameUsed = 0x400,
        FileNameMissing = 0x800,
        KnownLocationsUsed = 0x1000,
        KnownLocationsMissing = 0x2000,
        LocationException = 0x8000,
    }

    /// <summary>
    /// Chooses which search LocateAttachment runs.
    /// </summary>
    public enum CellebriteFileLookupAlgorithms
    {
        InstantMessage = 0,
        Recording = 1,
    }

    private Stream? _zipFileStream;
    private SevenZipArchive? _zipArchive;
    /// <summary>
    /// Stays null until the first name lookup and is reset by Close, so a reopened archive gets a
    /// freshly built index.
    /// </summary>
    private Dictionary<string, int>? SZE_nameToIndex;

    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// Replaced only when Initialize receives a chunk directory. Close does not clear it, so
    /// reinitializing without a directory keeps the previous map.
    /// </summary>
    public Dictionary<Guid, string> TaggedFilesMap { get; private set; } = [];

    /// <summary>
    /// Initialize sets FilePath before its checks, so after a failed open FilePath can be non-empty
    /// while this is still false.
    /// </summary>
    public bool IsFileOpen => (!string.IsNullOrWhiteSpace(FilePath) && _zipArchive != null);

    /// <summary>
    /// Returns an empty string for a null or empty id, for text Guid.TryParse rejects, and for a
    /// GUID that is not in the map.
    /// </summary>
    public string LookupFileIdToLocalPath(string fileId)
    {
        if (!string.IsNullOrEmpty(fileId) && Guid.TryParse(fileId, out var guid) &&
            TaggedFilesMap.TryGetValue(guid, out var path))
        {
            return path;
        }

        return string.Empty;
    }

    /// <summary>
    /// The archive is disposed before the stream it was opened on. Each field is nulled, so calling
    /// Close again is harmless.
    /// </summary>
    public void Close()
    {
        _zipArchive?.Dispose();
        _zipArchive = null;

        _zipFileStream?.Dispose();
        _zipFileStream = null;

        SZE_nameToIndex = null;
    }

    public void Dispose()
    {
        Close();
    }

    public void Initialize(string filePathUfdr, string preParseChunkDirectory = "")
    {
        Log.Debug($"UfdrFile.Initialize({filePathUfdr})");
        FilePath = filePathUfdr;

        // Close runs before validation, so even a blank or missing path leaves no earlier archive
        // open.
        Close();

        if (string.IsNullOrWhiteSpace(FilePath))
        {
            throw new ArgumentException("No UFDR File Specified. Please provide a correct UFDR file path.");
        }

        if (!File.Exists(FilePath))
        {
            throw new FileNotFoundException($"UFDR File Not Found: {FilePath}");
        }

        try
        {
            _zipFileStream = FilePath.OpenRead();
            _zipArchive = new SevenZipArchive();
            _zipArchive.Open(_zipFileStream, "");

            if (!string.IsNullOrEmpty(preParseChunkDirectory))
            {
                TaggedFilesMap = ReportXmlFile.LoadTaggedFilesLookup(preParseChunkDirectory);
            }
            else
            {
                Log.Warning("Pre-parse chunk directory not provided, skipping loading taggedFiles lookup. This may impact attachment location success if the report relies on taggedFiles paths.");
            }
        }
        catch(Exception) {
            Close();
            throw;
        }
    }
    
    /// <summary>
    /// Throws ArgumentNullException for null and InvalidDataException when no archive is open.
    /// Returns null when no entry has that name, compared ignoring case.
    /// </summary>
    private SevenZipEntry? FindSpecificFile(string filePath)
    {
        if (filePath == null)
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        if (!IsFileOpen)
        {
            throw new InvalidDataException("Initialization was not called.");
        }

        return SZE_GetByName(filePath);
    }

    public LocationEntry LocateAttachment(
        string? searchOriginalFileName, 
        string? searchLocalFile = null, 
        string? searchOriginalExtractedPath = null,
        CellebriteFileLookupAlgorithms algorithm = CellebriteFileLookupAlgorithms.InstantMessage)
    {
        // Any value outside the two defined algorithms throws ArgumentException.
        return algorithm switch
        {
            CellebriteFileLookupAlgorithms.InstantMessage => SearchAttachment(searchOriginalFileName, searchLocalFile, searchOriginalExtractedPath),
            CellebriteFileLookupAlgorithms.Recording => SearchRecording(searchOriginalFileName, searchLocalFile, searchOriginalExtractedPath),
            _ => throw new ArgumentException($"Unknown algorithm {algorithm}"),
        };
    }

    /// <summary>
    /// Returns on the first match in a fixed order: local path, extracted path, file name. The
    /// not-open check sits outside the try, so it throws, while lookup exceptions are caught and
    /// reported as LocationException. Present bits test for whitespace, but the lookups test only
    /// for empty, so a whitespace-only input is still looked up without a Present bit.
    /// </summary>
    private LocationEntry SearchAttachment(
        string? searchOriginalFileName, 
        string? searchLocalFile = null,
        string? searchOriginalExtractedPath = null)
    {
        if (!IsFileOpen)
        {
            throw new ArgumentException($"UfdrFile is not initialized: {nameof(IsFileOpen)}");
        }
        
        LocationResolutions statusCodes = LocationResolutions.None;

        if (!string.IsNullOrWhiteSpace(searchLocalFile)) { statusCodes |= LocationResolutions.LocalPathPresent; }
        if (!string.IsNullOrWhiteSpace(searchOriginalExtractedPath)) { statusCodes |= LocationResolutions.ExtractedPathPresent; }
        if (!string.IsNullOrWhiteSpace(searchOriginalFileName)) { statusCodes |= LocationResolutions.FileNamePresent; }
        try
        {
            if (searchLocalFile != null && !string.IsNullOrEmpty(searchLocalFile))
            {
                var file = FindSpecificFile(searchLocalFile);
                if (file != null)
                {
                    statusCodes |= LocationResolutions.LocalPathUsed;
                    return new LocationEntry(statusCodes, file);
                }

                statusCodes |= LocationResolutions.LocalPathMissing;
            }

            if (searchOriginalExtractedPath != null && !string.IsNullOrEmpty(searchOriginalExtractedPath))
            {
                SevenZipEntry? file = FindSpecificFile(searchOriginalExtractedPath);
                if (file != null)
                {
                    statusCodes |= LocationResolutions.ExtractedPathUsed;
                    return new LocationEntry(statusCodes, file);
                }

                statusCodes |= LocationResolutions.ExtractedPathMissing;
            }

            if (!string.IsNullOrEmpty(searchOriginalFileName))
            {
                SevenZipEntry? file = FindSpecificFile(searchOriginalFileName);
                if (file != null)
                {
                    statusCodes |= LocationResolutions.FileNameUsed;
                    return new LocationEntry(statusCodes, file);
                }

                statusCodes |= LocationResolutions.FileNameMissing;
            }

            // Reached when every given input missed or none was given; the flags still record what
            // was tried.
            LogEx.Error("SearchAttachment() has no valid path or url specified");

            return new LocationEntry(statusCodes);

        }
        catch (Exception ex)
        {
            statusCodes |= LocationResolutions.LocationException;
            ex.Exception();
            return new LocationEntry(statusCodes);
        }
    }

    /// <summary>
    /// Follows the same order as SearchAttachment, then adds a fallback to known folders.
    /// </summary>
    private LocationEntry SearchRecording(
        string? searchOriginalFileName, 
        string? searchLocalFile = null,
        string? searchOriginalExtractedPath = null)
    {
        if (!IsFileOpen)
        {
            throw new ArgumentException($"UfdrFile is not initialized: {nameof(IsFileOpen)}");
        }
        
        LocationResolutions statusCodes = LocationResolutions.None;

        if (!string.IsNullOrWhiteSpace(searchLocalFile)) { statusCodes |= LocationResolutions.LocalPathPresent; }
        if (!string.IsNullOrWhiteSpace(searchOriginalExtractedPath)) { statusCodes |= LocationResolutions.ExtractedPathPresent; }
        if (!string.IsNullOrWhiteSpace(searchOriginalFileName)) { statusCodes |= LocationResolutions.FileNamePresent; }
        try
        {
            if (searchLocalFile != null && !string.IsNullOrEmpty(searchLocalFile))
            {
                var file = FindSpecificFile(searchLocalFile);
                if (file != null)
                {
                    statusCodes |= LocationResolutions.LocalPathUsed;
                    return new LocationEntry(statusCodes, file);
                }

                statusCodes |= LocationResolutions.LocalPathMissing;
            }

            if (searchOriginalExtractedPath != null && !string.IsNullOrEmpty(searchOriginalExtractedPath))
            {
                SevenZipEntry? file = FindSpecificFile(searchOriginalExtractedPath);
                if (file != null)
                {
                    statusCodes |= LocationResolutions.ExtractedPathUsed;
                    return new LocationEntry(statusCodes, file);
                }

                statusCodes |= LocationResolutions.ExtractedPathMissing;
            }

            if (!string.IsNullOrEmpty(searchOriginalFileName))
            {
                SevenZipEntry? file = FindSpecificFile(searchOriginalFileName);
                if (file != null)
                {
                    statusCodes |= LocationResolutions.FileNameUsed;
                    return new LocationEntry(statusCodes, file);
                }

                statusCodes |= LocationResolutions.FileNameMissing;
            }

            // The fallback runs only when there is no extracted path and a file name exists, for
            // example "clip.mp4" after FileNamePresent|FileNameMissing. If the name check below
            // fails, it falls through to the error and a result with flags only.
            if (string.IsNullOrEmpty(searchOriginalExtractedPath) && !string.IsNullOrEmpty(searchOriginalFileName))
            {
                if (FileEx.IsValidWindowsFileNameFromPath(searchOriginalFileName))
                {
                    return SearchWithKnownLocation(statusCodes, searchOriginalFileName);
                }
            }

            LogEx.Error("SearchAttachment() has no valid path or url specified");

            return new LocationEntry(statusCodes);

        }
        catch (Exception ex)
        {
            statusCodes |= LocationResolutions.LocationException;
            ex.Exception();
            return new LocationEntry(statusCodes);
        }
    }

    /// <summary>
    /// The inner SearchAttachment calls supply only an extracted path, and their own flags are
    /// discarded. A hit returns the caller's flags plus KnownLocationsUsed. When every folder
    /// misses, both KnownLocationsUsed and KnownLocationsMissing are set, and each miss also logs
    /// an error inside SearchAttachment.
    /// </summary>
    private LocationEntry SearchWithKnownLocation(LocationResolutions flags, string filename)
    {
        // Only the last path segment is kept, so "photos\a.jpg" becomes "a.jpg".
        var actualFileName = Path.GetFileName(filename);

        // these are default-known paths for files
        string[] knownLocations = ["Audio", "Video", "Image", "Text"];
        flags |= LocationResolutions.KnownLocationsUsed;

        foreach (var path in knownLocations)
        {
            // Builds names such as files\Audio\a.jpg with backslashes, which must equal an entry
            // name apart from case.
            var guess = $@"files\{path}\{actualFileName}";
            LocationEntry locationEntry = SearchAttachment(string.Empty, null, guess);
            if (locationEntry.ArchiveEntry != null)
            {
                return new LocationEntry(flags, locationEntry.ArchiveEntry);
            }
        }

        LogEx.Error($"File {filename} not found in any known locations.");
        flags |= LocationResolutions.KnownLocationsMissing;
        return new LocationEntry(flags, null);
    }

    /// <summary>
    /// A null ArchiveEntry means nothing was found, and LocationFlags says how the search went. The
    /// parameterless constructor leaves None and null.
    /// </summary>
    public class LocationEntry
    {
        public LocationResolutions LocationFlags { get; private set; }
        public SevenZipEntry? ArchiveEntry { get; private set; }

        public LocationEntry()
        {

        }
        public LocationEntry(LocationResolutions locationFlags, SevenZipEntry? archiveEntry = null)
        {
            LocationFlags = locationFlags;
            ArchiveEntry = archiveEntry;
        }

    }

    public void ExtractFile(string fromName, string toName)
    {
        ExtractSingleFileToFile(fromName, toName);
    }

    /// <summary>
    /// Writes the entry at that position into the caller's stream without disposing it. A result
    /// other than OK becomes a typed exception.
    /// </summary>
    public void ExtractIndex(int index, Stream outputStream)
    {
        var result = _zipArchive!.ExtractToStream((uint)index, outputStream);
        if (result != OperationResult.OK)
        {
            throw RemapSevenZipToUsefulExceptions(result, $"{nameof(ExtractIndex)}({index})");
        }
    }

    /// <summary>
    /// The name is looked up before File.Create runs, so a missing entry creates no file.
    /// File.Create truncates an existing target, and a failed extraction can leave a partly written
    /// file behind.
    /// </summary>
    private void ExtractSingleFileToFile(string fromName, string toName)
    {
        var file = FindSpecificFile(fromName);
        if (file == null)
        {
            throw new FileNotFoundException($"{nameof(ExtractSingleFileToFile)}({fromName}) not found");
        }

        using var targetStream = File.Create(toName);

        // Extraction goes by the entry's archive index, not by name, so the name match above
        // decides which entry is written.
        var result = _zipArchive!.ExtractToStream((uint)file.Value.Index, targetStream);

        if (result != OperationResult.OK)
        {
            throw RemapSevenZipToUsefulExceptions(result, $"{nameof(ExtractSingleFileToFile)}('{fromName}' -> '{toName}')");
        }
    }

    private SevenZipEntry? SZE_GetByIndex(int index)
    {
        return _zipArchive!.Entries[index];
    }

    /// <summary>
    /// Builds the index on the first call. Later calls are dictionary lookups followed by an array
    /// read.
    /// </summary>
    private SevenZipEntry? SZE_GetByName(string name)
    {
        if (SZE_nameToIndex == null)
        {
            SZE_BuildIndex();
        }

        if (SZE_nameToIndex!.TryGetValue(name, out var i))
        {
            return SZE_GetByIndex(i);
        }

        return null;
    }

    private void SZE_BuildIndex()
    {
        // Presized to the entry count. OrdinalIgnoreCase makes "A.TXT" and "a.txt" one key.
        var map = new Dictionary<string, int>(
            _zipArchive!.Entries.Length,
            StringComparer.OrdinalIgnoreCase);

        for (int i = 0; i < _zipArchive.Entries.Length; i++)
        {
            // On duplicate names, including names that differ only by case, the first entry
            // is kept.
            if (!map.ContainsKey(_zipArchive.Entries[i].FileName))
                map.Add(_zipArchive.Entries[i].FileName, i);
        }

        SZE_nameToIndex = map;
    }

    /// <summary>
    /// Builds an exception instead of throwing, so callers write "throw" and keep their own stack.
    /// Any other result becomes an IOException, and the context string is included in every
    /// message.
    /// </summary>
    private static Exception RemapSevenZipToUsefulExceptions(OperationResult result, string context)
    {
        return result switch
        {
            OperationResult.UnsupportedMethod => new NotSupportedException(
                $"{context}: archive format/method is not supported ({result})."),

            OperationResult.DataError => new InvalidDataException(
                $"{context}: archive data is invalid/corrupted ({result})."),

            OperationResult.CrcError => new InvalidDataException(
                $"{context}: CRC check failed ({result})."),

            _ => new IOException($"{context}: extraction failed ({result})."),
        };
    }
}
