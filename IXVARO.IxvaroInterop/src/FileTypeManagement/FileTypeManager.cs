/*
 * Keeps an in-memory map from file-type id to FileType, loaded through FileTypeLookupReader during
 * construction, and launches the external File Type Manager tool against the same connection
 * string. A failed load does not throw. The exception is stored, the map stays null, IsWorking and
 * Error report that state, and both lookups return null. _isInitialized is set after the first
 * attempt whether or not it succeeded, so later reads do not retry a failed load.
 */
using System;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using IXVARO.IxvaroInterop.TimeZones;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.SharedProperties;

namespace IXVARO.IxvaroInterop.FileTypeManagement
{
    public class FileTypeManager
    {
        public static readonly char[] ExtensionSeparator = {':'};
        private const int SuccessExitCode = 0;
        /// <summary>
        /// The tool's exit code that RunProcess treats like success, so a cancelled run raises no
        /// exception.
        /// </summary>
        private const int CancelExitCode = 7000;
        private readonly FileTypeLookupReader _fileTypeReader;
        private IDictionary<int, FileType> _fileTypeLookup;
        private readonly string _connectionString;

        internal FileTypeManager(FileTypeLookupReader fileTypeReader, string connectionString)
        {
            _fileTypeReader = fileTypeReader ?? throw new ArgumentNullException(nameof(fileTypeReader));
            _connectionString = connectionString;

            // Loading in the constructor means a bad database shows up as IsWorking being false
            // right after construction, not as a thrown exception.
            InitializeLookup();
        }

        #region Public Methods

        public void RunFtmTool()
        {
            var fileName = GetIxvaroFtmExePath();
            // The whole argument is wrapped in one pair of double quotes, and the connection
            // string is appended after a fixed SQLOLEDB provider prefix.
            var arguments = $"\"/ui /configInfo=Provider=SQLOLEDB.1;{_connectionString}\"";

            RunProcess(fileName, arguments);
        }

        #endregion Public Methods

        private static void RunProcess(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Normal,
                Arguments = arguments,
                RedirectStandardError = true
            };

            var process = new Process {StartInfo = startInfo};
            process.Start();
            // Stderr is read to its end before the wait, so output larger than the pipe buffer
            // cannot keep the tool from exiting.
            var errorMessage = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode == SuccessExitCode || process.ExitCode == CancelExitCode)
            {
                return;
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = "No error specified";
            }

            // Any exit code other than success or cancel throws, carrying the tool's stderr text,
            // or a fixed placeholder when the tool wrote nothing.
            throw new Exception(errorMessage);
        }

        private static string GetIxvaroFtmExePath()
        {
            var path = Paths.IxvaroFtmExeFile;
            // Checking first raises a FileNotFoundException that names the missing path before any
            // process start is attempted.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Could not find IXVARO File Type Manager executable at [" + path + "]");
            }

            return path;
        }

        #region Private Variables

        private bool _isInitialized;

        /// <summary>
        /// Loads only when no attempt has been made yet. Because the constructor already loads,
        /// this normally just returns the stored map, which is null after a failure.
        /// </summary>
        private IDictionary<int, FileType> FileTypeLookup
        {
            get
            {
                if (!_isInitialized)
                {
                    InitializeLookup();
                }

                return _fileTypeLookup;
            }
        }

        #endregion Private Variables

        private void InitializeLookup()
        {
            try
            {
                // A failure from the reader or from building the dictionary is caught below and
                // recorded instead of propagating.
                _fileTypeLookup = _fileTypeReader.GetFileTypeData().ToDictionary();
            }
            catch (Exception ex)
            {
                _error = ex;
                _fileTypeLookup = null;
            }

            _isInitialized = true;
        }

        #region Public Properties

        public bool IsWorking => FileTypeLookup != null;

        private Exception _error;

        /// <summary>
        /// Returns null whenever the map loaded, so the stored exception is exposed only while the
        /// manager is not working.
        /// </summary>
        public Exception Error
        {
            get
            {
                if (IsWorking)
                {
                    return null;
                }

                return _error;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public string GetSourceAppForType(int fileTypeId)
        {
            if (!IsWorking)
            {
                return null;
            }

            // An unknown id returns null just as a failed load does, so callers must check
            // IsWorking to tell the two cases apart.
            return FileTypeLookup.TryGetValue(fileTypeId, out var fileType) ? fileType.AppName : null;
        }

        public FileType GetFileTypeForId(int fileTypeId)
        {
            if (!IsWorking)
            {
                return null;
            }

            return FileTypeLookup.TryGetValue(fileTypeId, out var fileType) ? fileType : null;
        }
        #endregion Public Methods

        public string FileTypeDatabase => _fileTypeReader.FileTypeManagmentDatabase;
    }
}
