/*
 * Operations on PST files: checking their status, validating, scanning and repairing them, listing
 * their folders, and writing them out again as PST or ZIP output. The long operations take an
 * optional ICancelToken and an optional progress monitor. The parallel ones also take a requested
 * thread count.
 */
using System.Collections.Generic;
using System.Text;


using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.MessageFilters;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.Options;
using Data.Wrangler.API.Results;

namespace Data.Wrangler.API.Interfaces
{
    public interface IPstWrangler
    {
        #region Public Properties

        /// <summary>
        /// Thread counts exposed for the folder-listing and scan work.
        /// </summary>
        int GetFoldersThreadCount { get; }

        ScanPstInstallationStatus ScanPstInstallationStatus { get; }

        int ScanPstThreadCount { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// The create methods differ in shape: many sources to many outputs, many sources to one
        /// output, or one to one, with PST or ZIP as the output. Each one takes a splitSize along
        /// with its output options.
        /// </summary>
        SameFromSameCreateContainerResult CreateMultiplePstsFromMultiplePsts(
            IList<IOutputOptions> outputOptionsList,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        SameFromSameCreateContainerResult CreateMultipleZipsFromMultiplePsts(
            IList<IOutputOptions> outputOptionsList,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        OneFromManyCreatePstResult CreateOnePstFromMultiplePsts(
            IList<IOutputOptions> outputOptionsList,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        SameFromSameCreateContainerResult CreateOnePstFromOnePst(
            IOutputOptions outputOptions,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        SameFromSameCreateContainerResult CreateOneZipFromOnePst(
            IOutputOptions outputOptions,
            int splitSize,
            ICancelToken cancelToken = null,
            ICreatorMonitor progressMonitor = null);

        bool DeleteScanPstLogFile(string logFilePath);

        /// <summary>
        /// Returns a name to use when pstName is compared against existingPsts; the out flag
        /// isDuped reports a clash.
        /// </summary>
        string GetDeduplicatedPstName(string pstName, IList<string> existingPsts, out bool isDuped);

        /// <summary>
        /// The four overloads combine an optional message filter collection with an optional
        /// maxThreads cap. The cancel token and monitor stay optional in every overload.
        /// </summary>
        IList<GetFoldersAsListResult> GetFoldersAsLists(
            IList<string> pstFilePaths,
            ICancelToken cancelToken = null,
            IGetFoldersMonitor progressMonitor = null);

        IList<GetFoldersAsListResult> GetFoldersAsLists(
            IList<string> pstFilePaths,
            IMessageFilterCollection filters,
            ICancelToken cancelToken = null,
            IGetFoldersMonitor progressMonitor = null);

        IList<GetFoldersAsListResult> GetFoldersAsLists(
            IList<string> pstFilePaths,
            int maxThreads,
            ICancelToken cancelToken = null,
            IGetFoldersMonitor progressMonitor = null);

        IList<GetFoldersAsListResult> GetFoldersAsLists(
            IList<string> pstFilePaths,
            IMessageFilterCollection filters,
            int maxThreads,
            ICancelToken cancelToken = null,
            IGetFoldersMonitor progressMonitor = null);

        PstStatusResult GetPstStatus(string pstFilePath);

        /// <summary>
        /// ApiUtilities.ToPstLogFilePath can form a path to pass here and to DeleteScanPstLogFile.
        /// It lowercases the whole path and replaces every ".pst" with ".log", so D:\Data\Box.PST
        /// becomes d:\data\box.log. A folder named x.pst inside the path is renamed as well.
        /// </summary>
        string GetScanPstLogFileData(string logFilePath, Encoding encoding);

        /// <summary>
        /// Works from validation data whose lists hold the PSTs to treat.
        /// ApiUtilities.ToScanPstBackupFilePath forms backup names by lowercasing the path and
        /// replacing ".pst", so box.pst becomes box.bak.pst.
        /// </summary>
        RepairAndRevalidateResult RepairAndRevalidatePsts(
            IPstValidationData validationData,
            bool createBackups,
            uint requestedThreads,
            ICancelToken cancelToken = null,
            IScanPstMonitor progressMonitor = null);

        /// <summary>
        /// The scan-only and scan-with-repair variants share the thread, cancel and monitor
        /// parameters. Only the repair variant offers createBackups. Both return a ScanPstResult
        /// for each string key.
        /// </summary>
        IDictionary<string, ScanPstResult> ScanPstsWithoutRepair(
            IList<string> pstFilePaths,
            uint requestedThreads,
            ICancelToken cancelToken = null,
            IScanPstMonitor progressMonitor = null);

        IDictionary<string, ScanPstResult> ScanPstsWithRepair(
            IList<string> pstFilePaths,
            bool createBackups,
            uint requestedThreads,
            ICancelToken cancelToken = null,
            IScanPstMonitor progressMonitor = null);

        PstValidationResult ValidatePsts(IList<string> pstFilePaths);

        #endregion Public Methods
    }
}
