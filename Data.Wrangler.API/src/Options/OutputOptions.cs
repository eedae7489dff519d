using System.Collections.Generic;
using System.IO;

using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Options;

namespace Data.Wrangler.API.Options
{
    /// <summary>
    /// One input PST and where its output container (a PST or a zip) is written.
    /// </summary>
    public class OutputOptions : IOutputOptions
    {
        /// <summary>
        /// Nothing is checked here; PstWrangler checks the paths, name and folders before any use.
        /// </summary>
        public OutputOptions(string inputFilePath, string baseOutputPath, PstWranglingOutputTypes outputType)
        {
            InputFilePath   = inputFilePath;
            BaseOutputPath  = baseOutputPath;
            OutputType      = outputType;
            SelectedFolders = new List<IPstFolder>();
        }

        public string BaseOutputPath { get; }

        public string DestinationMailboxName { get; set; }

        /// <summary>
        /// Every output type other than Zip gets ".pst".
        /// </summary>
        public string Extension => OutputType == PstWranglingOutputTypes.Zip ? ".zip" : ".pst";

        public bool Filtered { get; set; }

        public PstWranglingOutputTypes OutputType { get; }

        public string InputFilePath { get; }

        public bool IsDuplicate { get; set; }

        public bool IsTruncated { get; set; }

        public string OutputFileName { get; set; }

        /// <summary>
        /// A null BaseOutputPath gives a path relative to the current directory. A null
        /// OutputFileName gives only the extension, for example ".pst".
        /// </summary>
        public string OutputFilePath => Path.Combine(BaseOutputPath ?? string.Empty, OutputFileNameWithExtension);

        public string OutputFileNameWithExtension => OutputFileName + Extension;

        /// <summary>
        /// Starts empty. The list object cannot be replaced, only filled.
        /// </summary>
        public IList<IPstFolder> SelectedFolders { get; }
    }
}
