/*
 * Gathers everything for one production run: source files, target options, optional header/footer,
 * watermark and annotation provider, plus internal run state. The shared private constructor
 * creates the result holder and working file list; ValidateProperties checks sources and delegates
 * to TargetFileOptions.ValidateProperties, which can create the target directory and fill in a
 * default resolution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Production.Imaging.Common.Enums;
using Production.Imaging.Common.EventArguments;
using Production.Imaging.Common.Providers;
using Production.Imaging.Common.Results;
using Production.Imaging.Common.Serializers;
using Newtonsoft.Json;

namespace Production.Imaging.Common.Models
{
    public class ProductionOptions
    {
        /// <summary>
        /// A public field, not a property; JsonIgnore keeps the callback out of serialized output.
        /// </summary>
        [JsonIgnore]
        public Action<ProductionEventArgs> OnFileProductionProgress;

        /// <summary>
        /// Initializes a new instance of the ProductionOptions class
        /// </summary>
        /// <param name="sourceFile">Source file to consume</param>
        /// <param name="targetFileOptions">Options for produced file.</param>
        /// <param name="annotationDataProvider"></param>
        public ProductionOptions(string sourceFile, TargetFileOptions targetFileOptions,
                     IAnnotationDataProvider annotationDataProvider = null):this(targetFileOptions)
        {
            // SourceFiles is getter-only, so only constructors can set it; a null sourceFile still
            // yields a one-element array and fails later in ValidateProperties.
            SourceFiles = new []{ sourceFile };
            AnnotationDataProvider = annotationDataProvider;
        }

        public ProductionOptions(string[] sourceFiles, TargetFileOptions targetFileOptions,
                    IAnnotationDataProvider annotationDataProvider = null) : this(targetFileOptions)
        {
            // The caller's array is stored by reference, so later changes to it show through here.
            SourceFiles = sourceFiles;
            AnnotationDataProvider = annotationDataProvider;
        }

        private ProductionOptions(TargetFileOptions targetFileOptions)
        {
            // Every instance starts with an empty working file list and a fresh ProducedResults,
            // so these getter-only members are never null.
            WorkingFilePaths = new List<WorkingFileItem>();
            TargetFileOptions = targetFileOptions;
            ProductionResults = new ProducedResults();
        }

        internal IAnnotationDataProvider AnnotationDataProvider { get; }

        internal CancellationToken CancelToken { get; set; }

        internal ProducedResults ProductionResults { get; }

        internal IList<WorkingFileItem> WorkingFilePaths { get; }

        /// <summary>
        /// Header/Footer object
        /// </summary>
        [JsonProperty]
        public HeaderFooterOptions HeaderFooter { get; set; }

        /// <summary>
        /// The source file to convert
        /// </summary>
        [JsonProperty]
        public string[] SourceFiles { get; }
        
        /// <summary>
        /// The target file options object
        /// </summary>
        [JsonProperty]
        public TargetFileOptions TargetFileOptions { get; }

        /// <summary>
        /// Watermark text, if any
        /// </summary>
        [JsonProperty]
        public string WatermarkText { get; set; }

        /// <summary>
        /// Checks run in order and the first failure throws: missing sources, missing target
        /// options, target validation, which may already create the directory, then each source
        /// file's existence.
        /// </summary>
        internal void ValidateProperties()
        {
            if (SourceFiles == null || SourceFiles.Length == 0)
                throw new Exception("Source files cannot be null or empty");

            if (TargetFileOptions == null)
                throw new ArgumentNullException("TargetFileOptions");

            TargetFileOptions.ValidateProperties();
            
            foreach(var files in SourceFiles)
            {
                // A null or blank entry makes File.Exists return false, so it surfaces as
                // FileNotFoundException.
                if (!File.Exists(files))
                    throw new FileNotFoundException(files);
            }
        }
    }
}
