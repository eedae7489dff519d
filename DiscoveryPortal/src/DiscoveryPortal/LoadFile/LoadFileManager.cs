using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DiscoveryPortal.LoadFile
{
    /// <summary>
    /// A high-level manager class that provides methods for managing Load Files.
    /// </summary>
    public sealed class LoadFileManager
    {
        /// <summary>
        /// The .lfp file extension for Load Files.
        /// </summary>
        private const string LfpFileExtension = ".lfp";

        /// <summary>
        /// The .opt file extension for Image Load Files.
        /// </summary>
        private const string OptFileExtension = ".opt";

        /// <summary>
        /// A repository class for Load File services.
        /// </summary>
        private readonly ILoadFileRepository loadFileRepository;

        /// <summary>
        /// The default column delimiter.
        /// </summary>
        public int ColumnDefault => 0x14;

        /// <summary>
        /// The default date format.
        /// </summary>
        public string DateFormatDefault => "MM/DD/YYYY";

        /// <summary>
        /// The default new line delimiter.
        /// </summary>
        public int NewlineDefault => 0xAE;

        /// <summary>
        /// The default quote delimiter.
        /// </summary>
        public int QuoteDefault => 0xFE;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadFileManager">LoadFileManager</see> class.
        /// </summary>
        /// <param name="loadFileRepository">A repository class for Load File services.</param>
        public LoadFileManager(ILoadFileRepository loadFileRepository) => this.loadFileRepository = loadFileRepository;

        /// <summary>
        /// Loads a File Mapping, given a relative path to the file.
        /// </summary>
        /// <param name="fieldMappingsFilePath">A relative path to a file containing stored field mapping information.</param>
        /// <returns>A list of DAT-to-Review field mapping.</returns>
        public IReadOnlyCollection<DatToReviewFieldMapping> LoadFieldMappings(string? fieldMappingsFilePath) =>
            loadFileRepository.LoadFieldMappings(fieldMappingsFilePath);

        /// <summary>
        /// Maps the field names in a DAT file to review fields.
        /// </summary>
        /// <param name="datFieldNames">A list of field names in the DAT file.</param>
        /// <param name="reviewFields">A collection of Review fields.</param>
        /// <returns>A list of the DAT field names and their mapped Review fields.</returns>
        public IReadOnlyCollection<DatToReviewFieldMapping> MapDatToReviewFields(IReadOnlyCollection<string> datFieldNames, IReadOnlyCollection<ReviewMappingField> reviewFields) =>
            loadFileRepository.MapDatToReviewFields(datFieldNames, reviewFields);

        /// <summary>
        /// Gets the common path shared by the fully qualified paths of the image files defined by the image Load File.
        /// </summary>
        /// <param name="imageLoadFilePath">The fully qualified path to an Image Load File (.opt file).</param>
        /// <returns>The root of the paths shared by the fully qualified paths of the image files defined in the image
        /// Load File, otherwise <see langword="null"/> if common root cannot be determined.</returns>
        public string? RetrieveCommonImageFilePath(string? imageLoadFilePath)
        {
            // Retrieve the directories containing the images that have been ingested in Relativity.
            IReadOnlyCollection<string> imageDirectoryPaths = RetrieveImageDirectoryPaths(imageLoadFilePath);

            // Retrieve the path shared by the directories containing the images referenced in the LFP.
            return this.loadFileRepository.GetCommonFilePath(imageDirectoryPaths);
        }

        /// <summary>
        /// Gets the common path shared by the fully qualified paths of the files referenced in a specific field of the LFP.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to an .LFP file.</param>
        /// <param name="filePathFieldName">The name of the LFP column containing the paths to the native/text files.</param>
        /// <param name="columnDelim">The ASCII code of the column delimiter character.</param>
        /// <param name="quoteDelim">The ASCII code of the quote character.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <returns>The root of the paths shared by the fully qualified path of files referenced in the LFP, otherwise
        /// <see langword="null"/> if root ccommon path cannot be determined.</returns>
        public string? RetrieveCommonNativeOrTextFilePath(string datFilePath, string filePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // Retrieve the paths referenced in the LFP.
            IReadOnlyCollection<string> nativeOrTextFilePaths =
                RetrieveNativeOrTextDirectoryPaths(datFilePath, filePathFieldName, columnDelim, quoteDelim, requestedEncoding);

            // Retrieve the longest string shared by the fully qualified file paths referenced in the LFP.
            return this.loadFileRepository.GetCommonFilePath(nativeOrTextFilePaths);
        }

        /// <summary>
        /// Reads in the contents of a DAT file using.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to the .dat file.</param>
        /// <param name="numRows">The number of rows to be retrieved (optional).</param>
        /// <param name="newLineDelim">The ASCII code of the newline character.</param>
        /// <param name="columnDelim">The ASCII code of the commma character.</param>
        /// <param name="quoteDelim">The ASCII code of the double-quote character.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <param name="dateFormat">The format of date fields.</param>
        /// <param name="detectedEncoding">An out parameter that returns the detected encoding.</param>
        /// <returns>A collection of rows where each row contains a collection of columns for the row.</returns>
        public IList<IList<string>> RetrieveDatFile(string datFilePath, int numRows, int newLineDelim, int columnDelim, int quoteDelim, int requestedEncoding, string dateFormat, out int detectedEncoding)
        {
            // Retrieve the contents of the .dat file
            IList<IList<string>> datFileData = loadFileRepository.RetrieveDatFile(datFilePath, numRows, newLineDelim,
                columnDelim, quoteDelim, requestedEncoding, dateFormat);

            // Get Detected encoding 
            detectedEncoding = loadFileRepository.DetectedEncoding;

            // The detected encoding is read from the repository after the read, so it reflects
            // this file only while no other read runs on the same repository in between.
            return datFileData;
        }

        /// <summary>
        /// Reads the field names in a DAT file.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to the .dat file.</param>
        /// <param name="columnDelim">The ASCII code of the commma character.</param>
        /// <param name="quoteDelim">The ASCII code of the double-quote character.</param>
        /// <param name="detectedEncoding">An out parameter that returns the detected encoding.</param>
        /// <returns>A list of the column names contined within the .dat file.</returns>
        public IList<string> RetrieveDatFileFieldNames(string datFilePath, int columnDelim, int quoteDelim, out int detectedEncoding)
        {
            // The header is always read with the default newline delimiter rather than one the
            // caller supplies. The encoding reported afterwards is whatever the repository
            // detected during this read.
            IList<string> datFileFields = loadFileRepository.RetrieveDatFileFieldNames(datFilePath, NewlineDefault,
                columnDelim, quoteDelim);

            // Get Detected encoding
            detectedEncoding = loadFileRepository.DetectedEncoding;

            // Callers should pass the returned encoding on to later RetrieveDatFile calls, so the
            // rows decode the same way the header did.
            return datFileFields;
        }

        /// <summary>
        /// Gets a collection of the directories containing the image files that have been ingested in Relativity
        /// based on the paths defined in the image Load File file.
        /// </summary>
        /// <param name="imageLoadFilePath">The fuilly qualified path to an image Load File (.opt file).</param>
        /// <returns>A collection of the directories in which the ingested images reside, otherwise an empty
        /// collection if the Load File type is not supported.</returns>
        public IReadOnlyCollection<string> RetrieveImageDirectoryPaths(string? imageLoadFilePath)
        {
            // There is no input data to parse.
            if (string.IsNullOrEmpty(imageLoadFilePath))
            {
                // A null or empty path yields an empty list rather than an exception, so callers
                // can pass an unset image load file without checking it first.
                return new List<string>();
            }

            // Identify the Load File.
            var loadFileExtension = Path.GetExtension(imageLoadFilePath);

            // Retrieve directory paths from the appropriate file type.
            if (loadFileExtension.Equals(LfpFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // Retrieve the directory paths referenced in the LFP.
                return RetrieveImageFilePathsForLfp(imageLoadFilePath);
            }

            // The extension match ignores case, so ".OPT" and ".Opt" are both accepted. Any other
            // extension falls through to an empty result.
            if (loadFileExtension.Equals(OptFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // Retrieve the directory paths referenced in the OPT.
                return RetrieveImageFilePathsForOpt(imageLoadFilePath);
            }

            // The supplied Load File is neither an LFP nor an OPT file.
            return new List<string>();
        }

        /// <summary>
        /// Gets a collection of the fully qualified paths of the image files that have been ingested in Relativity
        /// based on the paths defined in the image Load File file.
        /// </summary>
        /// <param name="imageLoadFilePath">The fuilly qualified path to an image Load File (.opt file).</param>
        /// <returns>A collection of the paths to the image files that reside in the ingested directories, otherwise an
        /// empty collection if the Load File type is not supported.</returns>
        public IReadOnlyCollection<string> RetrieveImageFilePaths(string? imageLoadFilePath)
        {
            // There is no input data to parse.
            if (string.IsNullOrEmpty(imageLoadFilePath))
            {
                // This returns an empty list, not null, so counting or enumerating the result
                // needs no null check.
                return new List<string>();
            }

            // Identify the Load File.
            var loadFileExtension = Path.GetExtension(imageLoadFilePath);

            // Retrieve the image file paths from the appropriate file type.
            if (loadFileExtension.Equals(LfpFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // This returns individual image file paths, whereas RetrieveImageDirectoryPaths
                // returns the directories that hold them.
                return RetrieveImageFileListForLfp(imageLoadFilePath);
            }

            // As with the LFP branch, the extension check ignores case.
            if (loadFileExtension.Equals(OptFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // Only .lfp and .opt are dispatched here. Any other extension returns an empty
                // list rather than throwing.
                return RetrieveImageFileListForOpt(imageLoadFilePath);
            }

            // The supplied Load File is neither an LFP nor an OPT file.
            return new List<string>();
        }

        /// <summary>
        /// Gets the number of image files and image pages referenced by an image Load File.
        /// </summary>
        /// <param name="imageLoadFilePath">The full path to the Image Load File (.opt or .lfp file).</param>
        /// <returns>The image file and page counts of the Image Load File,
        /// otherwise zero counts if the path is empty or the Load File type is not supported.</returns>
        public ImageFileCountResults RetrieveImageFileCount(string? imageLoadFilePath)
        {
            // There is no input data to parse.
            if (string.IsNullOrEmpty(imageLoadFilePath))
            {
                // A missing path gives zero counts, so RetrieveProcessedFileCounts still works
                // when there is no image load file.
                return new ImageFileCountResults(0, 0);
            }

            // Identify the Load File.
            var loadFileExtension = Path.GetExtension(imageLoadFilePath);

            // Retrieve the image file paths from the appropriate file type.
            if (loadFileExtension.Equals(LfpFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // Retrieve the image paths referenced in the LFP.
                return loadFileRepository.GetImageCountDataForLfp(imageLoadFilePath);
            }

            // An unsupported extension also gives zero counts rather than an error, so a wrong
            // file type cannot be told apart from an empty one.
            if (loadFileExtension.Equals(OptFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                // Retrieve the image paths referenced in the OPT.
                return loadFileRepository.GetImageCountDataForOpt(imageLoadFilePath);
            }

            // The supplied Load File is neither an LFP nor an OPT file.
            return new ImageFileCountResults(0, 0);
        }

        /// <summary>
        /// Gets a collection of the directories containing the ingested native or text files identified in the
        /// references defined in a column of a Load File.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to an .LFP file.</param>
        /// <param name="filePathFieldName">The name of the LFP column containing the paths to the native/text files.</param>
        /// <param name="columnDelim">The ASCII ordinal of the character serving as the column delimiter.</param>
        /// <param name="quoteDelim">The ASCII ordinal of the character serving as the quote delimiter.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <returns>A collection of the directory paths identified by the LFP, given the name and contents of the field
        /// containing references to files ingested in Relativity.</returns>
        public IReadOnlyCollection<string> RetrieveNativeOrTextDirectoryPaths(string datFilePath, string filePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // There is no input data to parse.
            if (string.IsNullOrEmpty(datFilePath))
            {
                // The whole file is read because a row count of 0 is passed to RetrieveDatFile.
                // The default newline delimiter and date format are used whatever the file
                // actually contains.
                return new List<string>();
            }

            // Retrieve the LFP's contents so that values can be processed.
            IList<IList<string>> datFileContents = loadFileRepository.RetrieveDatFile(datFilePath, 0, NewlineDefault,
                columnDelim, quoteDelim, requestedEncoding, DateFormatDefault);

            // Retrieve the paths referenced in the LFP.
            return loadFileRepository.GetNativeOrTextFilePaths(datFilePath, datFileContents, filePathFieldName);
        }

        /// <summary>
        /// Gets a collection of the native or text files identified in the
        /// references defined in a column of a Load File.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to an .LFP file.</param>
        /// <param name="filePathFieldName">The name of the LFP column containing the paths to the native/text files.</param>
        /// <param name="columnDelim">The ASCII ordinal of the character serving as the column delimiter.</param>
        /// <param name="quoteDelim">The ASCII ordinal of the character serving as the quote delimiter.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <returns>A collection of the file paths identified by the LFP, given the name and contents of the field
        /// containing references to files ingested in Relativity.</returns>
        public IReadOnlyCollection<string> RetrieveNativeOrTextList(string datFilePath, string filePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // There is no input data to parse.
            if (string.IsNullOrEmpty(datFilePath))
            {
                // Unlike RetrieveNativeOrTextDirectoryPaths, the repository call here returns file
                // paths, not directories. The parse settings are the same.
                return new List<string>();
            }

            // Retrieve the LFP's contents so that values can be processed.
            IList<IList<string>> datFileContents = loadFileRepository.RetrieveDatFile(datFilePath, 0, NewlineDefault,
                columnDelim, quoteDelim, requestedEncoding, DateFormatDefault);

            // Retrieve the paths referenced in the LFP.
            return loadFileRepository.GetNativeOrTextFilesList(datFilePath, datFileContents, filePathFieldName);
        }

        /// <summary>
        /// Gets the estimated number of native/text files to be processed by parsing the load file being ingested.
        /// </summary>
        /// <param name="datFilePath">The full path of the .LFP file.</param>
        /// <param name="filePathFieldName">The name of the field in the LFP containing references to the native/text file paths.</param>
        /// <param name="columnDelim">The ASCII code of the column delimiter character.</param>
        /// <param name="quoteDelim">The ASCII code of the quote character.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <returns>An <see cref="int"/> value representing the number of native/text files ingested in Relativity.</returns>
        public int RetrieveNativeOrTextFileCountEx(string datFilePath, string filePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // There is no input data to parse.
            if (string.IsNullOrEmpty(datFilePath))
            {
                // A missing path counts as zero files. The count comes from the parsed load file,
                // without touching the disk.
                return 0;
            }

            // Parse the LFP
            // Retrieve the LFP's contents so that values can be processed.
            IList<IList<string>> datFileContents = loadFileRepository.RetrieveDatFile(datFilePath, 0, NewlineDefault,
                columnDelim, quoteDelim, requestedEncoding, DateFormatDefault);

            // Return the number of files referenced in the LFP.
            return loadFileRepository.GetNativeOrTextFilesCount(datFileContents, filePathFieldName);
        }

        /// <summary>
        /// Gets the number of native/text files that have been ingested in Relativity based on the paths defined in the column
        /// of a Load File.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to an .LFP file.</param>
        /// <param name="filePathFieldName">The name of the LFP column containing the paths to the native/text files.</param>
        /// <param name="columnDelim">The ASCII ordinal of the character serving as the column delimiter.</param>
        /// <param name="quoteDelim">The ASCII ordinal of the character serving as the quote delimiter.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <returns>The number of files that reside in the supplied directories.</returns>
        public int RetrieveNativeOrTextFileCount(string datFilePath, string filePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // Retrieve the directories of the paths referenced in the LFP.
            IReadOnlyCollection<string> directoryPaths = RetrieveNativeOrTextDirectoryPaths(datFilePath, filePathFieldName,
                columnDelim, quoteDelim, requestedEncoding);

            // Count the files found under each of those directories.
            return directoryPaths.Sum(directoryPath => Directory.EnumerateFiles(directoryPath, "*", SearchOption.AllDirectories).Count());
        }

        /// <summary>
        /// Returns the total number of processed native/text and image files by parsing the load files to calculate the counts
        /// of those processed files that have been ingested in Relativity based on the paths defined in the image Load File.
        /// </summary>
        /// <param name="datFilePath">The full path of the .LFP file.</param>
        /// <param name="imageLoadFilePath">The full path of the image file .OPT.</param>
        /// <param name="nativePathFieldName">The name of the field in the LFP containing references to the native file paths.</param>
        /// <param name="textFilePathFieldName">The name of the field in the LFP containing references to the text file paths.</param>
        /// <param name="columnDelim">The ASCII code of the column delimiter character.</param>
        /// <param name="quoteDelim">The ASCII code of the quote character.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <returns>The total number of processed files (i.e. the sum of the native files, text files, and images)
        /// in the supplied load files.</returns>
        public ProcessedFilesCountsResult RetrieveProcessedFileCounts(string datFilePath, string imageLoadFilePath, string nativePathFieldName, string textFilePathFieldName, int columnDelim, int quoteDelim, int requestedEncoding)
        {
            // Parse the LFP and get native file count
            int numNativeFiles = RetrieveNativeOrTextFileCountEx(datFilePath, nativePathFieldName,
               columnDelim, quoteDelim, requestedEncoding);

            // Parse the LFP and get text file count
            int numTextFiles = RetrieveNativeOrTextFileCountEx(datFilePath, textFilePathFieldName,
               columnDelim, quoteDelim, requestedEncoding);

            // Parse the OPT and get image file counts
            ImageFileCountResults results = RetrieveImageFileCount(imageLoadFilePath);

            // Each of the two calls above re-reads and re-parses the same LFP, once for the native
            // field and once for the text field. The image counts come from a separate parse of
            // the image load file.
            return new ProcessedFilesCountsResult(numNativeFiles, numTextFiles, results.ImageFileCount, results.ImageFilePageCount);
        }

        /// <summary>
        /// Saves the user entered field mappings to a JSON formatted .lfp file.
        /// </summary>
        /// <param name="fieldMappings">The user entered field mappings.</param>
        /// <param name="fieldMappingsFilePath">The full path of the file where the field mappings should be saved.</param>
        /// <param name="mappingsFileSize">A <see cref="long"/> value out-parameter representing the size of the field mappings .lfp file in bytes.</param>
        /// <returns>The full path of the Field mappings file.
        /// </returns>
        public string SaveFieldMappings(IReadOnlyCollection<DatToReviewFieldMapping> fieldMappings, string fieldMappingsFilePath, out long mappingsFileSize) =>
            loadFileRepository.SaveFieldMappings(fieldMappings, fieldMappingsFilePath, out mappingsFileSize);

        /// <summary>
        /// The "List" helpers return image file paths.
        /// </summary>
        private IReadOnlyCollection<string> RetrieveImageFileListForLfp(string lfpFilePath) =>
            loadFileRepository.GetImageFileListForLfp(lfpFilePath);

        private IReadOnlyCollection<string> RetrieveImageFileListForOpt(string optFilePath) =>
            loadFileRepository.GetImageFileListForOpt(optFilePath);

        /// <summary>
        /// The "Paths" helpers return the directories that contain the images.
        /// </summary>
        private IReadOnlyCollection<string> RetrieveImageFilePathsForLfp(string lfpFilePath) =>
            loadFileRepository.GetImageFilePathsForLfp(lfpFilePath);

        private IReadOnlyCollection<string> RetrieveImageFilePathsForOpt(string optFilePath) =>
            loadFileRepository.GetImageFilePathsForOpt(optFilePath);
    }
}
