/*
 * Resolves the file paths named in load files against each load file's own folder, and counts,
 * maps and saves the fields those files describe. The LFP and OPT image methods and the DAT
 * methods each build a fresh parser per call. Relative, "..\", ".\" and root-relative values all
 * go through GetFileFullPath before any existence check. DAT contents travel as a list of rows
 * whose first row is the header, so the native/text methods find the path column by name in row 0
 * and treat later rows as records. DetectedEncoding is the one piece of state kept between calls,
 * and only the two DAT-reading methods write it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.LoadFile;
using VELMELIA.Logging;
using VELMELIA.LoadFileParser;
using VELMELIA.LoadFileParser.DataObjects;

namespace DiscoveryPortal.Infrastructure.LoadFiles
{
  #region Public Types

  /// <inheritdoc cref="ILoadFileRepository" />
  public sealed class LoadFileRepository : ILoadFileRepository
  {
    #region Fields

    /// <summary>
    /// Defines the empty time portion of a date.
    /// </summary>
    private const string EmptyTime = " 00:00:00";

    /// <summary>
    /// Used both to deserialize mappings in LoadFieldMappings and to serialize them in
    /// SaveFieldMappings.
    /// </summary>
    private readonly IJsonConvert jsonConvert;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LoadFileRepository" /> class.
    /// </summary>
    /// <param name="jsonConvert">
    /// The JSON convert.
    /// </param>
    public LoadFileRepository(IJsonConvert jsonConvert)
    {
      this.jsonConvert = jsonConvert;
    }

    #endregion

    #region Properties

    /// <inheritdoc />
    public int DetectedEncoding { get; private set; } = -1;

    #endregion

    #region Public Methods and Operators

    /// <inheritdoc />
    public string GetCommonFilePath(IReadOnlyCollection<string> filePaths)
    {
      // First() throws on an empty collection, so callers must pass at least one path.
      string referenceFilePath = filePaths.First();
      // With a single path, its folder is the common path.
      if (filePaths.Count == 1)
      {
        return Path.GetDirectoryName(referenceFilePath);
      }

      // Holds the zero-based index of the last segment shared by every path; it stays -1 when even
      // the first segments differ.
      int commonPathLength = -1;

      // Split paths and get minimum list length using minimum path
      List<List<string>> splitPaths = filePaths.Select(
                                                 filePath => new List<string>(
                                                   filePath.Split(
                                                     new[] { '\\' },
                                                     StringSplitOptions.RemoveEmptyEntries)))
                                               .ToList();
      // Comparing past the shortest path's segment count would index out of range, so the loop
      // stops there.
      int numPathFolders = splitPaths.Min(p => p.Count);

      // Works up from the first level and stops at the first level where the paths differ, so only
      // an unbroken run of matching segments from the start counts as common.
      for (int pf = 1; pf <= numPathFolders; pf++)
      {
        bool foundCommonPath = true;
        // Each path is compared with the one before it; if every neighbouring pair agrees at this
        // level, then all paths agree.
        List<string> previousPath = splitPaths[0];
        foreach (List<string> currentPath in splitPaths.Skip(1))
        {
          if (currentPath[pf - 1] != previousPath[pf - 1])
          {
            foundCommonPath = false;
            break;
          }

          previousPath = currentPath;
        }

        if (!foundCommonPath)
        {
          break;
        }

        // Worked example: "C:\a\b\x.dat" and "C:\a\c\y.dat" split into [C:, a, b, x.dat] and [C:,
        // a, c, y.dat]. Levels 1 and 2 match and level 3 differs, so this ends at 1.
        commonPathLength = pf - 1;
      }

      // Paths on different drives or shares share no segment and give an empty string.
      if (commonPathLength == -1)
      {
        return string.Empty;
      }

      // Cuts the first path just after the matching segment, found by walking its segments in order.
      int commonPathEnd = 0;
      // Segments are searched in the original string, not re-joined, so the cut keeps its
      // separators and any leading "\\". In the example, "C:" ends at 2 and "a" is found from 2
      // and ends at 4.
      foreach (string commonPath in splitPaths.First().Take(commonPathLength + 1))
      {
        commonPathEnd = referenceFilePath.IndexOf(commonPath, commonPathEnd, StringComparison.Ordinal) + commonPath.Length;
      }

      // The example returns "C:\a", without a trailing separator.
      return referenceFilePath.Substring(
        0,
        commonPathEnd);
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> GetImageFilePathsForLfp(string lfpFilePath)
    {
      string lfpDirectoryPath = Path.GetDirectoryName(lfpFilePath);
      List<string> uniqueImageFilePaths = new List<string>();

      Parser parser = new Parser();

      if (!parser.ParseLfpFile(lfpFilePath, LfpRecordTypes.ImageData))
      {
        return uniqueImageFilePaths;
      }

      foreach (LfpDocument lfpDocument in parser.LfpDocuments)
      {
        if (lfpDocument == null)
        {
          Log.Warning($"A null LFP document was found while parsing the file '{lfpFilePath}'.");
          continue;
        }

        if (!lfpDocument.DocumentPages.Any())
        {
          Log.Warning(
            $"An LFP document with beginning Bates # '{lfpDocument.BegBates}', but no pages, was found while parsing the file '{lfpFilePath}'.");
          continue;
        }

        // Only the first page's folder is taken; each document is assumed to keep all its pages in
        // that folder.
        LfpDocPage docPage = lfpDocument.DocumentPages[0];

        string imagePath = docPage.ImagePath;
        // A path starting with the volume name has that prefix replaced by the LFP file's folder,
        // so the folder is found next to the load file. The folder is not checked for existence.
        if (!string.IsNullOrEmpty(docPage.VolumeName) && imagePath.StartsWith(docPage.VolumeName))
        {
          imagePath = $"{lfpDirectoryPath}{imagePath.Substring(docPage.VolumeName.Length)}";
        }

        // List.Contains compares strings case-sensitively, so folders differing only in case are
        // both kept.
        if (!uniqueImageFilePaths.Contains(imagePath))
        {
          uniqueImageFilePaths.Add(imagePath);
        }
      }

      return uniqueImageFilePaths;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> GetImageFileListForLfp(string lfpFilePath)
    {
      string lfpDirectoryPath = Path.GetDirectoryName(lfpFilePath);
      List<string> imageFilePaths = new List<string>();
      List<string> imageFileList = new List<string>();

      Parser parser = new Parser();

      if (!parser.ParseLfpFile(lfpFilePath, LfpRecordTypes.ImageData))
      {
        return imageFilePaths;
      }

      foreach (LfpDocument lfpDocument in parser.LfpDocuments)
      {
        if (lfpDocument == null)
        {
          Log.Warning($"A null LFP document was found while parsing the file '{lfpFilePath}'.");
          continue;
        }

        if (!lfpDocument.DocumentPages.Any())
        {
          Log.Warning(
            $"An LFP document with beginning Bates # '{lfpDocument.BegBates}', but no pages, was found while parsing the file '{lfpFilePath}'.");
          continue;
        }

        foreach (LfpDocPage page in lfpDocument.DocumentPages)
        {
          // Unlike GetImageFilePathsForLfp, every page of every document is visited.
          string imageFileName = page.ImageName;
          // Pages are de-duplicated by image folder and file name together.
          string imageFileKey = $"{page.ImagePath}{Path.DirectorySeparatorChar}{imageFileName}";
          if (imageFileList.Contains(imageFileKey))
          {
            continue;
          }

          imageFileList.Add(imageFileKey);

          string folderPath = page.ImagePath;
          // The key above is built from the raw ImagePath, so it is computed before the volume
          // prefix is removed here.
          if (!string.IsNullOrEmpty(page.VolumeName) && folderPath.StartsWith(page.VolumeName))
          {
            folderPath = folderPath.Substring(page.VolumeName.Length);
          }

          // The folder is resolved against the LFP folder, and the file name is added afterwards.
          string imageFilePath = Path.Combine(GetFileFullPath(lfpDirectoryPath, folderPath), imageFileName);
          // Missing images are logged and left out, so the count returned can be lower than the
          // page count.
          if (!File.Exists(imageFilePath))
          {
            Log.Warning($"Could not find the image file at '{imageFilePath}'. Skipping.");
            continue;
          }

          imageFilePaths.Add(imageFilePath);
        }
      }

      return imageFilePaths;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> GetImageFilePathsForOpt(string optFilePath)
    {
      string optDirectoryPath = Path.GetDirectoryName(optFilePath);
      List<string> uniqueImageFilePaths = new List<string>();

      Parser parser = new Parser();

      if (!parser.ParseOptFile(optFilePath))
      {
        return uniqueImageFilePaths;
      }

      foreach (OptPageData optPageData in parser.OptPages)
      {
        // Pages with no image path carry no folder and are skipped.
        if (string.IsNullOrEmpty(optPageData.ImagePath))
        {
          continue;
        }

        // Keeps the folder part with its trailing backslash: "IMAGES\001\a.tif" gives
        // "IMAGES\001\". A bare file name gives an empty string, which resolves to the OPT folder
        // itself.
        string imagePath = optPageData.ImagePath.Substring(0, optPageData.ImagePath.LastIndexOf('\\') + 1);
        if (!uniqueImageFilePaths.Contains(imagePath))
        {
          uniqueImageFilePaths.Add(imagePath);
        }
      }

      // De-duplication happens on the raw values before resolving, so two spellings of one folder
      // can both appear.
      return uniqueImageFilePaths.Select(
        p => GetFileFullPath(optDirectoryPath, p)).ToList();
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> GetImageFileListForOpt(string optFilePath)
    {
      string optDirectoryPath = Path.GetDirectoryName(optFilePath);
      List<string> imageFilePaths = new List<string>();

      Parser parser = new Parser();

      if (!parser.ParseOptFile(optFilePath))
      {
        return imageFilePaths;
      }

      foreach (OptPageData optPageData in parser.OptPages)
      {
        // The page and its additional pages are resolved one by one. No de-duplication is done, so
        // a repeated path is listed again.
        List<string> imagePaths = new List<string> { optPageData.ImagePath };
        imagePaths.AddRange(
          optPageData.AdditionalPages.Select(
            additionalPage => additionalPage.ImagePath));

        foreach (string imagePath in imagePaths)
        {
          string imageFilePath = GetFileFullPath(
            optDirectoryPath,
            imagePath);

          if (!File.Exists(imageFilePath))
          {
            Log.Warning($"Could not find the image file at '{imageFilePath}'. Skipping.");
            continue;
          }

          imageFilePaths.Add(imageFilePath);
        }
      }

      return imageFilePaths;
    }

    /// <inheritdoc />
    public ImageFileCountResults GetImageCountDataForLfp(string lfpFilePath)
    {
      Parser parser = new Parser();

      if (!parser.ParseLfpFile(lfpFilePath, LfpRecordTypes.ImageData))
      {
        // A parse failure reports zero documents and zero pages rather than throwing.
        return new ImageFileCountResults(0, 0L);
      }

      int lfpDocumentCount = parser.LfpDocuments.Count;
      long lfpPageCount = parser.ParseLfpFile(lfpFilePath, LfpRecordTypes.ImageData) ? parser.LfpPageCount : 0;

      return new ImageFileCountResults(lfpDocumentCount, lfpPageCount);
    }

    /// <inheritdoc />
    public ImageFileCountResults GetImageCountDataForOpt(string optFilePath)
    {
      Parser parser = new Parser();

      if (!parser.ParseOptFile(optFilePath))
      {
        return new ImageFileCountResults(0, 0L);
      }

      // Each OPT page entry counts as one document, and its additional pages count only toward the
      // page total.
      int optDocumentCount = parser.OptPages.Count;
      long optPageCount = parser.OptTotalPageCount;

      return new ImageFileCountResults(optDocumentCount, optPageCount);
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> GetNativeOrTextFilePaths(
      string datFilePath,
      IList<IList<string>> datFileContents,
      string filePathFieldName)
    {
      // Row 0 is the header, so the path column is found by a case-insensitive name match.
      List<string> fieldNameList = datFileContents.First().ToList();
      int filePathFieldIndex = fieldNameList.FindIndex(h => h.Equals(filePathFieldName, StringComparison.OrdinalIgnoreCase));
      if (filePathFieldIndex == -1)
      {
        return new List<string>();
      }

      // Drops the header so that only record values are read below.
      datFileContents = datFileContents.Skip(1).ToList();
      string datFileFolderPath = Path.GetDirectoryName(datFilePath) ?? string.Empty;
      List<string> filePaths = datFileContents.Select(d => d[filePathFieldIndex]).ToList();

      List<string> uniqueFolderPaths = new List<string>();
      foreach (string filePath in filePaths)
      {
        if (string.IsNullOrEmpty(filePath))
        {
          continue;
        }

        // Keeps the folder part with its trailing backslash, as in GetImageFilePathsForOpt, so
        // resolution is done once per distinct folder.
        string folderPath = filePath.Substring(0, filePath.LastIndexOf('\\') + 1);
        if (!uniqueFolderPaths.Contains(folderPath))
        {
          uniqueFolderPaths.Add(folderPath);
        }
      }

      return uniqueFolderPaths.Select(
        p => GetFileFullPath(datFileFolderPath, p)).ToList();
    }

    /// <inheritdoc />
    public IReadOnlyCollection<string> GetNativeOrTextFilesList(
      string datFilePath,
      IList<IList<string>> datFileContents,
      string filePathFieldName)
    {
      List<string> fieldNameList = datFileContents.First().ToList();
      int filePathFieldIndex = fieldNameList.FindIndex(h => h.Equals(filePathFieldName, StringComparison.OrdinalIgnoreCase));
      if (filePathFieldIndex == -1)
      {
        return new List<string>();
      }

      string datFileFolderPath = Path.GetDirectoryName(datFilePath) ?? string.Empty;
      List<string> filePaths = new List<string>();

      // Starts at 1 to skip the header row. Blank and whitespace-only cells are skipped, unlike
      // the IsNullOrEmpty check in GetNativeOrTextFilePaths.
      for (int row = 1;
           row < datFileContents.Count;
           row++)
      {
        string filePath = datFileContents[row][filePathFieldIndex];
        if (string.IsNullOrWhiteSpace(filePath))
        {
          continue;
        }

        string filePathFullPath = GetFileFullPath(
          datFileFolderPath,
          filePath);

        // Only files that exist on disk are returned, so the list can be shorter than the number
        // of non-blank cells.
        if (!File.Exists(filePathFullPath))
        {
          Log.Warning($"Could not find the native file at '{filePathFullPath}'. Skipping.");
          continue;
        }

        filePaths.Add(filePathFullPath);
      }

      return filePaths;
    }

    /// <inheritdoc />
    public int GetNativeOrTextFilesCount(IList<IList<string>> datFileContents, string filePathFieldName)
    {
      List<string> fieldNameList = datFileContents.First().ToList();
      int filePathFieldIndex = fieldNameList.FindIndex(h => h.Equals(filePathFieldName, StringComparison.OrdinalIgnoreCase));
      if (filePathFieldIndex == -1)
      {
        return 0;
      }

      // The header row is counted too when its cell is non-blank, as a matched field name normally
      // is.
      int filePathCount = datFileContents.Count(row => !string.IsNullOrWhiteSpace(row.ElementAt(filePathFieldIndex)));

      if (filePathCount <= 0)
      {
        return 0;
      }

      // Takes that header off: a header plus three rows, one of them blank, counts 3 and returns
      // 2.
      return filePathCount - 1;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<DatToReviewFieldMapping> LoadFieldMappings(string fieldMappingsFilePath)
    {
      // Every failure path in this method logs and returns null, not an empty collection, so
      // callers must check for null.
      if (string.IsNullOrEmpty(fieldMappingsFilePath))
      {
        Log.Error("The file path for reading the field mappings is empty.");
        return null;
      }

      if (!File.Exists(fieldMappingsFilePath))
      {
        Log.Error($"The field mappings file '{fieldMappingsFilePath}' does not exist.");
        return null;
      }

      IReadOnlyCollection<DatToReviewFieldMapping> result;

      try
      {
        string fileContents = File.ReadAllText(fieldMappingsFilePath);

        if (string.IsNullOrWhiteSpace(fileContents))
        {
          Log.Error($"The field mappings file '{fieldMappingsFilePath}' contained no data.");
          result = null;
        }
        else
        {
          // Any read or deserialization exception is caught below and turned into a null result.
          List<DatToReviewFieldMapping> jsonMappings = jsonConvert.Deserialize<List<DatToReviewFieldMapping>>(fileContents);

          Log.Info(
            $"Successfully retrieved the contents of the field mappings file '{fieldMappingsFilePath}'. File contains {jsonMappings.Count} mapped fields.");

          result = jsonMappings;
        }
      }
      catch (Exception ex)
      {
        Log.Error($"Could not read the field mappings file '{fieldMappingsFilePath}'. Exception: {ex.ToLogMessage()}");
        result = null;
      }

      return result;
    }

    /// <inheritdoc />
    public IReadOnlyCollection<DatToReviewFieldMapping> MapDatToReviewFields(
      IReadOnlyCollection<string> datFieldNames,
      IReadOnlyCollection<ReviewMappingField> reviewFields)
    {
      List<DatToReviewFieldMapping> fieldMappingList = new List<DatToReviewFieldMapping>();
      // A copy is made so that each review field can be used by at most one DAT field without
      // changing the caller's collection.
      List<ReviewMappingField> unmatchedReviewFields = new List<ReviewMappingField>(reviewFields);

      foreach (string datFieldName in datFieldNames)
      {
        ReviewMappingField matchedReviewField = null;
        foreach (ReviewMappingField reviewField in unmatchedReviewFields)
        {
          // Names are normalized by removing all spaces and a single leading underscore: "_Beg
          // Bates" becomes "BegBates", which matches the display name "Beg Bates" ignoring case.
          string formattedDatFieldName = string.Concat(datFieldName.Split(' '));
          if (formattedDatFieldName.StartsWith("_"))
          {
            formattedDatFieldName = formattedDatFieldName.Substring(1);
          }

          // The display name is tried first, so it wins over a field-name match on a later review
          // field.
          string formattedDisplayName = string.Concat(reviewField.DisplayName.Split(' '));
          if (formattedDisplayName.StartsWith("_"))
          {
            formattedDisplayName = formattedDisplayName.Substring(1);
          }

          if (formattedDatFieldName.Equals(formattedDisplayName, StringComparison.OrdinalIgnoreCase))
          {
            fieldMappingList.Add(new DatToReviewFieldMapping(datFieldName, reviewField));
            matchedReviewField = reviewField;
            break;
          }

          string formattedFieldName = string.Concat(reviewField.FieldName.Split(' '));
          if (formattedFieldName.StartsWith("_"))
          {
            formattedFieldName = formattedFieldName.Substring(1);
          }

          // The auto-mapping table is looked up by the exact display name, with a case-sensitive
          // key. Its value is compared ignoring case: display name "Text File Path" matches the
          // DAT field "OCR Path", which normalizes to "OCRPath".
          if (formattedDatFieldName.Equals(formattedFieldName, StringComparison.OrdinalIgnoreCase) ||
              (AdditionalFieldAutoMappings.ContainsKey(reviewField.DisplayName) &&
               formattedDatFieldName.Equals(AdditionalFieldAutoMappings[reviewField.DisplayName], StringComparison.OrdinalIgnoreCase)))
          {
            fieldMappingList.Add(new DatToReviewFieldMapping(datFieldName, reviewField));
            matchedReviewField = reviewField;
            break;
          }
        }

        // Removal waits until after the inner loop, because changing the list while foreach
        // enumerates it would throw.
        if (matchedReviewField != null)
        {
          unmatchedReviewFields.Remove(matchedReviewField);
        }
      }

      return fieldMappingList;
    }

    /// <inheritdoc />
    public IList<IList<string>> RetrieveDatFile(
      string datFilePath,
      int numRows,
      int newLineDelim,
      int columnDelim,
      int quoteDelim,
      int requestedEncoding,
      string dateFormat)
    {
      IList<IList<string>> data = new List<IList<string>>();

      // Each delimiter arrives as a character code and becomes a one-character string.
      Delimiters delimiters = new Delimiters
                              {
                                Comma = new string((char)columnDelim, 1),
                                Newline = new string((char)newLineDelim, 1),
                                Quote = new string((char)quoteDelim, 1)
                              };
      // numRows limits how many data rows the parser reads. The requested encoding integer is cast
      // straight onto EncodingTypes.
      Settings settings = new Settings { DatFileRows = numRows, Delimiters = delimiters, DateFormat = dateFormat, DatFileEncoding = (EncodingTypes)requestedEncoding };
      Parser parser = new Parser { Settings = settings };

      if (parser.ParseDatFile(datFilePath))
      {
        data.Add(parser.DatFileFieldNames);
        foreach (IReadOnlyDictionary<string, DatFileFieldData> record in parser.DatFileRecords)
        {
          List<string> recordValues = new List<string>();

          foreach (DatFileFieldData item in record.Values)
          {
            switch (item.DataType)
            {
              case DataTypes.Date:
                // Pure dates have the midnight time text stripped, so "01/02/2020 00:00:00"
                // becomes "01/02/2020".
                recordValues.Add(item.ValueString.Replace(EmptyTime, string.Empty));
                break;
              case DataTypes.DateTime:
                recordValues.Add(item.Value.ToString());
                break;
              default:
                recordValues.Add(item.ValueString);
                break;
            }
          }

          data.Add(recordValues);
        }

        DetectedEncoding = (int)parser.DatFileDetectedEncoding;
      }
      else
      {
        // On failure the result is one row holding the parser's errors, so callers cannot tell it
        // from a header by shape alone. DetectedEncoding is left unchanged in this case.
        data.Add(new List<string>(parser.Errors));
      }

      return data;
    }

    /// <inheritdoc />
    public IList<string> RetrieveDatFileFieldNames(string datFilePath, int newLineDelim, int columnDelim, int quoteDelim)
    {
      Delimiters delimiters = new Delimiters
                              {
                                Comma = new string((char)columnDelim, 1),
                                Newline = new string((char)newLineDelim, 1),
                                Quote = new string((char)quoteDelim, 1)
                              };
      // Reading one row is enough to get the header, and no date format is set for it.
      Settings settings = new Settings { DatFileRows = 1, Delimiters = delimiters, DatFileEncoding = EncodingTypes.Undefined };
      Parser parser = new Parser { Settings = settings };

      IList<string> fieldNames;
      if (!parser.ParseDatFile(datFilePath))
      {
        IList<string> errors = new List<string>();
        fieldNames = errors;
      }
      else
      {
        fieldNames = parser.DatFileFieldNames;
      }

      // Set whether or not parsing succeeded, unlike in RetrieveDatFile.
      DetectedEncoding = (int)parser.DatFileDetectedEncoding;

      return fieldNames;
    }

    /// <inheritdoc />
    public string SaveFieldMappings(
      IReadOnlyCollection<DatToReviewFieldMapping> fieldMappingList,
      string fieldMappingsFilePath,
      out long mappingsFileSize)
    {
      // The out parameter must be assigned on every return path, so it starts at zero for every
      // failure.
      mappingsFileSize = 0L;

      // The pattern matches only a non-null empty collection; a null list passes on to
      // serialization.
      if (fieldMappingList is { Count: 0 })
      {
        Log.Error("No field mappings were provided to be saved.");
        return string.Empty;
      }

      if (string.IsNullOrEmpty(fieldMappingsFilePath))
      {
        Log.Error("The file path for saving the field mappings is empty.");
        return string.Empty;
      }

      if (File.Exists(fieldMappingsFilePath))
      {
        FileAttributes attributes = File.GetAttributes(fieldMappingsFilePath);
        if (attributes.HasFlag(FileAttributes.Directory))
        {
          Log.Error($"The supplied path '{fieldMappingsFilePath}' does not end with a file name.");
          return string.Empty;
        }
      }

      try
      {
        // Any serialization or write failure is caught below, logged, and reported as an empty
        // string.
        string json = jsonConvert.Serialize(fieldMappingList);
        File.WriteAllText(fieldMappingsFilePath, json);

        mappingsFileSize = new FileInfo(fieldMappingsFilePath).Length;

        Log.Info(
          $"Successfully save the field mappings file '{fieldMappingsFilePath}'. File size: {mappingsFileSize:D0} bytes.");

        // The path is returned on success, so an empty string alone signals failure.
        return fieldMappingsFilePath;
      }
      catch (Exception ex)
      {
        Log.Error($"Exception thrown trying to write field mappings to '{fieldMappingsFilePath}'. Exception: {ex.ToLogMessage()}");
        return string.Empty;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Maps a review display name to an extra normalized DAT name that MapDatToReviewFields also
    /// accepts.
    /// </summary>
    private static readonly Dictionary<string, string> AdditionalFieldAutoMappings = new Dictionary<string, string>
                                                                                     {
                                                                                       { "Text File Path", "ocrpath" },
                                                                                       { "Native File Path", "nativefile" },
                                                                                       { "Beg Attached", "begattach" }
                                                                                     };

    private static string GetFileFullPath(string folderPath, string loadFileValue)
    {
      // Forward slashes become the platform separator, so the prefix checks below see one
      // separator form.
      loadFileValue = loadFileValue.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

      // Noted here because splitting the folder below drops the leading "\\", which must be put
      // back.
      bool isNetworkPath = folderPath.StartsWith(@"\\");

      if (loadFileValue.StartsWith($@"..{Path.DirectorySeparatorChar}"))
      {
        // Worked example: folder "C:\load\vol1" with value "..\images\a.tif" gives slices [C:,
        // load, vol1]; one "..\" pops vol1.
        IList<string> folderPathSlices = folderPath.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).ToList();

        while (loadFileValue.StartsWith($@"..{Path.DirectorySeparatorChar}"))
        {
          loadFileValue = loadFileValue.Substring(3);
          // There is no check against running out of segments, so more "..\" prefixes than folder
          // levels makes RemoveAt throw on an empty list.
          folderPathSlices.RemoveAt(folderPathSlices.Count - 1);
        }

        // "C:" becomes "C:\" because Path.Combine("C:", "load") would give the drive-relative
        // "C:load". In the example the result is "C:\load\images\a.tif".
        string firstPathSlice = folderPathSlices[0];
        if (!firstPathSlice.EndsWith($"{Path.DirectorySeparatorChar}"))
        {
          folderPathSlices[0] += Path.DirectorySeparatorChar;
        }

        folderPathSlices.Add(loadFileValue);
        string modifiedFolderPath = Path.Combine(folderPathSlices.ToArray());

        if (isNetworkPath)
        {
          // For "\\srv\share\vol", the slices [srv, share] become "srv\share\…", and the prefix
          // restores "\\srv\share\…".
          modifiedFolderPath = @"\\" + modifiedFolderPath;
        }

        return modifiedFolderPath;
      }

      // ".\images\a.tif" becomes "images\a.tif", which is then combined with the folder below.
      if (loadFileValue.StartsWith($".{Path.DirectorySeparatorChar}"))
      {
        loadFileValue = loadFileValue.Substring(2);
      }

      // Any remaining leading dot is also removed, so "." alone becomes an empty string and
      // resolves to the folder itself.
      if (loadFileValue.StartsWith("."))
      {
        loadFileValue = loadFileValue.Substring(1);
      }

      // Plain relative values are resolved against the load file's folder.
      if (!Path.IsPathRooted(loadFileValue))
      {
        return Path.Combine(folderPath, loadFileValue);
      }

      // Values rooted at a drive letter, such as "E:\images", are used as they are. Under a
      // network folder, any rooted value is also kept as is.
      if (isNetworkPath || char.IsLetter(Path.GetPathRoot(loadFileValue), 0))
      {
        return loadFileValue;
      }

      // A root-relative value such as "\images\a.tif" under folder "D:\load" takes that folder's
      // drive: "D:\" combined with "images\a.tif" gives "D:\images\a.tif".
      return Path.Combine(Path.GetPathRoot(folderPath), loadFileValue.Substring(1));
    }

    #endregion
  }

  #endregion
}
