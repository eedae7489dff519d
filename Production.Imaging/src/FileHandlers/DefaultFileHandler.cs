using System;
using System.IO;
using Production.Imaging.Models;

namespace Production.Imaging.FileHandlers
{
    /// <summary>
    /// The default file handler that just copies the source file to the target filename.
    /// </summary>
    internal class DefaultFileHandler : FileHandlerBase, IFileHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultFileHandler"/> class.
        /// </summary>
        /// <param name="options">The options.</param>
        public DefaultFileHandler(FileHandlerOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <exception cref="System.Exception">Invalid Target Directory</exception>
        public void Execute()
        {
            var targetDir = Path.GetDirectoryName(Options.TargetFile);
            // GetDirectoryName gives null or empty for a root path or for a bare file name, and
            // copying would have no folder to go to.
            if (string.IsNullOrWhiteSpace(targetDir))
            {
                throw new Exception("Invalid Target Directory");
            }

            var sourceDir = Path.GetDirectoryName(Options.SourceFile);
            // This is an exact, case-sensitive string match, so the same folder written with
            // different case still leads to a copy.
            if (targetDir.Equals(sourceDir))
            {
                Options.TargetFile = Options.SourceFile;
                // The target is now the source file itself, so it must not be deleted when closed.
                Options.DeleteOnClose = false;
                //Should not need to do any file copying but we do want to make sure the return path is correct. 
                      
            }
            else
            {
                // Any existing target is overwritten, and read-only or other attributes copied
                // from the source are cleared.
                File.Copy(Options.SourceFile, Options.TargetFile, true);
                File.SetAttributes(Options.TargetFile, FileAttributes.Normal);
            }
        }
    }
}
