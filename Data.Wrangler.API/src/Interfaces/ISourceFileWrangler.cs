/*
 * Gathers files from the selected source paths into IFileData results and copies chosen files to
 * an output folder. The four RetrieveSources overloads add, in each combination, a map of files to
 * exclude and a thread count for enhanced identification.
 */
using System;
using System.Collections.Generic;

using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Results;

namespace Data.Wrangler.API.Interfaces
{
    public interface ISourceFileWrangler
    {
        #region Public Properties

        /// <summary>
        /// The thread count exposed for enhanced identification. Two RetrieveSources overloads
        /// accept enhancedFileIdentificationThreads as an explicit request.
        /// </summary>
        int EnhancedIdentificationThreadCount { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Takes IFileData records, such as those returned by RetrieveSources, and copies them
        /// under outputPath.
        /// </summary>
        CopyFilesResult CopyFilesToOutput(
            ICollection<IFileData> filesToCopy,
            string outputPath,
            ICancelToken cancelToken = null,
            ICopyFilesMonitor progressMonitor = null);

        /// <summary>
        /// In every overload, existingCustodian, fileIdOffset, the cancel token and the monitor are
        /// optional. custodianMaxNameLength and both custodian flags are always required.
        /// </summary>
        RetrieveFilesResult RetrieveSources(
            ICollection<string> selectedSourcePaths,
            uint custodianMaxNameLength,
            bool assignCustodians,
            bool assignSingleCustodian,
            string existingCustodian = null,
            uint fileIdOffset = 0,
            ICancelToken cancelToken = null,
            IRetrieveFilesMonitor progressMonitor = null);

        RetrieveFilesResult RetrieveSources(
            ICollection<string> selectedSourcePaths,
            uint custodianMaxNameLength,
            uint enhancedFileIdentificationThreads,
            bool assignCustodians,
            bool assignSingleCustodian,
            string existingCustodian = null,
            uint fileIdOffset = 0,
            ICancelToken cancelToken = null,
            IRetrieveFilesMonitor progressMonitor = null);

        /// <summary>
        /// filesToExcludeData has the same IDictionary&lt;string, DateTime&gt; shape as
        /// IRunData.ProcessedFiles and the output of MergePreviousProcessedFileData. A merged map
        /// from earlier runs can therefore be passed straight in.
        /// </summary>
        RetrieveFilesResult RetrieveSources(
            ICollection<string> selectedSourcePaths,
            IDictionary<string, DateTime> filesToExcludeData,
            uint custodianMaxNameLength,
            bool assignCustodians,
            bool assignSingleCustodian,
            string existingCustodian = null,
            uint fileIdOffset = 0,
            ICancelToken cancelToken = null,
            IRetrieveFilesMonitor progressMonitor = null);

        RetrieveFilesResult RetrieveSources(
            ICollection<string> selectedSourcePaths,
            IDictionary<string, DateTime> filesToExcludeData,
            uint custodianMaxNameLength,
            uint enhancedFileIdentificationThreads,
            bool assignCustodians,
            bool assignSingleCustodian,
            string existingCustodian = null,
            uint fileIdOffset = 0,
            ICancelToken cancelToken = null,
            IRetrieveFilesMonitor progressMonitor = null);

        #endregion Public Methods
    }
}
