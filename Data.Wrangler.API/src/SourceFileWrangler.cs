/*
 * Gathers file metadata from a mix of file and folder paths into a RetrieveFilesResult, can refine
 * each file's type with parallel content-based identification, and copies gathered files into an
 * output folder. Retrieval starts in RetrieveSourcesImpl, which validates inputs and splits paths
 * into files and folders. It then hands them to RetrieveFilesAndFolders, which assigns custodians.
 * RetrieveFiles and the recursive WalkDirectoryStructure then register each file through AddAFile,
 * which issues its ID. Enhanced identification cuts those IDs into chunks that worker tasks take
 * from a locked list, and it reverts type changes if cancelled. The result, status and monitor of
 * the current retrieval live in instance fields that the private steps read and write, so those
 * steps depend on RetrieveSourcesImpl having reset them first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.FileIdentification;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.FileIdentification;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Status;
using VELMELIA.Logging;

namespace Data.Wrangler.API
{
    /// <summary>
    /// Keeps per-operation state in fields instead of passing it along: CopyFiles resets
    /// _copiedFiles and RetrieveSourcesImpl replaces the retrieval result, status and monitor at
    /// the start of each call.
    /// </summary>
    public class SourceFileWrangler : ISourceFileWrangler
    {
        /// <summary>
        /// Windows API call that adds a second directory entry for an existing file instead of
        /// copying its bytes; it returns false on failure, which CopyFiles turns into an error
        /// entry rather than an exception.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool CreateHardLink(string lpFileName, string lpExistingFileName, IntPtr lpSecurityAttributes);

        #region Object Properties

        /// <summary>
        /// Marker custodian used when custodian assignment is off; AddAFile never stores it and
        /// puts the file's name without extension in its place, so 'C:\x\report.pdf' gets custodian
        /// 'report'.
        /// </summary>
        public const string UnassignedCustodianName = "~~~~NO~CUSTODIAN~~~~";

        /// <summary>
        /// Starts as the count computed from the requested threads and the file count, then
        /// DoEnhancedIdentification sets it to the number of chunks actually built, which is also
        /// the number of worker tasks started.
        /// </summary>
        public int EnhancedIdentificationThreadCount { get; private set; }

        #endregion Object Properties

        #region Private Member Variables

        /// <summary>
        /// Source paths copied so far by the current CopyFiles call; a path seen again is reported
        /// as a duplicate instead of being copied a second time.
        /// </summary>
        private IList<string> _copiedFiles;
        /// <summary>
        /// Work queue of file ID chunks for enhanced identification; workers remove from index 0
        /// while holding a Monitor lock on this list, and an empty list tells a worker to stop.
        /// </summary>
        private IList<IList<int>> _enhancedFileIdChunks;

        /// <summary>
        /// IDs whose file type was changed by enhanced identification, merged in per chunk under a
        /// lock so that a cancel can revert each of them.
        /// </summary>
        private HashSet<int> _identifiedFiles;

        /// <summary>
        /// Wait per Monitor.TryEnter attempt; the callers retry in a loop until the lock is held,
        /// so this bounds each attempt, not the total wait.
        /// </summary>
        private const int LockTimeout = 500; //In Milliseconds
        /// <summary>
        /// Batch size for identification progress: workers add to FilesIdentified in steps of at
        /// most this many, and the every-thousand log line uses it as its window.
        /// </summary>
        private const int UpdateCount = 25;

        /// <summary>
        /// Optional observer for the current retrieval; when null, AddAFile skips the retrieval
        /// status counters altogether.
        /// </summary>
        private IRetrieveFilesMonitor _retrievalProgressMonitor;
        /// <summary>
        /// Result being built by the current retrieval; AddAFile derives each new ID from the size
        /// of its file dictionary, so IDs depend on this being replaced with an empty result at the
        /// start of each run.
        /// </summary>
        private RetrieveFilesResult _retrievalResult;
        /// <summary>
        /// Progress snapshot sent to the monitor; during identification it is also the lock object
        /// that serializes counter updates from worker tasks.
        /// </summary>
        private RetrieveFilesStatus _retrievalStatus;

        #endregion

        #region Public Methods

        /// <summary>
        /// This method copies a collection of files to a specified output directory.
        /// </summary>
        /// <param name="filesToCopy">A collection of <see cref="IFileData"/> objects representing the files to copy.</param>
        /// <param name="outputPath">The path to the directory the files should be copied to.</param>
        /// <param name="cancelToken"></param>
        /// <param name="progressMonitor"></param>
        /// <returns>A <see cref="CopyFilesResult"/> object.</returns>
        /// <example>
        /// <code source="..\Examples.Wrangler.DataSources\SourceFileWranglerExamples.cs" region="CopyFilesToOutput" language="c#" title="Example:" />
        /// </example>
        public CopyFilesResult CopyFilesToOutput(ICollection<IFileData> filesToCopy, string outputPath,
            ICancelToken cancelToken = null, ICopyFilesMonitor progressMonitor = null)
        {
            var startTime = DateTime.Now;
            var uniqueDirectories = new List<string>();
            var result = new CopyFilesResult();
            var status = new CopyFilesStatus();

            // The monitor hears Started before any validation, so a call rejected below still
            // produces a Started notification.
            progressMonitor?.Started();

            // Each check returns at the first failure with one error on the result and Success
            // false; the exception object is built only to be logged and stored in the error,
            // never thrown to the caller.
            if (filesToCopy == null || !filesToCopy.Any())
            {
                var argNullEx =
                    new ArgumentNullException(
                        "SourceFileWrangler.CopyFilesToOutput(). The 'filesToCopy' parameter cannot be empty.",
                        nameof(filesToCopy));
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData
                {
                    Description = "SourceFileWrangler.CopyFilesToOutput(). The 'filesToCopy' parameter cannot be empty.",
                    Exception = argNullEx
                });
                result.Success = false;
                return result;
            }

            if (string.IsNullOrEmpty(outputPath))
            {
                var argNullEx =
                    new ArgumentNullException(
                        "SourceFileWrangler.CopyFilesToOutput(). The 'outputPath' parameter cannot be empty.",
                        nameof(outputPath));
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                result.AddError(new ErrorData
                {
                    Description = "SourceFileWrangler.CopyFilesToOutput(). The 'outputPath' parameter cannot be empty.",
                    Exception = argNullEx
                });
                result.Success = false;
                return result;
            }

            // The attribute test after this one separately rejects a path whose attributes lack
            // the Directory flag.
            if (!ApiUtilities.DirectoryExists(outputPath))
            {
                var errMsg = "SourceFileWrangler.CopyFilesToOutput(). The file path in the 'outputPath' parameter '" +
                             outputPath + "' does not exist.";
                var argEx = new ArgumentException(errMsg, nameof(outputPath));
                Log.Error("Exception: {0}", argEx.ToLogMessage());
                result.AddError(new ErrorData { Description = errMsg, Exception = argEx });
                result.Success = false;
                return result;
            }
            // Tests the Directory attribute bit, so an existing path that names a file rather than
            // a folder is rejected as not valid.
            if ((File.GetAttributes(outputPath) & FileAttributes.Directory) != FileAttributes.Directory)
            {
                var errMsg = "SourceFileWrangler.CopyFilesToOutput(). The file path in the 'outputPath' parameter '" +
                             outputPath + "' is not a valid path.";
                var argEx = new ArgumentException(errMsg, nameof(outputPath));
                Log.Error("Exception: {0}", argEx.ToLogMessage());
                result.AddError(new ErrorData { Description = errMsg, Exception = argEx });
                result.Success = false;
                return result;
            }

            Log.Info("Copying files. Files to copy: {0:N0}", filesToCopy.Count);

            // A new uniqueDirectories list per call means UniqueDirectoriesCopied counts distinct
            // source directories for this call only; false selects File.Copy rather than hard
            // links.
            CopyFiles(filesToCopy, uniqueDirectories, outputPath, result, status, false, cancelToken, progressMonitor);

            TimeSpan elapsedTime = DateTime.Now - startTime;
            result.ElapsedTime = elapsedTime;
            // Success is taken from the errors collected during copying; a cancel is reported
            // separately through result.Cancelled, which CopyFiles sets.
            result.SetSuccessBasedOnErrors();
            Log.Info("Copied {0:N0} files in {1}.", result.FilesCopied, elapsedTime);
            return result;
        }

        /// <summary>
        /// This method collects all the files referenced in a collection of directory paths, or individual files
        /// and builds a <see cref="RetrieveFilesResult"/>.
        /// 
        /// If a path for a directory containing multiple files is provided, it is walked recursively and the path for every file
        /// underneath it is captured in the <see cref="RetrieveFilesResult"/>. 
        /// </summary>
        /// <param name="selectedSourcePaths">
        /// A collection of strings that represent one or more file paths pointing to individual files, or a mix of paths pointing to
        /// individual files and containing multiple files.
        /// </param>
        /// <param name="custodianMaxNameLength">
        /// The maximum length of a custodian name. The length should include EDRMv2 naming conventions.
        /// </param>
        /// <param name="assignCustodians">
        /// Indication of whether or not to automatically assign custodians based on paths of the files.
        /// If set to <code>true</code>, then the <see cref="assignSingleCustodian"/> parameter determines how they are assigned.
        /// If set to <code>false</code>, then all custodians are stored as <see cref="UnassignedCustodianName"/>.
        /// </param>
        /// <param name="assignSingleCustodian">
        /// If <see cref="assignCustodians"/> is <code>true</code>, then this indicates whether custodians should be assigned as:
        /// - <code>true</code> - a common custodian for all files/paths in <see cref="selectedSourcePaths"/>.
        /// - <code>false</code> - a custodian per each path in <see cref="selectedSourcePaths"/>.
        /// </param>
        /// <param name="existingCustodian">
        /// This is an optional parameter which, if provided, is a single, previously-identified custodian label
        /// for the collected file metadata. If this parameter is provided, the <see cref="assignCustodians"/>
        /// and <see cref="assignSingleCustodian"/> parameters are ignored.
        /// </param>
        /// <param name="fileIdOffset">
        /// Offset to apply for File IDs stored in the RetrievedFilesResult.
        /// </param>
        /// <param name="cancelToken"></param>
        /// <param name="progressMonitor"></param>
        /// <returns>A <see cref="RetrieveFilesResult"/> object.</returns>
        /// <example>
        /// <code source="..\Examples.Wrangler.DataSources\SourceFileWranglerExamples.cs" region="RetrieveSources" language="c#" title="Example:" />
        /// </example>
        public RetrieveFilesResult RetrieveSources(ICollection<string> selectedSourcePaths,
            uint custodianMaxNameLength, bool assignCustodians, bool assignSingleCustodian,
            string existingCustodian = null, uint fileIdOffset = 0, ICancelToken cancelToken = null,
            IRetrieveFilesMonitor progressMonitor = null)
        {
            // -1 is the value RetrieveSourcesImpl reads as no enhanced identification; an empty
            // exclusion map makes AddAFile skip the already-accessed lookup.
            return RetrieveSourcesImpl(selectedSourcePaths, filesToExcludeData: new Dictionary<string, DateTime>(),
                custodianMaxNameLength: custodianMaxNameLength, enhancedFileIdentificationThreads: -1,
                assignCustodians, assignSingleCustodian, existingCustodian, fileIdOffset, cancelToken, progressMonitor);
        }

        /// <summary>
        /// This method collects all the files referenced in a collection of directory paths, or individual files
        /// and builds a <see cref="RetrieveFilesResult"/>.
        /// 
        /// If a path for a directory containing multiple files is provided, it is walked recursively and the path for every file
        /// underneath it is captured in the <see cref="RetrieveFilesResult"/>. 
        /// </summary>
        /// <param name="selectedSourcePaths">
        /// A collection of strings that represent one or more file paths pointing to individual files, or a mix of paths pointing to
        /// individual files and containing multiple files.
        /// </param>
        /// <param name="custodianMaxNameLength">
        /// The maximum length of a custodian name. The length should include EDRMv2 naming conventions.
        /// </param>
        /// <param name="enhancedFileIdentificationThreads">
        /// The number of concurrent threads to use when performing enhanced file type identification.
        /// A value of '0' will use the maximum number of threads possible.
        /// </param>
        /// <param name="assignCustodians">
        /// Indication of whether or not to automatically assign custodians based on paths of the files.
        /// If set to <code>true</code>, then the <see cref="assignSingleCustodian"/> parameter determines how they are assigned.
        /// If set to <code>false</code>, then all custodians are stored as <see cref="UnassignedCustodianName"/>.
        /// </param>
        /// <param name="assignSingleCustodian">
        /// If <see cref="assignCustodians"/> is <code>true</code>, then this indicates whether custodians should be assigned as:
        /// - <code>true</code> - a common custodian for all files/paths in <see cref="selectedSourcePaths"/>.
        /// - <code>false</code> - a custodian per each path in <see cref="selectedSourcePaths"/>.
        /// </param>
        /// <param name="existingCustodian">
        /// This is an optional parameter which, if provided, is a single, previously-identified custodian label
        /// for the collected file metadata. If this parameter is provided, the <see cref="assignCustodians"/>
        /// and <see cref="assignSingleCustodian"/> parameters are ignored.
        /// </param>
        /// <param name="fileIdOffset">
        /// Offset to apply for File IDs stored in the RetrievedFilesResult.
        /// </param>
        /// <param name="cancelToken"></param>
        /// <param name="progressMonitor"></param>
        /// <returns>A <see cref="RetrieveFilesResult"/> object.</returns>
        /// <example>
        /// <code source="..\Examples.Wrangler.DataSources\SourceFileWranglerExamples.cs" region="RetrieveSourcesWithEnhancedFileIdentification" language="c#" title="Example:" />
        /// </example>
        public RetrieveFilesResult RetrieveSources(ICollection<string> selectedSourcePaths,
            uint custodianMaxNameLength, uint enhancedFileIdentificationThreads, bool assignCustodians,
            bool assignSingleCustodian, string existingCustodian = null, uint fileIdOffset = 0,
            ICancelToken cancelToken = null, IRetrieveFilesMonitor progressMonitor = null)
        {
            // The uint thread count is cast to int, and any resulting value of 0 or more turns
            // enhanced identification on; 0 is passed through as the request for the maximum
            // thread count.
            return RetrieveSourcesImpl(selectedSourcePaths, filesToExcludeData: new Dictionary<string, DateTime>(),
                custodianMaxNameLength, (int)enhancedFileIdentificationThreads,
                assignCustodians, assignSingleCustodian, existingCustodian, fileIdOffset, cancelToken, progressMonitor);
        }

        /// <summary>
        /// This method collects all the files referenced in a collection of directory paths, or individual files
        /// and builds a <see cref="RetrieveFilesResult"/>.
        /// 
        /// If a path for a directory containing multiple files is provided, it is walked recursively and the path for every file
        /// underneath it is captured in the <see cref="RetrieveFilesResult"/>. 
        /// </summary>
        /// <param name="selectedSourcePaths">
        /// A collection of strings that represent one or more file paths pointing to individual files, or a mix of paths pointing to
        /// individual files and containing multiple files.
        /// </param>
        /// <param name="custodianMaxNameLength">
        /// The maximum length of a custodian name. The length should include EDRMv2 naming conventions.
        /// </param>
        /// <param name="assignCustodians">
        /// Indication of whether or not to automatically assign custodians based on paths of the files.
        /// If set to <code>true</code>, then the <see cref="assignSingleCustodian"/> parameter determines how they are assigned.
        /// If set to <code>false</code>, then all custodians are stored as <see cref="UnassignedCustodianName"/>.
        /// </param>
        /// <param name="assignSingleCustodian">
        /// If <see cref="assignCustodians"/> is <code>true</code>, then this indicates whether custodians should be assigned as:
        /// - <code>true</code> - a common custodian for all files/paths in <see cref="selectedSourcePaths"/>.
        /// - <code>false</code> - a custodian per each path in <see cref="selectedSourcePaths"/>.
        /// </param>
        /// <param name="existingCustodian">
        /// This is an optional parameter which, if provided, is a single, previously-identified custodian label
        /// for the collected file metadata. If this parameter is provided, the <see cref="assignCustodians"/>
        /// and <see cref="assignSingleCustodian"/> parameters are ignored.
        /// </param>
        /// <param name="filesToExcludeData">
        /// This is an optional parameter which, if provided, is a collection of previously-identified file paths
        /// and the last modified dates for those files. Files in this collection are marked as having already been accessed.
        /// </param>
        /// <param name="fileIdOffset">
        /// Offset to apply for File IDs stored in the RetrievedFilesResult.
        /// </param>
        /// <param name="cancelToken"></param>
        /// <param name="progressMonitor"></param>
        /// <returns>A <see cref="RetrieveFilesResult"/> object.</returns>
        public RetrieveFilesResult RetrieveSources(ICollection<string> selectedSourcePaths,
            IDictionary<string, DateTime> filesToExcludeData, uint custodianMaxNameLength, bool assignCustodians,
            bool assignSingleCustodian, string existingCustodian = null, uint fileIdOffset = 0,
            ICancelToken cancelToken = null, IRetrieveFilesMonitor progressMonitor = null)
        {
            // Same as the first overload but with a caller-supplied exclusion map;
            // RetrieveSourcesImpl treats a null map as empty.
            return RetrieveSourcesImpl(selectedSourcePaths, filesToExcludeData,
                custodianMaxNameLength, -1,
                assignCustodians, assignSingleCustodian, existingCustodian, fileIdOffset, cancelToken, progressMonitor);
        }

        /// <summary>
        /// This method collects all the files referenced in a collection of directory paths, or individual files
        /// and builds a <see cref="RetrieveFilesResult"/>.
        /// 
        /// If a path for a directory containing multiple files is provided, it is walked recursively and the path for every file
        /// underneath it is captured in the <see cref="RetrieveFilesResult"/>. 
        /// </summary>
        /// <param name="selectedSourcePaths">
        /// A collection of strings that represent one or more file paths pointing to individual files, or a mix of paths pointing to
        /// individual files and containing multiple files.
        /// </param>
        /// <param name="custodianMaxNameLength">
        /// The maximum length of a custodian name. The length should include EDRMv2 naming conventions.
        /// </param>
        /// <param name="enhancedFileIdentificationThreads">
        /// The number of concurrent threads to use when performing enhanced file type identification.
        /// A value of '0' will use the maximum number of threads possible.
        /// </param>
        /// <param name="assignCustodians">
        /// Indication of whether or not to automatically assign custodians based on paths of the files.
        /// If set to <code>true</code>, then the <see cref="assignSingleCustodian"/> parameter determines how they are assigned.
        /// If set to <code>false</code>, then all custodians are stored as <see cref="UnassignedCustodianName"/>.
        /// </param>
        /// <param name="assignSingleCustodian">
        /// If <see cref="assignCustodians"/> is <code>true</code>, then this indicates whether custodians should be assigned as:
        /// - <code>true</code> - a common custodian for all files/paths in <see cref="selectedSourcePaths"/>.
        /// - <code>false</code> - a custodian per each path in <see cref="selectedSourcePaths"/>.
        /// </param>
        /// <param name="existingCustodian">
        /// This is an optional parameter which, if provided, is a single, previously-identified custodian label
        /// for the collected file metadata. If this parameter is provided, the <see cref="assignCustodians"/>
        /// and <see cref="assignSingleCustodian"/> parameters are ignored.
        /// </param>
        /// <param name="filesToExcludeData">
        /// This is an optional parameter which, if provided, is a collection of previously-identified file paths
        /// and the last modified dates for those files. Files in this collection are marked as having already been accessed.
        /// </param>
        /// <param name="fileIdOffset">
        /// Offset to apply for File IDs stored in the RetrievedFilesResult.
        /// </param>
        /// <param name="cancelToken"></param>
        /// <param name="progressMonitor"></param>
        /// <returns>A <see cref="RetrieveFilesResult"/> object.</returns>
        public RetrieveFilesResult RetrieveSources(ICollection<string> selectedSourcePaths,
            IDictionary<string, DateTime> filesToExcludeData, uint custodianMaxNameLength,
            uint enhancedFileIdentificationThreads, bool assignCustodians, bool assignSingleCustodian,
            string existingCustodian = null, uint fileIdOffset = 0,
            ICancelToken cancelToken = null, IRetrieveFilesMonitor progressMonitor = null)
        {
            // Passes both the exclusion map and the thread count through, the latter cast to int,
            // so this overload exposes every option of RetrieveSourcesImpl.
            return RetrieveSourcesImpl(selectedSourcePaths, filesToExcludeData, custodianMaxNameLength,
                (int)enhancedFileIdentificationThreads, assignCustodians, assignSingleCustodian,
                existingCustodian, fileIdOffset, cancelToken, progressMonitor);
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// Picks one custodian for a whole selection: the deepest folder name shared by every
        /// selected file's parent path and every selected folder, compared segment by segment
        /// without regard to case. Example: file 'C:\Cases\A\x.doc' and folder 'C:\Cases\B' split
        /// into [C:, Cases, A] and [C:, Cases, B]; segments 0 and 1 match and segment 2 differs, so
        /// the result is 'Cases'. It returns an empty string when even the first segments differ,
        /// such as paths on different drives.
        /// </summary>
        private static string AssignSingleCustodian(ICollection<string> selectedFiles,
            ICollection<string> selectedFolderPaths)
        {
            var distinctQualifiedPaths = new List<IList<string>>();
            // The comparison only runs to the length of the shortest split path, so indexing every
            // list at i stays in range.
            int shortestSubPathCount = int.MaxValue;
            var subPaths = new List<string>();

            if (selectedFiles != null && selectedFiles.Any())
            {
                foreach (var selectedFile in selectedFiles)
                {
                    // A lone file with no folders returns early with that file's name without
                    // extension, e.g. 'C:\Cases\memo.docx' gives 'memo'.
                    if (selectedFiles.Count == 1)
                    {
                        if (selectedFolderPaths == null || !selectedFolderPaths.Any())
                        {
                            return Path.GetFileNameWithoutExtension(selectedFile);
                        }
                    }

                    // The file name is dropped so only the parent folders take part in the
                    // comparison; files are split without removing empty entries, unlike folders
                    // below.
                    subPaths = selectedFile.Split('\\').ToList();
                    subPaths.Remove(subPaths.Last());

                    if (subPaths.Count < shortestSubPathCount)
                    {
                        shortestSubPathCount = subPaths.Count;
                    }

                    distinctQualifiedPaths.Add(subPaths);
                }
            }

            if (selectedFolderPaths != null && selectedFolderPaths.Any())
            {
                foreach (var selectedFolderPath in selectedFolderPaths)
                {
                    subPaths = selectedFolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    // A lone folder with no files returns early with its last segment; because
                    // empty entries are removed, a trailing backslash as in 'C:\Cases\B\' still
                    // yields 'B'.
                    if (selectedFolderPaths.Count == 1)
                    {
                        if (selectedFiles == null || !selectedFiles.Any())
                        {
                            return subPaths.Last();
                        }
                    }

                    if (subPaths.Count < shortestSubPathCount)
                    {
                        shortestSubPathCount = subPaths.Count;
                    }

                    distinctQualifiedPaths.Add(subPaths);
                }
            }

            var custodianBuilder = string.Empty;
            // At each depth, path 0 sets the expected segment and every other path must match it;
            // the first mismatch returns the segment kept from the previous depth.
            for (var i = 0; i < shortestSubPathCount; i++)
            {
                string subPath = string.Empty;
                for (int j = 0; j < distinctQualifiedPaths.Count; j++)
                {
                    if (j == 0)
                    {
                        subPath = distinctQualifiedPaths[j][i];
                        continue;
                    }

                    if (!distinctQualifiedPaths[j][i].Equals(subPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return custodianBuilder;
                    }
                }

                // Only the segment itself is kept, not the joined prefix, so a full match of [C:,
                // Cases] yields 'Cases' rather than 'C:\Cases'.
                custodianBuilder = distinctQualifiedPaths[0][i];
            }

            return custodianBuilder;
        }

        /// <summary>
        /// Turns a source file path into the relative path it will have under the output folder,
        /// starting at the last occurrence of root before the final backslash. Example:
        /// 'C:\Data\Docs\sub\a.txt' with root 'Docs' returns 'Docs\sub\a.txt'. An empty result
        /// makes CopyFiles record an error for that file.
        /// </summary>
        private static string GetRelativeDirectory(string fullPath, string root)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return string.Empty;
            }

            // With no root, the drive or share prefix is stripped instead, so 'C:\Data\a.txt'
            // becomes 'Data\a.txt'; this is what happens to files under a folder selected at a
            // drive root, whose copy root is empty.
            if (string.IsNullOrWhiteSpace(root))
            {
                string pathRoot = Path.GetPathRoot(fullPath);
                if (!string.IsNullOrEmpty(pathRoot))
                {
                    return fullPath.Substring(pathRoot.Length);
                }
                return fullPath;
            }

            // A path without any backslash has no directory part to search, so it yields an empty
            // relative path.
            int idx = fullPath.LastIndexOf('\\');
            if (idx == -1)
            {
                return string.Empty;
            }

            // The search runs backward from the last backslash without regard to case, so when the
            // root name appears more than once, the occurrence nearest the file wins.
            int loc = fullPath.LastIndexOf(root, idx, StringComparison.OrdinalIgnoreCase);
            if (loc != -1)
            {
                return fullPath.Substring(loc);
            }

            return string.Empty;
        }

        /// <summary>
        /// Strips the drive or share root from a path: 'C:\Data\Docs' becomes 'Data\Docs', a path
        /// with no root comes back unchanged, and a path that is only a root, such as 'C:\',
        /// becomes empty.
        /// </summary>
        private static string GetRootlessPath(string filePath)
        {
            string path = Path.GetPathRoot(filePath);
            if (string.IsNullOrEmpty(path))
            {
                return filePath;
            }
            if (!path.Equals(filePath, StringComparison.OrdinalIgnoreCase))
            {
                return filePath.Substring(path.Length);
            }

            return String.Empty;
        }

        /// <summary>
        /// Cuts a custodian name that is too long and appends '_' to mark it; when the list of
        /// names already issued is given, two characters are reserved and a numeric suffix keeps
        /// repeated prefixes apart. Names at or under the limit are returned untouched and never
        /// numbered.
        /// </summary>
        private static string GetTruncatedCustodian(string custodian, uint custodianMaxNameLength, out bool wasTruncated, IList<string> existingCustodians = null)
        {
            // With a list, the limit shrinks by two to leave room for the underscore and a digit.
            // Example: limit 10 with a list gives maxLength 8, so 'VeryLongName' is cut to
            // 'VeryLong'.
            int maxLength = (int)(existingCustodians == null ? custodianMaxNameLength : custodianMaxNameLength - 2);

            wasTruncated = false;
            if (custodian.Length <= maxLength)
            {
                return custodian;
            }

            string truncated = custodian.Substring(0, maxLength);

            int appendVal = 0;
            if (existingCustodians != null)
            {
                foreach (string existing in existingCustodians)
                {
                    // Only issued names that share the same cut prefix count; a name equal to the
                    // bare prefix with nothing after it is skipped by the next check.
                    if (existing.Length >= truncated.Length && existing.Substring(0, maxLength).Equals(truncated, StringComparison.OrdinalIgnoreCase))
                    {
                        if (existing.Length < maxLength + 1)
                        {
                            continue;
                        }
                        // The prefix plus only the underscore means the unnumbered name is taken,
                        // so numbering starts at 2: with 'VeryLong_' already issued, the next
                        // collision becomes 'VeryLong_2'.
                        if (existing.Length == maxLength + 1)
                        {
                            appendVal = 2;
                        }
                        else
                        {
                            // A numbered name raises the counter only when its suffix equals the
                            // current value, so this relies on the list holding names in issue
                            // order: with 'VeryLong_' then 'VeryLong_2' issued, appendVal goes to
                            // 2 and then 3, giving 'VeryLong_3'. A suffix that does not parse
                            // leaves existingSuffix at 0.
                            int existingSuffix;
                            int.TryParse(existing.Substring(maxLength + 1), out existingSuffix);

                            if (existingSuffix == appendVal)
                            {
                                appendVal = ++existingSuffix;
                            }
                        }
                    }
                }
            }

            // Every truncated name gets the underscore, and a number follows only when appendVal
            // reached 2 or more; values of 0 or 1 leave only the underscore.
            truncated += "_";

            if (appendVal >= 2)
            {
                truncated = $"{truncated}{appendVal}";
            }

            wasTruncated = true;

            return truncated;
        }

        /// <summary>
        /// Takes the first pending chunk of file IDs for a worker. It retries TryEnter until the
        /// lock on the chunk list is held, each attempt waiting up to LockTimeout, and returns
        /// false with an empty chunk once the list is empty, which ends that worker's loop.
        /// </summary>
        private bool AcquireChunk(out IList<int> chunk)
        {
            bool acquired = false;
            bool lockTaken = false;
            chunk = new List<int>();

            var timeRemaining = TimeSpan.FromMilliseconds(LockTimeout);

            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_enhancedFileIdChunks, timeRemaining, ref lockTaken);
                    if (!lockTaken)
                    {
                        continue;
                    }
                    // The loop condition is the lock flag, so this body runs once, right after the
                    // lock is obtained; removing at index 0 hands out chunks in the order they
                    // were built.
                    acquired = _enhancedFileIdChunks.Any();
                    if (acquired)
                    {
                        chunk = _enhancedFileIdChunks[0];
                        _enhancedFileIdChunks.RemoveAt(0);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_enhancedFileIdChunks);
                }
            }

            return acquired;
        }

        /// <summary>
        /// Registers one file: builds its FileData with an extension-based type, marks it as
        /// already accessed if the exclusion map says so, reports progress, and stores it under the
        /// next ID, which it returns.
        /// </summary>
        private int AddAFile(FileInfo fi, string custodian, string fileCopyRoot, uint fileIdOffset, IDictionary<string, DateTime> filesToExcludeData)
        {
            // The type here comes from the name alone; DoEnhancedIdentification may later replace
            // it after inspecting the content.
            var filetype = FileIdentificationMapper.MapExtensionToFiletype(fi.Name);

            FileData fd = new FileData(filetype)
            {
                FileCopyRoot = fileCopyRoot,
                FullPath = fi.FullName,
                Size = fi.Length,
                CreationTime = fi.CreationTime,
                LastAccessTime = fi.LastAccessTime,
                LastWriteTime = fi.LastWriteTime,
                IsReadOnly = fi.IsReadOnly,
                Attributes = fi.Attributes,
                Custodian = (custodian == UnassignedCustodianName) ? Path.GetFileNameWithoutExtension(fi.FullName) : custodian
            };

            // Lookup keys are the lowercased full path, so the caller's exclusion map needs
            // lowercase keys to match. A file counts as already accessed only if its key is
            // present and the stored date equals LastWriteTime exactly; a file written since then
            // is treated as new.
            if (filesToExcludeData.Any())
            {
                string key = fd.FullPath.ToLower();
                fd.AlreadyAccessed = filesToExcludeData.ContainsKey(key);
                if (fd.AlreadyAccessed)
                {
                    fd.AlreadyAccessed = filesToExcludeData[key] == fd.LastWriteTime;
                }
            }

            // These counters move only when a monitor is attached, so FilesRetrieved and FilesSize
            // stay zero without one.
            if (_retrievalProgressMonitor != null)
            {
                _retrievalStatus.CurrentDirectory = fi.DirectoryName;
                _retrievalStatus.CurrentFile = fi.Name;
                _retrievalStatus.CurrentFiletype = filetype;
                _retrievalStatus.CurrentFileSize = fi.Length;

                _retrievalStatus.FilesRetrieved++;
                _retrievalStatus.FilesSize += fi.Length;

                _retrievalProgressMonitor.UpdateStatus(_retrievalStatus);
            }

            // IDs are dense and start at the offset: with offset 1000 and three files already
            // stored, this file gets 1003. Because Count drives the ID, IDs stay unique only while
            // files enter the dictionary through this method alone.
            int fileId = _retrievalResult.RetrievedFilesById.Count + (int)fileIdOffset;
            _retrievalResult.RetrievedFilesById.Add(fileId, fd);
            _retrievalResult.FileCount++;
            return fileId;
        }

        /// <summary>
        /// Builds the index from file type to file IDs using each file's final Filetype, so it has
        /// to run after enhanced identification and any rollback; a type with no files gets no
        /// entry.
        /// </summary>
        private void AssignFileIdsToFileTypes()
        {
            DateTime startTime = DateTime.Now;
            Log.Info("Started FileWrangler.AssignFileIdsToFileTypes().");

            foreach (int fileIdKey in _retrievalResult.RetrievedFilesById.Keys)
            {
                var filetype = _retrievalResult.RetrievedFilesById[fileIdKey].Filetype;
                if (!_retrievalResult.FileIdsByFiletype.ContainsKey(filetype))
                {
                    _retrievalResult.FileIdsByFiletype.Add(filetype, new List<int>());
                }
                _retrievalResult.FileIdsByFiletype[filetype].Add(fileIdKey);
            }

            var timeSpan = DateTime.Now - startTime;
            Log.Info("SourceFileWrangler.AssignFileIdsToFileTypes() processed {0:N0} files in {1}.", _retrievalResult.RetrievedFilesById.Count, timeSpan);
        }

        /// <summary>
        /// Copies each file to outputPath joined with its path relative to FileCopyRoot, recording
        /// per-custodian destinations, distinct source directories, duplicates and errors on the
        /// result. A failure on one file is logged and recorded, and the loop goes on to the next
        /// file.
        /// </summary>
        private void CopyFiles(ICollection<IFileData> filesToCopy, ICollection<string> uniqueDirectories, string outputPath,
            CopyFilesResult result, CopyFilesStatus status, bool createSymbolicLinks, ICancelToken cancelToken, ICopyFilesMonitor progressMonitor)
        {
            // Reset on every call, so duplicate detection covers only the files passed to this
            // call.
            _copiedFiles = new List<string>();
            foreach (var file in filesToCopy)
            {
                // Cancel is checked before each file; files already copied stay in place, and the
                // method returns without the final summary log.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    Log.Info("SourceFileWrangler.CopyFiles(). Cancel requested.");
                    result.Cancelled = true;
                    return;
                }

                // A path seen earlier in this call is not copied again; it still advances
                // status.FilesCopied so progress reaches the total, but result.AddAFile is not
                // called for it, and the path is listed once in DuplicateFiles however often it
                // repeats.
                if (_copiedFiles.Contains(file.FullPath))
                {
                    var warningMessage = "SourceFileWrangler.CopyFiles()." + "An instance of the file '" + file.FullPath + "' has already been copied.";
                    Log.Warning(warningMessage);
                    result.AddWarning(warningMessage);
                    status.FilesCopied++;
                    progressMonitor?.UpdateStatus(status);

                    if (!result.DuplicateFiles.Contains(file.FullPath))
                    {
                        result.DuplicateFiles.Add(file.FullPath);
                    }

                    continue;
                }

                try
                {
                    // Example: FullPath 'C:\Data\Docs\sub\a.txt' with FileCopyRoot 'Docs' and
                    // outputPath 'D:\out' gives destination 'D:\out\Docs\sub\a.txt'. An empty
                    // relative path is thrown so that the catch below records it like any other
                    // copy failure.
                    var rootlessPath = GetRelativeDirectory(file.FullPath, file.FileCopyRoot);
                    if (string.IsNullOrWhiteSpace(rootlessPath))
                    {
                        throw new ArgumentNullException("relativePath", "Relative path for copy is empty.");
                    }
                    var destinationPath = Path.Combine(outputPath, rootlessPath);
                    if (string.IsNullOrWhiteSpace(destinationPath))
                    {
                        throw new ArgumentNullException("destination", "Destination path for copy is empty.");
                    }

                    // The destination is added under the custodian before the directory is created
                    // and the file copied, so it stays listed even when a later step throws.
                    var custodian = file.Custodian;
                    if (!result.FilePathsByCustodian.ContainsKey(custodian))
                    {
                        result.FilePathsByCustodian.Add(custodian, new List<string>());
                    }
                    result.FilePathsByCustodian[custodian].Add(destinationPath);

                    // CreateDirectory creates every missing folder in the chain and does nothing
                    // for folders that already exist.
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));

                    status.CurrentFullPath = file.FullPath;
                    status.CurrentFileSize = file.Size;
                    progressMonitor?.UpdateStatus(status);

                    // The hard-link branch leaves the source in place and gives it a second name,
                    // which requires both paths on the same volume; a false return is recorded as
                    // an error without throwing.
                    if (createSymbolicLinks)
                    {
                        if (!CreateHardLink(destinationPath, file.FullPath, IntPtr.Zero))
                        {
                            var errorMessage = "SourceFileWrangler.CopyFiles(). Error creating symbolic link for file '" + file.FullPath + "'. ";
                            Log.Error(errorMessage);
                            result.AddError(new ErrorData
                            {
                                Description = errorMessage,
                                Exception = new IOException(),
                                InputFile = file.FullPath,
                                OutputFile = outputPath,
                                MessageSubject = "N/A",
                                FolderPath = "N/A"
                            });
                        }
                    }
                    else
                    {
                        // File.Copy without overwrite throws when the destination exists, for
                        // example when two sources map to the same relative path, and that lands
                        // in the catch as an error for the second file.
                        File.Copy(file.FullPath, destinationPath);
                        _copiedFiles.Add(file.FullPath);
                    }

                    // Distinct source directories are tracked by their full Path value, so
                    // UniqueDirectoriesCopied rises once for each new value.
                    if (!uniqueDirectories.Contains(file.Path))
                    {
                        uniqueDirectories.Add(file.Path);
                        result.UniqueDirectoriesCopied++;
                    }

                    result.AddAFile(file.Size);
                    status.AddCurrentFile();
                    progressMonitor?.UpdateStatus(status);

                    // Logs progress whenever the copied count reaches a multiple of 250.
                    if (result.FilesCopied % 250 == 0)
                    {
                        Log.Info("Copied {0:N0} of {1:N0} files.", result.FilesCopied, filesToCopy.Count);
                    }
                }
                catch (Exception ex)
                {
                    var errorMessage = "SourceFileWrangler.CopyFiles(). Error copying '" + file.FullPath + "'. ";
                    Log.Error(errorMessage + ex.ToLogMessage());
                    result.AddError(new ErrorData
                    {
                        Description = errorMessage,
                        Exception = ex,
                        InputFile = file.FullPath,
                        OutputFile = outputPath,
                        MessageSubject = "N/A",
                        FolderPath = "N/A"
                    });
                }

            }
            Log.Info("Copied {0:N0} of {1:N0} files.", result.FilesCopied, filesToCopy.Count);
        }

        /// <summary>
        /// Cuts all retrieved IDs into nearly equal chunks, runs worker tasks over them, and then
        /// either records timing or, on cancel, reverts every type change. It reads and writes
        /// _retrievalResult and _retrievalStatus, so it runs only after retrieval has filled them.
        /// </summary>
        private void DoEnhancedIdentification(int enhancedFileIdentificationThreads, ICancelToken cancelToken)
        {
            DateTime startTime = DateTime.Now;
            Log.Info("Starting FileWrangler.DoEnhancedIdentification().");

            int fileCount = _retrievalResult.RetrievedFilesById.Count;
            EnhancedIdentificationThreadCount = ApiUtilities.GetThreadCountForParallelActivity(enhancedFileIdentificationThreads, fileCount);

            // Only the log wording depends on the requested value; 0 is shown as the maximum
            // number of threads.
            string threadsString;
            switch (enhancedFileIdentificationThreads)
            {
                case 0:
                    threadsString = "the maximum number of threads";
                    break;
                case 1:
                    threadsString = "1 thread";
                    break;
                default:
                    threadsString = $"{enhancedFileIdentificationThreads} threads";
                    break;
            }
            Log.Info("Requested {0} for parallel enhanced file type identification processing.", threadsString);

            _enhancedFileIdChunks = new List<IList<int>>();
            // The slice size is the ceiling of files per thread. Example: 10 files on 4 threads
            // gives slices of 3, so chunks of 3, 3, 3 and 1.
            var fileIdChunkSliceSize = (int)Math.Ceiling((double)fileCount / EnhancedIdentificationThreadCount);
            var allFileIdsList = _retrievalResult.RetrievedFilesById.Keys.ToList();
            int numItemsSliced = 0;
            int chunkIdx = 0;
            bool isDone = false;

            // Chunks are cut in key order until the running total reaches the file count; the last
            // chunk holds whatever is left.
            while (!isDone)
            {
                var chunkToAdd = allFileIdsList.Skip(numItemsSliced).Take(fileIdChunkSliceSize).ToList();
                _enhancedFileIdChunks.Add(chunkToAdd);
                numItemsSliced += fileIdChunkSliceSize;

                chunkIdx++;
                if (numItemsSliced >= fileCount)
                {
                    isDone = true;
                }
            }

            // Rounding can yield fewer chunks than threads: 10 files on 6 threads gives slices of
            // 2 and only 5 chunks, so 5 tasks are started instead of 6.
            if (chunkIdx != EnhancedIdentificationThreadCount)
            {
                EnhancedIdentificationThreadCount = chunkIdx;
            }

            // A new set for each run; workers add to it through UpdateIdentifiedFiles as each
            // chunk finishes.
            _identifiedFiles = new HashSet<int>();
            Log.Info("Starting Enhanced File Type Identification on {0:N0} file{1} using {2} thread{3}.",
                fileCount, fileCount == 1 ? string.Empty : "s",
                EnhancedIdentificationThreadCount, EnhancedIdentificationThreadCount == 1 ? string.Empty : "s");

            // Blocks until every worker has drained the chunk list or stopped on cancel.
            RunEnhancedIdentificationTasks(EnhancedIdentificationThreadCount, cancelToken);

            // The cancel flag is read again after all workers end, so a cancel that arrives after
            // the last chunk finished still reverts every change.
            if (cancelToken != null && cancelToken.RequestCancel)
            {
                _retrievalStatus.IdentificationCancelled = true;
                _retrievalProgressMonitor?.UpdateStatus(_retrievalStatus);

                Log.Info("Resetting the file type{0} of {1} file{0} because Enhanced File Type Identification was cancelled.",
                    _identifiedFiles.Count == 1 ? string.Empty : "s", _identifiedFiles.Count);
                // Changes reported by every worker, including those that finished before the
                // cancel, are listed here.
                foreach (int identifiedFileId in _identifiedFiles)
                {
                    // Only IDs in the set are revisited, and each one is reverted only while
                    // FiletypeChanged still reports a change.
                    var fileData = _retrievalResult.RetrievedFilesById[identifiedFileId];
                    if (fileData.FiletypeChanged)
                    {
                        Log.Info("Reset the file type of '{0}', ID={1}, from {2} back to {3}.",
                            fileData.FullPath, identifiedFileId,
                            ApiUtilities.TypeString(fileData.Filetype), ApiUtilities.TypeString(fileData.FiletypeByExtension));
                        fileData.RemoveEnhancedIdentification();
                    }
                }

                // On cancel the result records the cancellation and stops claiming enhanced
                // identification; the identification time is left unset.
                _retrievalResult.IdentificationCancelled = true;
                _retrievalResult.EnhancedFileIdentification = false;
            }
            else
            {
                TimeSpan identificationTime = DateTime.Now - startTime;
                // Throughput counts only files identified without an exception; e.g. 5,000 files
                // in 10 seconds logs 500.0000 files/second.
                double identificationThroughput = _retrievalStatus.FilesIdentified / identificationTime.TotalSeconds;
                Log.Info("SourceFileWrangler.DoEnhancedIdentification() identified {0:N0} files in {1}. Throughput: {2:N4} files/second.",
                    _retrievalStatus.FilesIdentified, identificationTime, identificationThroughput);

                _retrievalResult.IdentificationElapsedTime = identificationTime;
            }
        }

        /// <summary>
        /// Shared cancel path for the retrieval steps: flags both status and result, tells the
        /// monitor, and resets the result's file lists. Callers return or break right after, and
        /// one cancelled run can reach it more than once because each recursion level checks the
        /// token.
        /// </summary>
        private void DoRetrievalCancellation(string infoText)
        {
            Log.Info(infoText);
            _retrievalStatus.RetrievalCancelled = true;
            _retrievalProgressMonitor?.UpdateStatus(_retrievalStatus);
            _retrievalResult.Cancelled = true;
            _retrievalResult.ResetFileLists();
        }

        /// <summary>
        /// Worker loop that keeps taking chunks until the list is empty, running each chunk in a
        /// nested task and waiting for it, so one worker has at most one chunk in progress. The ID
        /// in its log lines is the outer task's, or int.MaxValue when none is available.
        /// </summary>
        private void EnhancedIdentificationTask(ICancelToken cancelToken)
        {
            int threadId = Task.CurrentId ?? int.MaxValue;
            bool chunkAcquired;
            do
            {
                chunkAcquired = AcquireChunk(out IList<int> chunk);
                if (chunkAcquired)
                {
                    // Wait rethrows a failure of the nested task as an AggregateException, which
                    // ends this worker and surfaces through Task.WaitAll in
                    // RunEnhancedIdentificationTasks.
                    var t = Task.Factory.StartNew(() => { PerformEnhancedIdentification(chunk, threadId, cancelToken); });
                    t.Wait();
                }
            } while (chunkAcquired);
            Log.Info("SourceFileWrangler.EnhancedIdentificationTask() completed for Thread {0}.", threadId);
        }

        /// <summary>
        /// Identifies one file's type from its content, passing the extension-based type as the
        /// starting point, and writes the outcome directly onto the shared FileData; each ID
        /// belongs to exactly one chunk, so no two workers write the same entry.
        /// </summary>
        private bool IdentifyAFile(IFileIdentificationProvider fileIdentificationProvider, int fileId, int threadId, out bool filetypeChanged)
        {
            filetypeChanged = false;
            IFileData fileIdStuff = _retrievalResult.RetrievedFilesById[fileId];
            try
            {
                var identificationResult = fileIdentificationProvider.IdentifyFileType(fileIdStuff.FullPath, fileIdStuff.FiletypeByExtension);
                fileIdStuff.Filetype = identificationResult.Filetype;
                // The description and detected extensions are stored, and the change reported to
                // the caller, only when FiletypeChanged reports a change.
                if (fileIdStuff.FiletypeChanged)
                {
                    fileIdStuff.IdentifiedDescription = identificationResult.FileTypeDescription;
                    fileIdStuff.IdentifiedExtensions = identificationResult.DetectedExtensions;
                    filetypeChanged = true;
                    Log.Info("Thread {0} changed the file type of '{1}', ID={2}, from {3} to {4}.",
                        threadId, fileIdStuff.FullPath, fileId,
                        ApiUtilities.TypeString(fileIdStuff.FiletypeByExtension), ApiUtilities.TypeString(fileIdStuff.Filetype));
                }
            }
            catch (Exception ex)
            {
                // When the provider throws, the file gets a warning on the result and false is
                // returned, so it is neither counted as identified nor listed for rollback.
                var argNullEx = "SourceFileWrangler.IdentifyAFile(). Exception thrown while doing enhanced identification on file: '" + fileIdStuff.FullPath + "'. Exception: " + ex.ToLogMessage();
                Log.Warning(argNullEx);
                _retrievalResult.AddWarning(argNullEx);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Identifies one chunk with its own provider instance. Changed IDs are handed to the
        /// shared set when the chunk ends, for rollback on cancel.
        /// </summary>
        private void PerformEnhancedIdentification(IList<int> chunk, int threadId, ICancelToken cancelToken)
        {
            DateTime startTime = DateTime.Now;
            Log.Info("Starting FileWrangler.PerformEnhancedIdentification() for {0:N0} file{1} using Thread {2}.", chunk.Count, chunk.Count == 1 ? string.Empty : "s", threadId);

            var identifiedFiles = new List<int>();
            var fileIdentificationProvider = new FileIdentificationProvider();
            var sinceUpdateCount = 0;
            foreach (var fileId in chunk)
            {
                // Cancel is checked before each file; the break still falls through to
                // UpdateIdentifiedFiles, so changes already made in this chunk are handed over for
                // rollback.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    Log.Info("SourceFileWrangler.PerformEnhancedIdentification(). Cancel requested while doing enhanced file type identification on Thread {0}. {1:N0} files will be rolled back.", threadId, identifiedFiles.Count);
                    break;
                }

                var identifyResult = IdentifyAFile(fileIdentificationProvider, fileId, threadId, out bool filetypeChanged);
                if (identifyResult)
                {
                    if (filetypeChanged)
                    {
                        identifiedFiles.Add(fileId);
                    }

                    // Progress is flushed in batches of UpdateCount so the shared status lock is
                    // taken less often. Example: 60 successful files flush at 25 and 50, and the
                    // remaining 10 are flushed after the loop.
                    sinceUpdateCount++;
                    if (sinceUpdateCount >= UpdateCount)
                    {
                        UpdateRetrievalStatus(sinceUpdateCount);
                        sinceUpdateCount = 0;
                    }
                }
            }

            UpdateIdentifiedFiles(identifiedFiles);

            if (sinceUpdateCount > 0)
            {
                UpdateRetrievalStatus(sinceUpdateCount);
            }

            TimeSpan identificationTime = DateTime.Now - startTime;
            Log.Info("SourceFileWrangler.PerformEnhancedIdentification() for Thread {0} completed in {1}.", threadId, identificationTime);
        }

        /// <summary>
        /// Walks one selected folder and files its tree under the custodian. The copy root is the
        /// folder's own last segment, e.g. 'C:\Data\Docs' gives 'Docs', so each file beneath it
        /// later copies to 'Docs\...' under the output; a folder at a drive root gives an empty
        /// copy root.
        /// </summary>
        private void RetrieveDirectoryContents(string selectedPath, string custodian, uint fileIndexOffset, ICancelToken cancelToken, IDictionary<string, DateTime> filesToExcludeData)
        {
            if (cancelToken != null && cancelToken.RequestCancel)
            {
                DoRetrievalCancellation("SourceFileWrangler.RetrieveDirectoryContents(). Cancel requested.");
                return;
            }

            string pathRoot = GetRootlessPath(selectedPath).Split(new[] { '\\' }).ToList().Last();
            // The custodian's list is created before the walk, so the custodian appears in
            // RootDirectoriesByCustodian even when the walk fails or is cancelled.
            if (!_retrievalResult.RootDirectoriesByCustodian.ContainsKey(custodian))
            {
                _retrievalResult.RootDirectoriesByCustodian.Add(custodian, new List<IDirectoryData>());
            }
            var result = WalkDirectoryStructure(selectedPath, custodian, pathRoot, fileIndexOffset, cancelToken, filesToExcludeData);
            // Only a completed walk's root is added; a root whose files could not be listed comes
            // back null, and after a cancel the tree is dropped.
            if (result != null && !_retrievalResult.Cancelled)
            {
                _retrievalResult.RootDirectoriesByCustodian[custodian].Add(result);
            }
        }

        /// <summary>
        /// Registers individually selected files, grouping them by custodian and parent folder into
        /// DirectoryData entries that are added as roots once all files have IDs. Each group counts
        /// once toward FolderCount, however many files it holds.
        /// </summary>
        private void RetrieveFiles(IDictionary<string, string> filesAndCustodians, uint fileIndexOffset, IDictionary<string, DateTime> filesToExcludeData, ICancelToken cancelToken)
        {
            if (cancelToken != null && cancelToken.RequestCancel)
            {
                DoRetrievalCancellation("SourceFileWrangler.RetrieveFiles(). Cancel requested at method start.");
                return;
            }

            // Step 1: Given the file list, add FileData for each one. custodianFolders sorts out all the unique folders so we can identify the custodianFolders:
            var custodianFolders = new Dictionary<string, IDictionary<string, IDirectoryData>>();

            // For each selected file, ensure that our 'existing files' are populated.
            foreach (string filePath in filesAndCustodians.Keys)
            {
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    DoRetrievalCancellation("SourceFileWrangler.RetrieveFiles(). Cancel requested while retrieving files.");
                    break;
                }

                // Add Custodians and folders found.
                // NOTE: A file may not live in a folder.
                var path = Path.GetDirectoryName(filePath);
                // '<null>' is used as the folder key for a file with no directory part, so such
                // files share one group per custodian.
                if (string.IsNullOrEmpty(path))
                {
                    path = "<null>";
                }
                // A single file's copy root is its whole parent path without the drive, e.g.
                // 'C:\Data\Docs\a.txt' gives 'Data\Docs', so it copies to 'Data\Docs\a.txt' under
                // the output.
                string fileCopyRoot = GetRootlessPath(path);
                string custodian = filesAndCustodians[filePath];

                if (!_retrievalResult.RootDirectoriesByCustodian.ContainsKey(custodian))
                {
                    _retrievalResult.RootDirectoriesByCustodian.Add(custodian, new List<IDirectoryData>());
                }

                if (!custodianFolders.ContainsKey(custodian))
                {
                    custodianFolders.Add(custodian, new Dictionary<string, IDirectoryData>());
                }
                if (!custodianFolders[custodian].ContainsKey(path))
                {
                    custodianFolders[custodian].Add(path, new DirectoryData(path));
                }

                var fi = new FileInfo(filePath);
                int fileId = AddAFile(fi, custodian, fileCopyRoot, fileIndexOffset, filesToExcludeData);

                custodianFolders[custodian][path].FileIds.Add(fileId);
            }

            // Groups are added after the loop, including any gathered before a cancel broke it
            // off.
            foreach (string custodian in custodianFolders.Keys)
            {
                foreach (string path in custodianFolders[custodian].Keys)
                {
                    _retrievalResult.RootDirectoriesByCustodian[custodian].Add(custodianFolders[custodian][path]);
                    _retrievalResult.FolderCount++;
                }
            }
        }

        /// <summary>
        /// Chooses a custodian for every selected file and folder, then retrieves files before
        /// folders. A non-empty existing custodian overrides everything; otherwise assignment gives
        /// one shared name, one name per path, or the unassigned marker. Repeated paths are skipped
        /// with a warning, and the dictionaries compare keys case-sensitively, so 'C:\A' and 'c:\a'
        /// are both kept.
        /// </summary>
        private void RetrieveFilesAndFolders(ICollection<string> selectedFiles, ICollection<string> selectedFolderPaths,
            IDictionary<string, DateTime> filesToExcludeData, uint custodianMaxNameLength, uint fileIdOffset,
            ICancelToken cancelToken, bool assignCustodians, bool assignSingleCustodian, string existingCustodian = null)
        {
            DateTime startTime = DateTime.Now;
            Log.Info("Starting FileWrangler.RetrieveFilesAndFolders().");

            var custodianByFile = new Dictionary<string, string>();
            var custodianByFolder = new Dictionary<string, string>();

            Log.Debug("Assign Custodians: {0}; Assign Single Custodian: {1}; Existing Custodian: {2}.",
                assignCustodians, assignSingleCustodian, string.IsNullOrEmpty(existingCustodian) ? "<null>" : existingCustodian);
            if (string.IsNullOrEmpty(existingCustodian))
            {
                if (assignCustodians)
                {
                    if (assignSingleCustodian)
                    {
                        // The shared name is truncated without a list of issued names, so when cut
                        // it gets the underscore but never a number.
                        var singleCustodian = GetTruncatedCustodian(AssignSingleCustodian(selectedFiles, selectedFolderPaths), custodianMaxNameLength, out var wasTruncated);
                        _retrievalResult.CustodiansWereTruncated = wasTruncated;
                        if (selectedFiles != null && selectedFiles.Any())
                        {
                            foreach (var selectedFile in selectedFiles)
                            {
                                if (custodianByFile.ContainsKey(selectedFile))
                                {
                                    var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the file '" + selectedFile + "'. Skipping.";
                                    Log.Warning(duplicateMessage);
                                    _retrievalResult.AddWarning(duplicateMessage);
                                    continue;
                                }

                                custodianByFile.Add(selectedFile, singleCustodian);
                            }
                        }

                        if (selectedFolderPaths != null && selectedFolderPaths.Any())
                        {
                            foreach (var selectedFolderPath in selectedFolderPaths)
                            {
                                if (custodianByFolder.ContainsKey(selectedFolderPath))
                                {
                                    var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the path '" + selectedFolderPath + "'. Skipping.";
                                    Log.Warning(duplicateMessage);
                                    _retrievalResult.AddWarning(duplicateMessage);
                                    continue;
                                }

                                custodianByFolder.Add(selectedFolderPath, singleCustodian);
                            }
                        }
                    }
                    else
                    {
                        // One issued list serves both files and folders, so truncated names from
                        // either kind are numbered against each other.
                        var existingCustodians = new List<string>();
                        if (selectedFiles != null && selectedFiles.Any())
                        {
                            foreach (var selectedFile in selectedFiles)
                            {
                                if (custodianByFile.ContainsKey(selectedFile))
                                {
                                    var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the file '" + selectedFile + "'. Skipping.";
                                    Log.Warning(duplicateMessage);
                                    _retrievalResult.AddWarning(duplicateMessage);
                                    continue;
                                }

                                // A file's custodian is its name without extension, e.g.
                                // 'C:\Cases\Smith.msg' gives 'Smith'.
                                var custodian = GetTruncatedCustodian(Path.GetFileNameWithoutExtension(selectedFile), custodianMaxNameLength, out var wasTruncated, existingCustodians);
                                existingCustodians.Add(custodian);
                                if (wasTruncated)
                                {
                                    _retrievalResult.CustodiansWereTruncated = true;
                                }
                                custodianByFile.Add(selectedFile, custodian);
                            }
                        }

                        if (selectedFolderPaths != null && selectedFolderPaths.Any())
                        {
                            foreach (var selectedFolderPath in selectedFolderPaths)
                            {
                                if (custodianByFolder.ContainsKey(selectedFolderPath))
                                {
                                    var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the path '" + selectedFolderPath + "'. Skipping.";
                                    Log.Warning(duplicateMessage);
                                    _retrievalResult.AddWarning(duplicateMessage);
                                    continue;
                                }

                                // A folder's custodian is its last segment; removing empty entries
                                // lets 'C:\Cases\Jones\' still give 'Jones'.
                                var custodian = GetTruncatedCustodian(selectedFolderPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Last(), custodianMaxNameLength, out var wasTruncated, existingCustodians);
                                existingCustodians.Add(custodian);
                                if (wasTruncated)
                                {
                                    _retrievalResult.CustodiansWereTruncated = true;
                                }
                                custodianByFolder.Add(selectedFolderPath, custodian);
                            }
                        }
                    }

                    TimeSpan custodianTime = DateTime.Now - startTime;
                    Log.Info("Completed custodian assignment in {0}.", custodianTime);
                }
                else
                {
                    if (selectedFiles != null && selectedFiles.Any())
                    {
                        foreach (var selectedFile in selectedFiles)
                        {
                            if (custodianByFile.ContainsKey(selectedFile))
                            {
                                var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the file '" + selectedFile + "'. Skipping.";
                                Log.Warning(duplicateMessage);
                                _retrievalResult.AddWarning(duplicateMessage);
                                continue;
                            }

                            // The marker is stored here and replaced per file with the file's own
                            // name in AddAFile.
                            custodianByFile.Add(selectedFile, UnassignedCustodianName);
                        }
                    }

                    if (selectedFolderPaths != null && selectedFolderPaths.Any())
                    {
                        foreach (var selectedFolderPath in selectedFolderPaths)
                        {
                            if (custodianByFolder.ContainsKey(selectedFolderPath))
                            {
                                var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the path '" + selectedFolderPath + "'. Skipping.";
                                Log.Warning(duplicateMessage);
                                _retrievalResult.AddWarning(duplicateMessage);
                                continue;
                            }

                            custodianByFolder.Add(selectedFolderPath, UnassignedCustodianName);
                        }
                    }
                }
            }
            else
            {
                if (selectedFiles != null && selectedFiles.Any())
                {
                    foreach (var selectedFile in selectedFiles)
                    {
                        if (custodianByFile.ContainsKey(selectedFile))
                        {
                            var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the file '" + selectedFile + "'. Skipping.";
                            Log.Warning(duplicateMessage);
                            _retrievalResult.AddWarning(duplicateMessage);
                            continue;
                        }

                        custodianByFile.Add(selectedFile, existingCustodian);
                    }
                }

                if (selectedFolderPaths != null && selectedFolderPaths.Any())
                {

                    foreach (var selectedFolderPath in selectedFolderPaths)
                    {
                        if (custodianByFolder.ContainsKey(selectedFolderPath))
                        {
                            var duplicateMessage = "SourceFileWrangler.RetrieveFilesAndFolders(). Could not add a second instance of the path '" + selectedFolderPath + "'. Skipping.";
                            Log.Warning(duplicateMessage);
                            _retrievalResult.AddWarning(duplicateMessage);
                            continue;
                        }

                        custodianByFolder.Add(selectedFolderPath, existingCustodian);
                    }
                }
            }

            // Files go first, so selected files take the lowest IDs, starting at fileIdOffset, and
            // folder contents follow.
            if (custodianByFile.Any())
            {
                RetrieveFiles(custodianByFile, fileIdOffset, filesToExcludeData, cancelToken);
            }

            // Folder retrieval is skipped entirely when file retrieval was cancelled, and it stops
            // after the first folder whose walk sets Cancelled.
            if (!_retrievalResult.Cancelled)
            {
                if (custodianByFolder.Any())
                {
                    // Iterate through the input folder paths getting a file path listing for each one:
                    foreach (var folder in custodianByFolder.Keys)
                    {
                        RetrieveDirectoryContents(folder, custodianByFolder[folder], fileIdOffset, cancelToken, filesToExcludeData);
                        if (_retrievalResult.Cancelled)
                        {
                            break;
                        }
                    }
                }
            }

            // RetrievalComplete is sent even after a cancel, so the monitor gets a final retrieval
            // update from here on every path through this method.
            _retrievalStatus.RetrievalComplete = true;
            _retrievalProgressMonitor?.UpdateStatus(_retrievalStatus);

            TimeSpan elapsedTime = DateTime.Now - startTime;
            _retrievalResult.RetrievalElapsedTime = elapsedTime;
            int fileCount = _retrievalResult.RetrievedFilesById.Count;
            double throughput = fileCount / elapsedTime.TotalSeconds;
            Log.Info("Retrieved {0:N0} files in {1}. Throughput: {2:N4} files/second.", fileCount, elapsedTime, throughput);
            // Success is set here whether or not a cancel happened; a cancelled run is told apart
            // by Cancelled and RetrievalCancelled.
            _retrievalResult.Success = true;
            TimeSpan totalTime = DateTime.Now - startTime;
            Log.Info("SourceFileWrangler.RetrieveFilesAndFolders() completed in {0}.", totalTime);
        }

        /// <summary>
        /// Shared body of the public overloads: resets per-run state, validates inputs, sorts
        /// source paths into files and folders, retrieves them, runs enhanced identification when
        /// requested, and builds the type index. Validation failures return the result with Success
        /// false before any file is touched.
        /// </summary>
        private RetrieveFilesResult RetrieveSourcesImpl(ICollection<string> selectedSourcePaths,
            IDictionary<string, DateTime> filesToExcludeData, uint custodianMaxNameLength, int enhancedFileIdentificationThreads,
            bool assignCustodians, bool assignSingleCustodian, string existingCustodian, uint fileIdOffset, ICancelToken cancelToken, IRetrieveFilesMonitor progressMonitor)
        {
            DateTime timeStart = DateTime.Now;
            var selectedIndividualFilePaths = new List<string>();
            var selectedFolderPaths = new List<string>();

            // The monitor is stored and started before validation, so Started fires even for calls
            // rejected below.
            _retrievalProgressMonitor = progressMonitor;
            _retrievalProgressMonitor?.Started();

            // Any value of 0 or more enables enhanced identification; the -1 passed by the
            // overloads without a thread count disables it.
            bool performEnhancedIdentification = enhancedFileIdentificationThreads >= 0;
            if (performEnhancedIdentification)
            {
                Log.Info("Performing enhanced file type identification on all retrieved files.");
            }

            _retrievalResult = new RetrieveFilesResult
            {
                CustodiansWereTruncated = false,
                EnhancedFileIdentification = performEnhancedIdentification
            };
            _retrievalStatus = new RetrieveFilesStatus
            {
                EnhancedFileIdentification = performEnhancedIdentification
            };

            // An empty collection fails here before any path is examined; calling Any requires the
            // collection itself to be non-null.
            if (!selectedSourcePaths.Any())
            {
                var argNullEx =
                    new ArgumentNullException(
                        "SourceFileWrangler.RetrieveSources(). The 'selectedSourcePaths' parameter cannot be empty.",
                        nameof(selectedSourcePaths));
                Log.Error("Exception: {0}", argNullEx.ToLogMessage());
                _retrievalResult.AddError(new ErrorData()
                {
                    Description = "SourceFileWrangler.RetrieveSources(). The 'selectedSourcePaths' parameter cannot be empty.",
                    Exception = argNullEx
                });
                _retrievalResult.Success = false;
                return _retrievalResult;
            }

            bool hasError = false;
            // A null exclusion map is treated as empty. Every entry is checked before returning,
            // so one call reports all future-dated entries together.
            filesToExcludeData = filesToExcludeData ?? new Dictionary<string, DateTime>();
            foreach (var filePath in filesToExcludeData.Keys)
            {
                var lastModifiedDate = filesToExcludeData[filePath];
                if (lastModifiedDate > DateTime.Now)
                {
                    var rangeMessage = $"SourceFileWrangler.RetrieveSources(). The Last Modified Date ({lastModifiedDate}) of the file '{filePath}' in the 'filesToExcludeData' parameter cannot be later than the current date/time.";
                    var argOutOfRangeEx = new ArgumentOutOfRangeException(nameof(filesToExcludeData), rangeMessage);
                    Log.Error("Exception: {0}", argOutOfRangeEx.ToLogMessage());
                    _retrievalResult.AddError(new ErrorData()
                    {
                        Description = rangeMessage,
                        Exception = argOutOfRangeEx,
                        InputFile = filePath
                    });
                    hasError = true;
                }
            }

            if (hasError)
            {
                _retrievalResult.Success = false;
                return _retrievalResult;
            }

            // A path that is neither an existing file nor an existing folder is warned about and
            // skipped; the run fails only when none are left. The Directory attribute bit decides
            // which list an existing path joins.
            foreach (var sourcePath in selectedSourcePaths)
            {
                if (!ApiUtilities.FileExists(sourcePath) && !ApiUtilities.DirectoryExists(sourcePath))
                {
                    var warningMessage = "SourceFileWrangler.RetrieveSources(). The source path '" + sourcePath + "' does not exist, so no sources can be retrieved from it.";
                    Log.Warning(warningMessage);
                    _retrievalResult.Warnings.Add(warningMessage);
                    continue;
                }

                var attr = File.GetAttributes(sourcePath);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    selectedFolderPaths.Add(sourcePath);
                }
                else
                {
                    selectedIndividualFilePaths.Add(sourcePath);
                }
            }

            if (!selectedFolderPaths.Any() && !selectedIndividualFilePaths.Any())
            {
                var argEx =
                    new ArgumentException(
                        "SourceFileWrangler.RetrieveSources(). None of the source paths in the 'selectedSourcePaths' parameter were valid.",
                        nameof(selectedSourcePaths));
                Log.Error("Exception: {0}", argEx.ToLogMessage());
                _retrievalResult.AddError(new ErrorData()
                {
                    Description =
                        "SourceFileWrangler.RetrieveSources(). None of the source paths in the 'selectedSourcePaths' parameter were valid.",
                    Exception = argEx
                });
                _retrievalResult.Success = false;
                return _retrievalResult;
            }

            Log.Info("Input sources were {0} individual file path{1}, and {2} folder path{3}.",
                selectedIndividualFilePaths.Count, selectedIndividualFilePaths.Count == 1 ? string.Empty : "s",
                selectedFolderPaths.Count, selectedFolderPaths.Count == 1 ? string.Empty : "s");

            RetrieveFilesAndFolders(selectedIndividualFilePaths, selectedFolderPaths,
                filesToExcludeData, custodianMaxNameLength, fileIdOffset, cancelToken, assignCustodians, assignSingleCustodian, existingCustodian);

            // Cancelled is copied into RetrievalCancelled before identification, so it reflects
            // only the retrieval phase.
            _retrievalResult.RetrievalCancelled = _retrievalResult.Cancelled;

            // Identification needs an uncancelled retrieval with at least one file;
            // IdentificationComplete is set after it returns even if it was cancelled, and
            // IdentificationCancelled tells the two apart.
            if (!_retrievalResult.Cancelled && performEnhancedIdentification && _retrievalResult.RetrievedFilesById.Any())
            {
                DoEnhancedIdentification(enhancedFileIdentificationThreads, cancelToken);
                _retrievalStatus.IdentificationComplete = true;
            }

            _retrievalProgressMonitor?.UpdateStatus(_retrievalStatus);

            // The type index is built on every path that reaches this line, cancelled runs
            // included, from whatever files remain in the result.
            AssignFileIdsToFileTypes();

            TimeSpan totalTime = DateTime.Now - timeStart;
            _retrievalResult.ElapsedTime = totalTime;
            return _retrievalResult;
        }

        /// <summary>
        /// Starts threadCount workers and blocks until all finish; a worker failure is logged and
        /// rethrown from Task.WaitAll as an AggregateException, which leaves RetrieveSourcesImpl
        /// and its public caller.
        /// </summary>
        private void RunEnhancedIdentificationTasks(int threadCount, ICancelToken cancelToken)
        {
            // Kick off the threads to do the enhanced identification.
            var tasks = new List<Task>();
            for (int i = 0; i < threadCount; i++)
            {
                var t = Task.Factory.StartNew(() => EnhancedIdentificationTask(cancelToken));
                tasks.Add(t);
            }

            // Pause the main thread until they're all finished.
            try
            {
                Task.WaitAll(tasks.ToArray());
                Log.Debug("All EnhancedIdentificationTask() instances completed.");

            }
            catch (Exception ex)
            {
                Log.Error("SourceFileWrangler.RunEnhancedIdentificationTasks() threw an exception while performing enhanced file type identification : {0}", ex.ToLogMessage());
                throw;
            }
        }

        /// <summary>
        /// Merges one chunk's changed IDs into the shared rollback set under its lock, retrying
        /// TryEnter in LockTimeout steps until it holds the lock; the set ignores repeated IDs.
        /// </summary>
        private void UpdateIdentifiedFiles(IList<int> fileIds)
        {
            bool lockTaken = false;
            TimeSpan timeRemaining = TimeSpan.FromMilliseconds(LockTimeout);
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_identifiedFiles, timeRemaining, ref lockTaken);
                    if (!lockTaken)
                    {
                        continue;
                    }
                    foreach (int fileId in fileIds)
                    {
                        _identifiedFiles.Add(fileId);
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_identifiedFiles);
                }
            }
        }

        /// <summary>
        /// Adds a batch of identified files to the shared status and forwards the status to the
        /// monitor, holding the status lock and then the monitor lock, so only one worker updates
        /// or reports at a time.
        /// </summary>
        private void UpdateRetrievalStatus(int updateCount)
        {
            bool lockTaken = false;
            bool progressLockTaken = false;
            TimeSpan timeRemaining = TimeSpan.FromMilliseconds(LockTimeout);
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_retrievalStatus, timeRemaining, ref lockTaken);
                    if (!lockTaken)
                    {
                        continue;
                    }
                    _retrievalStatus.FilesIdentified += updateCount;
                    // Logs near each thousand: every batch adds at most UpdateCount, so a total
                    // whose remainder by 1000 is below UpdateCount has just reached or crossed a
                    // multiple of 1000, e.g. 1,000 or 1,015. A crossing therefore logs at least
                    // once, and two small batches inside the window can log twice.
                    if (_retrievalStatus.FilesIdentified > 0 && _retrievalStatus.FilesIdentified % 1000 < UpdateCount)
                    {
                        Log.Info("Identified {0:N0} files.", _retrievalStatus.FilesIdentified);
                    }

                    if (_retrievalProgressMonitor != null)
                    {
                        try
                        {
                            // The monitor lock, taken inside the status lock, keeps UpdateStatus
                            // calls from different workers from overlapping.
                            while (!progressLockTaken)
                            {
                                Monitor.TryEnter(_retrievalProgressMonitor, timeRemaining, ref progressLockTaken);
                                if (!progressLockTaken)
                                {
                                    continue;
                                }
                                _retrievalProgressMonitor?.UpdateStatus(_retrievalStatus);
                            }
                        }
                        finally
                        {
                            if (progressLockTaken)
                            {
                                Monitor.Exit(_retrievalProgressMonitor);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_retrievalStatus);
                }
            }
        }

        /// <summary>
        /// Walks a folder depth first: the files of a folder get IDs before any of its subfolders
        /// are visited, so IDs follow pre-order. Each folder whose files were listed is recorded
        /// flat in DirectoryDataByCustodian and nested under its parent through ChildDirectories,
        /// and the node for directoryPath is returned. A cancel anywhere returns null.
        /// </summary>
        private IDirectoryData WalkDirectoryStructure(string directoryPath, string custodian, string fileCopyRoot, uint fileIndexOffset, ICancelToken cancelToken, IDictionary<string, DateTime> filesToExcludeData)
        {
            if (cancelToken != null && cancelToken.RequestCancel)
            {
                DoRetrievalCancellation("SourceFileWrangler.WalkDirectoryStructure(). Cancel requested before walking directory.");
                return null;
            }

            DirectoryData directory = new DirectoryData(directoryPath);
            try
            {
                var di = new DirectoryInfo(directoryPath);

                // Break files out left-to-right, per level.
                foreach (FileInfo fi in di.EnumerateFiles())
                {
                    if (cancelToken != null && cancelToken.RequestCancel)
                    {
                        DoRetrievalCancellation("SourceFileWrangler.WalkDirectoryStructure(). Cancel requested while adding files.");
                        return null;
                    }

                    int fileId = AddAFile(fi, custodian, fileCopyRoot, fileIndexOffset, filesToExcludeData);
                    directory.FileIds.Add(fileId);
                }

                // These counters and the flat list move only after every file in the folder was
                // added; a folder whose file listing throws is not counted.
                _retrievalStatus.DirectoriesVisited++;
                _retrievalResult.FolderCount++;
                _retrievalProgressMonitor?.UpdateStatus(_retrievalStatus);

                if (!_retrievalResult.DirectoryDataByCustodian.ContainsKey(custodian))
                {
                    _retrievalResult.DirectoryDataByCustodian.Add(custodian, new List<IDirectoryData>());
                }
                _retrievalResult.DirectoryDataByCustodian[custodian].Add(directory);
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors become warnings and the folder's node is dropped, but the walk
                // still goes on to its subfolders below.
                var warningMessage =
                    "SourceFileWrangler.WalkDirectoryStructure(). Unable to enumerate files in directory path '" +
                    directoryPath + "' - UnauthorizedAccessException.";
                Log.Warning(warningMessage);
                _retrievalResult.AddWarning(warningMessage);
                directory = null;
            }
            catch (Exception ex)
            {
                var warningMessage = "SourceFileWrangler.WalkDirectoryStructure(). Unable to enumerate files in directory path '" + directoryPath + "'. Exception: " + ex.Message + ".";
                Log.Warning(warningMessage);
                _retrievalResult.AddWarning(warningMessage);
                directory = null;
            }

            try
            {
                // Subfolders are walked even when this folder's own files could not be listed;
                // their files still get IDs and flat entries, but with directory null they are not
                // attached to any parent.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    DoRetrievalCancellation("SourceFileWrangler.WalkDirectoryStructure(). Cancel requested before completing walk of child paths.");
                    return null;
                }

                // Recurse the child directories adding them to the current one.
                foreach (var childDirPath in Directory.EnumerateDirectories(directoryPath))
                {
                    IDirectoryData childDir = WalkDirectoryStructure(childDirPath, custodian, fileCopyRoot, fileIndexOffset, cancelToken, filesToExcludeData);
                    // A child that was cancelled or whose files could not be listed returns null
                    // and is left out of the tree.
                    if (childDir != null)
                    {
                        directory?.ChildDirectories.Add(childDir);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // A failure to list subfolders keeps this folder's files and any children already
                // added, and only adds a warning.
                var warningMessage =
                    "SourceFileWrangler.WalkDirectoryStructure(). Unable to enumerate subdirectories in directory path '" +
                    directoryPath + "' - UnauthorizedAccessException.";
                Log.Warning(warningMessage);
                _retrievalResult.AddWarning(warningMessage);
            }
            catch (Exception ex)
            {
                var warningMessage = "SourceFileWrangler.WalkDirectoryStructure(). Unable to enumerate subdirectories in directory path '" + directoryPath + "'. Exception: " + ex.Message;
                Log.Warning(warningMessage);
                _retrievalResult.AddWarning(warningMessage);
            }

            return directory;
        }

        #endregion Local Methods
    }
}
