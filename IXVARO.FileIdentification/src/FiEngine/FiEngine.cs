using System;
using System.IO;
using System.Reflection;
using TalleTia.FileInvestigator;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.FileIdentification.FiEngine
{
    /// <summary>
    /// Wrapper around the FileInvestigator engine.
    /// </summary>
    class FiEngine
    {
        #region Constants

        /// <summary>
        /// A constant used for analys with less stages for a file we are sure is wiped data.
        /// The constant is here for faster filtering, to prevent a flag or other overhead.
        /// </summary>
        private const AnalysisStagesOptions ReducedStages = AnalysisStagesOptions.PreAnalysis | AnalysisStagesOptions.Signature | AnalysisStagesOptions.Template | AnalysisStagesOptions.Extrapolate;

        /// <summary>
        /// The standard stages used in file analysis.
        /// </summary>
        private const AnalysisStagesOptions StandardStages = AnalysisStagesOptions.PreAnalysis | AnalysisStagesOptions.Signature | AnalysisStagesOptions.Directory | AnalysisStagesOptions.Template | AnalysisStagesOptions.Extrapolate;

        /// <summary>
        /// File type number reported by the engine for wiped data.
        /// </summary>
        private const int WipedDataFileType = 0x1007;

        #endregion Constants

        #region Fields

        private readonly Engine _engine;
        private readonly FileTypeDescriptions _fileTypeDescriptions;
        /// <summary>
        /// The key is cached statically, so it is fetched once per process and shared by every
        /// instance.
        /// </summary>
        private static string _licenseKey = "";

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Constructor
        /// </summary>
        public FiEngine()
        {
            _engine = new Engine();
            if (string.IsNullOrEmpty(_licenseKey))
            {
                _licenseKey = GetLicenseKey();
            }
            _engine.Key = _licenseKey;
            _fileTypeDescriptions = new FileTypeDescriptions();

            ConfigureEngine(_engine);
        }

        #endregion Ctor

        /// <summary>
        /// Return the FiEngine FileType ID.
        /// </summary>
        public int FileType { get; private set; }

        /// <summary>
        /// Return the full name for the file type.
        /// </summary>
        public string FileTypeDescription { get; private set; }

        /// <summary>
        /// Test if a file identified to be wiped data
        /// </summary>
        public bool IsWipedData { get; private set; }

        /// <summary>
        /// Return the correct MIME TYPE.
        /// </summary>
        public string MimeType { get; private set; }

        /// <summary>
        /// The confidence level that the results are accurate.
        /// </summary>
        public float Accuracy { get; private set; }

        /// <summary>
        /// Path to the executing assembly.
        /// </summary>
        private static string AssemblyPath { get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); } }

        /// <summary>
        /// Returns all the file categories with extensions.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.Dictionary<int, string> GetAllDescriptions()
        {
            return _fileTypeDescriptions.GetAllDescriptions();
        }

        /// <summary>
        /// Get all extensions in the FI library.
        /// </summary>
        /// <returns>A dictionary with extensions arrays.</returns>
        public System.Collections.Generic.Dictionary<int, string[]> GetAllExtensions()
        {
            return _fileTypeDescriptions.GetAllExtensions();
        }

        /// <summary>
        /// Identifies the file type using the local pinvoke.
        /// </summary>
        /// <param name="filePath">The supplied file path.</param>
        public void IdentifyFileType(string filePath)
        {
            byte[] emptyBuffer = null;
            // The path gets the long path prefix here; the buffer overload passes the name
            // unchanged.
            DoFileIdent(filePath.AddLongPath(), ref emptyBuffer);
        }

        /// <summary>
        /// Identifies the file type using the local pinvoke.
        /// </summary>
        /// <param name="fileName">The supplied file name.</param>
        /// <param name="buffer">File data to inspect by the verifiers</param>
        public void IdentifyFileType(string fileName, ref byte[] buffer)
        {
            DoFileIdent(fileName, ref buffer);
        }

        /// <summary>
        /// Determine the file format from a fi type.
        /// </summary>
        /// <param name="fileType">The file type.</param>
        public void IdentifyFileType(int fileType)
        {
            FileType = fileType;
            var desc = _fileTypeDescriptions.GetDescriptionStruct(fileType);
            FileTypeDescription = desc.DescriptionName;
            MimeType = desc.MimeType;
            IsWipedData = (fileType == WipedDataFileType);
        }

        #region Internal methods

        internal static string GetLicenseKey()
        {
            return "YOUR-FILEINVESTIGATOR-LICENSE-KEY";
        }

        #endregion Internal methods

        #region Private methods

        /// <summary>
        /// Configure file investigator settings and options.
        /// </summary>
        /// <param name="e">FI engine to configure.</param>
        private static void ConfigureEngine(Engine e)
        {
            e.AddDirectories = AddDirectoriesOptions.OFF;
            e.AddChecksumHash = AddChecksumHashOptions.None;
            e.TextFileSearchDepth = 1;
            e.GetDetails = GetDetailsOptions.OFF;
            e.ProcessFlags = ProcessFlagsOptions.Limbo | ProcessFlagsOptions.ExtendedSectionChecks | ProcessFlagsOptions.JustIdentify;
            e.AnalysisStages = StandardStages;
        }

        /// <summary>
        /// Identifies the file type.
        /// </summary>
        /// <param name="filePath">The supplied file path.</param>
        /// <param name="buffer">Bytes from source file</param>
        private void DoFileIdent(string filePath, ref byte[] buffer)
        {
            bool isWipedData = false;
            bool isSecondRun = false;
            ErrorReturnCodes errCode;

            // Runs at most twice: a second pass with ReducedStages happens only when the first
            // pass reports wiped data.
            do
            {
                // ReducedStages leaves out the Directory stage.
                _engine.AnalysisStages = isSecondRun ? ReducedStages : StandardStages;
                errCode = (buffer != null) ? _engine.IdentifyFileNET(filePath, buffer, Convert.ToUInt32(buffer.Length)) 
                                           : _engine.IdentifyFileNET(filePath);
                // Any code other than Success throws, and the properties keep results from the
                // previous call.
                if (errCode != ErrorReturnCodes.Success)
                {
                    throw new FileIdentificationException((int)errCode);
                }

                if (_engine.DescriptionNumber != WipedDataFileType || isSecondRun)
                {
                    break;
                }
                // Run it once again with reduced stages if detected content as wiped data
                isWipedData = true;
                isSecondRun = true;
            } while (true);


            var desc = _fileTypeDescriptions.GetDescriptionStruct(_engine.DescriptionNumber);
            FileType = _engine.DescriptionNumber;
            FileTypeDescription = desc.DescriptionName;
            MimeType = desc.MimeType;
            // IsWipedData reflects the first pass, so it stays true even when the second pass
            // gives another type.
            IsWipedData = isWipedData;
            // For example, Good maps to 0.75; unlisted levels map to 0.
            Accuracy = MapAccuracyLevel(_engine.AccuracyLevel);
        }

        private static float MapAccuracyLevel(AccuracyLevels accuracyLevel)
        {
            switch (accuracyLevel)
            {
                case AccuracyLevels.Extremly:
                    return 0.99f;
                case AccuracyLevels.Highest:
                    return 0.9f;
                case AccuracyLevels.Good:
                    return 0.75f;
                default:
                    return 0.00f;
            }
        }

        #endregion //Private methods
    }
}
