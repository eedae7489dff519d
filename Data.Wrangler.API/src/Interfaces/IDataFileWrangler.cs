/*
 * Saves and loads two kinds of data file, filter templates and run data, and merges processed-file
 * maps from earlier runs. ApiUtilities defines the extensions .dwft and .dwrd for these two kinds
 * of file. Each save method takes an overwrite flag and returns a SaveDataFileResult.
 */
using System;
using System.Collections.Generic;


using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Results;

namespace Data.Wrangler.API.Interfaces
{
    public interface IDataFileWrangler
    {
        #region Public Methods

        /// <summary>
        /// The first overload reads run data from file paths; the second takes IRunData objects
        /// that are already loaded. Either one can be given an existing map to merge into.
        /// </summary>
        IDictionary<string, DateTime> MergePreviousProcessedFileData(
            IEnumerable<string> previousRunDataFilePaths,
            IDictionary<string, DateTime> processedFileData = null);

        IDictionary<string, DateTime> MergePreviousProcessedFileData(
            IEnumerable<IRunData> previousRunDataList,
            IDictionary<string, DateTime> processedFileData = null);

        RetrieveFilterTemplateResult RetrieveFilterTemplateFileContents(string filePath);

        RetrieveRunDataFileResult RetrieveRunDataFileContents(string filePath);

        SaveDataFileResult SaveFilterTemplateFile(IFilterTemplateData templateData, string filePath, bool overwrite);

        SaveDataFileResult SaveRunDataFile(
            DateTime createdDate,
            IDictionary<string, DateTime> processedFiles,
            string filePath,
            bool overwrite);

        /// <summary>
        /// Same as the overload above, with the previous run's data added as an extra input.
        /// </summary>
        SaveDataFileResult SaveRunDataFile(
            DateTime createdDate,
            IDictionary<string, DateTime> processedFiles,
            IRunData previousRunData,
            string filePath,
            bool overwrite);

        #endregion Public Methods
    }
}
