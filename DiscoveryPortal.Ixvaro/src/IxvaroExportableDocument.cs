/*
 * Tracks the exported files of one document in a dictionary keyed as "type:index", where type is
 * the integer value of ExportFileType. Native and text files use index 0, while images get indexes
 * worked out from the image keys already stored. The getters turn the stored FilePath values into
 * path strings or sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.Ixvaro.Document;

namespace DiscoveryPortal.Ixvaro;

[Serializable()]
public sealed record IxvaroExportableDocument
{
    public static string NativeKey = $"{(int)ExportFileType.Native}:0";

    public static string TextKey = $"{(int)ExportFileType.Text}:0";

    public int? AttachmentParentID;

    public bool IsAttachment;

    public IxvaroDocumentId DocumentId { get; init; }

    public IDictionary<string, FilePath> ExportFilePaths;

    public int EdaId { get; init; }

    public string FileName { get; init; }

    /// <summary>
    /// Image keys are counted, not parsed, so with keys at indexes 0 and 1 this is 1 and the next
    /// image goes to index 2.
    /// </summary>
    private int LastIndex => ExportFilePaths.Keys.Count(k => k.StartsWith($"{(int)ExportFileType.Image}:")) - 1;

    public IxvaroExportableDocument()
    {
        ExportFilePaths = new Dictionary<string, FilePath>();
    }

    public void AddImageFilePath(FilePath imageFilePath)
    {
        // Add throws if the computed key already exists, which happens when image indexes have a
        // gap: with keys 0 and 2 the count is 2, and key 2 is taken.
        ExportFilePaths.Add($"{(int)ExportFileType.Image}:{LastIndex + 1}", imageFilePath);
    }

    public void AddNativeFilePath(FilePath nativeFilePath)
    {
        // A second native path throws from Add, as the key is fixed at index 0.
        ExportFilePaths.Add(NativeKey, nativeFilePath);
    }

    public void AddTextFilePath(FilePath textFilePath)
    {
        ExportFilePaths.Add(TextKey, textFilePath);
    }

    public IEnumerable<string> GetImageFilePathStrings()
    {
        var imageFilePaths = GetImageFilePaths();
        if (!imageFilePaths.Any()) return Enumerable.Empty<string>();
        return imageFilePaths.Select(p => p.FullPath);
    }

    public IEnumerable<long> GetImageFileSizes()
    {
        var imageFilePaths = GetImageFilePaths();
        if (!imageFilePaths.Any()) return Enumerable.Empty<long>();
        return imageFilePaths.Select(filePath => filePath.Size);
    }

    public string GetNativeFilePathString()
    {
        return !ExportFilePaths.ContainsKey(NativeKey) ? string.Empty : ExportFilePaths[NativeKey].FullPath;
    }

    public string GetTextFilePathString()
    {
        return !ExportFilePaths.ContainsKey(TextKey) ? string.Empty : ExportFilePaths[TextKey].FullPath;
    }

    public void UpdateImageFilePath(FilePath imageFilePath)
    {
        // Fills the lowest missing image index from 0 up to the image count; with keys 0 and 2
        // index 1 is used, and with no gaps the loop reaches the count and appends.
        for (int i = 0; i <= ExportFilePaths.Keys.Count(k => k.StartsWith($"{(int)ExportFileType.Image}:")); i++)
            if (!ExportFilePaths.ContainsKey($"{(int)ExportFileType.Image}:{i}"))
            {
                ExportFilePaths[$"{(int)ExportFileType.Image}:{i}"] = imageFilePath;
                break;
            }
    }

    private IReadOnlyCollection<FilePath> GetImageFilePaths()
    {
        // Values come in the dictionary's enumeration order, which the code does not sort by
        // index.
        return !ExportFilePaths.Keys.Any(k => k.StartsWith($"{(int)ExportFileType.Image}:"))
            ? new List<FilePath>()
            : ExportFilePaths.Keys.Where(key => key.StartsWith($"{(int)ExportFileType.Image}:")).Select(key => ExportFilePaths[key]).ToList();
    }
}
