using System.IO;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// This class Gets the image base folder
    /// Creates the Directory for a given document path.
    /// </summary>
    public class FolderManager
    {
        private readonly string _imageDirectory;

        /// <summary>
        /// Constructor, creates folders for a given document.
        /// </summary>
        /// <param name="imageDirectory" />
        public FolderManager(string imageDirectory)
        {
            _imageDirectory = imageDirectory;
        }

        /// <summary>
        /// Gets the image directory.
        /// </summary>
        internal string ImageDirectory
        {
            get
            {
                return _imageDirectory;
            }
        }

        /// <summary>
        /// Creates the Directory for a given document path.
        /// </summary>
        /// <param name="doc">The document we want to create a path for</param>
        public void CreateFoldersForDocument(IxvaroDocument doc)
        {
            // Validation runs before the path is combined, so illegal characters never reach
            // Directory.CreateDirectory.
            FilePathHelper.ValidateRecordPath(doc.RecordPath);
            // RecordPath is taken relative to the image directory; if it is rooted, Path.Combine
            // returns it unchanged.
            CreateFolder(Path.Combine(_imageDirectory, doc.RecordPath));
        }

        private void CreateFolder(string path)
        {
            // CreateDirectory also builds any missing parent folders.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
