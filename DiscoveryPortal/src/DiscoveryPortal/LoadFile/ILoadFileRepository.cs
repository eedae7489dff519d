using System.Collections.Generic;

namespace DiscoveryPortal.LoadFile
{
    /// <summary>
    /// A repository interface for retrieving, parsing, validating, and saving Load Files.
    /// </summary>
    public interface ILoadFileRepository
    {
        /// <summary>
        /// Gets the detected encoding of the most recently read Load File.
        /// </summary>
        int DetectedEncoding { get; }

        /// <summary>
        /// Gets the longest string shared by a collection of file paths.
        /// </summary>
        /// <param name="filePaths">A collection of fully qualified file paths.</param>
        /// <returns>The longest string shared by a collection of file paths </returns>
        string? GetCommonFilePath(IReadOnlyCollection<string> filePaths);

        /// <summary>
        /// Gets the total number of images in an LFP acscociated with the supplied OPT file.
        /// </summary>
        /// <param name="lfpFilePath">The fully qualified path to an LFP.</param>
        /// <returns>The total number of images in the LFP acscociated with the supplied OPT file.</returns>
        ImageFileCountResults GetImageCountDataForLfp(string lfpFilePath);

        /// <summary>
        /// Gets the total number of pages (images) in an OPT.
        /// </summary>
        /// <param name="optFilePath">The fully qualified path to an OPT.</param>
        /// <returns>The total number of images in the OPT.</returns>
        ImageFileCountResults GetImageCountDataForOpt(string optFilePath);

        /// <summary>
        /// Gets the file paths contained in an OPT acscociated with the supplied LFP.
        /// </summary>
        /// <param name="lfpFilePath">The fully qualified path to an LFP.</param>
        /// <returns>A collection of directory paths for the supplied OPT file.</returns>
        IReadOnlyCollection<string> GetImageFilePathsForLfp(string lfpFilePath);

        /// <summary>
        /// Gets the file paths contained within a DAT, given an LFP.
        /// </summary>
        /// <param name="lfpFilePath">The fully qualified path to an LFP.</param>
        /// <returns>A list of image file paths in the LFP.</returns>
        IReadOnlyCollection<string> GetImageFileListForLfp(string lfpFilePath);

        /// <summary>
        /// Gets the directory paths contained in an OPT.
        /// </summary>
        /// <param name="optFilePath">The fully qualified path to an OPT.</param>
        /// <returns>A collection of directory paths for the supplied OPT file.</returns>
        IReadOnlyCollection<string> GetImageFilePathsForOpt(string optFilePath);

        /// <summary>
        /// Gets the file paths contained within a DAT, given an OPT.
        /// </summary>
        /// <param name="optFilePath">The fully qualified path to an OPT.</param>
        /// <returns> The file paths of the images in the OPT.</returns>
        IReadOnlyCollection<string> GetImageFileListForOpt(string optFilePath);

        /// <summary>
        /// Gets the file paths from a column of an LFP.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to an LFP.</param>
        /// <param name="datFileContents">The contents of an LFP.</param>
        /// <param name="filePathFieldName">The name of the column containing the file paths.</param>
        /// <returns>A collection of native/text file paths contained within the LFP.</returns>
        IReadOnlyCollection<string> GetNativeOrTextFilePaths(string datFilePath, IList<IList<string>> datFileContents, string filePathFieldName);

        /// <summary>
        /// Gets the file paths from a column of an LFP.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to an LFP.</param>
        /// <param name="datFileContents">The contents of an LFP.</param>
        /// <param name="filePathFieldName">The name of the column containing the file paths.</param>
        /// <returns>A collection of native/text file paths contained within the LFP.</returns>
        IReadOnlyCollection<string> GetNativeOrTextFilesList(string datFilePath, IList<IList<string>> datFileContents, string filePathFieldName);

        /// <summary>
        /// Gets the native/text file paths contained within a field of a .dat file given the field's name.
        /// </summary>
        /// <param name="datFileContents">The contents of the LFP.</param>
        /// <param name="filePathFieldName">The name of the column containing the file paths.</param>
        /// <returns>
        /// The number of native or text files contained within the LFP.
        /// </returns>
        int GetNativeOrTextFilesCount(IList<IList<string>> datFileContents, string filePathFieldName);

        /// <summary>
        /// Loads a field mappings file.
        /// </summary>
        /// <param name="fieldMappingsFilePath">
        /// <para>The full path of the field mappings file to load.</para>
        /// <para>Pass <see langword="null"/> to return the default code-based mappings.</para></param>
        /// <returns>A list of DAT-to-Review field mappings.
        /// </returns>
        IReadOnlyCollection<DatToReviewFieldMapping> LoadFieldMappings(string? fieldMappingsFilePath);

        /// <summary>
        /// Attempts to automatically map DAT file fields to Review fields based on matching names.
        /// </summary>
        /// <param name="datFieldNames">The collection of field names from the DAT file header.</param>
        /// <param name="reviewFields">The collection of available Review fields.</param>
        /// <returns>A collection of DAT field names mapped to Review fields.</returns>
        IReadOnlyCollection<DatToReviewFieldMapping> MapDatToReviewFields(IReadOnlyCollection<string> datFieldNames, IReadOnlyCollection<ReviewMappingField> reviewFields);

        /// <summary>
        /// Retrieves a DAT file and loads the values into a two-dimensional List of strings.
        /// </summary>
        /// <param name="datFilePath">The full path to the DAT file.</param>
        /// <param name="numRows">The number of rows to be retrieved (optional).</param>
        /// <param name="newLineDelim">The ASCII code of the newline character.</param>
        /// <param name="columnDelim">The ASCII code of the commma character.</param>
        /// <param name="quoteDelim">The ASCII code of the double-quote character.</param>
        /// <param name="requestedEncoding">The encoding of the .dat file contents.</param>
        /// <param name="dateFormat">The format of date fields.</param>
        IList<IList<string>> RetrieveDatFile(string datFilePath, int numRows, int newLineDelim, int columnDelim, int quoteDelim, int requestedEncoding, string dateFormat);

        /// <summary>
        /// Reads the field names in a DAT file.
        /// </summary>
        /// <param name="datFilePath">The fully qualified path to the .dat file.</param>
        /// <param name="newLineDelim">The ASCII code of the newline character.</param>
        /// <param name="columnDelim">The ASCII code of the commma character.</param>
        /// <param name="quoteDelim">The ASCII code of the double-quote character.</param>
        /// <returns>A list of the column names contained within the .dat file.</returns>
        IList<string> RetrieveDatFileFieldNames(string datFilePath, int newLineDelim, int columnDelim, int quoteDelim);

        /// <summary>
        /// Saves the user-entered field mappings to a JSON-formatted .lfp file.
        /// </summary>
        /// <param name="fieldMappingList">A list containing the user-entered field mappings.</param>
        /// <param name="fieldMappingsFilePath">The full path of the file where the field mappings should be saved.</param>
        /// <param name="mappingsFileSize">The size of the saved field mappings .lfp file in bytes.</param>
        /// <returns>The fully qualified path of the Field mappings file.</returns>
        string SaveFieldMappings(IReadOnlyCollection<DatToReviewFieldMapping> fieldMappingList, string fieldMappingsFilePath, out long mappingsFileSize);
    }
}
