using Production.Imaging.Common.Enums;
using Production.Imaging.Common.EventArguments;
using Production.Imaging.Common.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Production.Imaging.Common.Models
{
    /// <summary>
    /// Settings for one OCR run over one or more source files.
    /// </summary>
    public class OcrOptions
    {
        [JsonIgnore]
        public Action<OcrProcessingEventArgs> ImageProcessingProgress { get; set; }

        [JsonProperty]
        public IEnumerable<Languages> Language { get; private set; }

        [JsonProperty]
        public IEnumerable<string> SourceFiles { get; private set; }

        [JsonProperty]
        public string TargetDirectory { get; private set; }

        [JsonProperty]
        public TargetFileTypes TargetFileType { get; private set; }

        [JsonProperty]
        public int MaxThreads { get; private set; }

        [JsonProperty]
        public OcrPreprocessingOptions PreprocessingOptions { get; set; }

        internal CancellationToken CancelToken { get; set; }

        /// <summary>
        /// If wanted, provide a target filename without extension.
        /// Used for fallback as well on when target file type is Tiff.
        /// </summary>
        [JsonProperty]
        public string TargetFileName { get; private set; }

        private OcrOptions()
        {
            
        }

        /// <summary>
        /// Initializes a new instance of OCR Processing Options
        /// </summary>
        /// <param name="sourceFile">Source filename</param>
        /// <param name="targetDirectory">output directory</param>
        /// <param name="targetFileType">target file type</param>
        /// <param name="languages">if wanted</param>
        public OcrOptions(string sourceFile, string targetDirectory, TargetFileTypes targetFileType = TargetFileTypes.Pdf,
                          IEnumerable<Languages> languages = null) : this(new[] { sourceFile }, targetDirectory, null, targetFileType, languages)
        {
        }

        /// <summary>
        /// Initializes a new instance of OCR Processing Options
        /// </summary>
        /// <param name="sourceFile">Source filename</param>
        /// <param name="targetDirectory">output directory</param>
        /// <param name="targetFileType">target file type</param>
        /// <param name="languages">if wanted</param>
        /// <param name="targetFile">filename without extension</param>
        public OcrOptions(string sourceFile, string targetDirectory, string targetFile, TargetFileTypes targetFileType = TargetFileTypes.Pdf,
                          IEnumerable<Languages> languages = null) : this(new[] { sourceFile }, targetDirectory, targetFile, targetFileType, languages)
        {
        }

        /// <summary>
        /// Initializes a new instance of OCR Processing Options
        /// </summary>
        /// <param name="sourceFiles">Source files</param>
        /// <param name="targetDirectory">output directory</param>
        /// <param name="targetFileName">output filename, if proceess results in mutiple files, failover is accomplished by adding sequencenumbers</param>
        /// <param name="targetFileType">target file type</param>
        /// <param name="languages">language if any</param>
        public OcrOptions(IEnumerable<string> sourceFiles, string targetDirectory, string targetFileName,
                          TargetFileTypes targetFileType = TargetFileTypes.Pdf, IEnumerable<Languages> languages = null)
        {
            // Blank or whitespace entries are dropped here; a null sequence throws.
            SourceFiles = new List<string>(sourceFiles.Where(s => !string.IsNullOrWhiteSpace(s)));
            TargetDirectory = targetDirectory;
            Language = languages;
            TargetFileType = targetFileType;
            TargetFileName = targetFileName;
            // Defaults to the machine's physical core count as the thread limit.
            MaxThreads = SystemHelpers.GetNumberOfCores();
        }

        /// <summary>
        /// Checks inputs before a run and creates the target directory if missing.
        /// </summary>
        public void ValidateProperties()
        {
            // OCR output can't be Tif; Pdf is the default.
            if (TargetFileType == TargetFileTypes.Tif)
                throw new ArgumentException("Unsupported Target File type Tiff");

            if (!SourceFiles.Any())
                throw new ArgumentException("Source file cannot be empty");

            if (string.IsNullOrWhiteSpace(TargetDirectory))
                throw new ArgumentNullException(nameof(TargetDirectory));

            // None means no language, so mixing it with real languages is refused; a null list is
            // allowed.
            if (Language != null && Language.Count() > 1 && Language.Contains(Languages.None))
                throw new Exception("Cannot combine Language.None with additional languages");

            if (!Directory.Exists(TargetDirectory))
                Directory.CreateDirectory(TargetDirectory);

            // Every source must exist; the first missing one throws with its path.
            foreach (var s in SourceFiles)
            {
                if (!File.Exists(s))
                    throw new FileNotFoundException(s);
            }
        }

    }
}
