using System;
using System.IO;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.Repositories;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.IxvaroInterop
{
    /// <summary>
    /// Class containing methods that are used to determine the location of a document's native file
    /// </summary>
    public class FilePathHelper
    {
        private IDocumentRepository _documentRepository;
        private string _imageDirectory;

        public FilePathHelper(IDocumentRepository documentRepository, string imageDirectory)
        { 
            _documentRepository = documentRepository;
            _imageDirectory = imageDirectory;
        }

        /// <summary>
        /// Builds a path to native document file based on the image directory, doc extension and doc Id.
        /// </summary>
        /// <param name="imageDirectory">Root image directory for a case</param>
        /// <param name="docId">ID of the doc to build the path for</param>
        /// <param name="docExtension">File extension for the document</param>
        /// <returns>Path to the native version of a file</returns>
        public static string BuildNativeFilePath(string imageDirectory, int docId, string docExtension)
        {
            // The ID is zero-padded to eight digits and split into four two-digit parts, so
            // 1234567 with extension "pdf" becomes $EDD\$NativeFiles\01\23\45\67.ntv.pdf under the
            // image directory. An ID above 99999999 yields more than eight digits and the last
            // digits are left out of the path.
            string docIDStr = docId.ToString("00000000");

            // A blank or null extension leaves the file name ending in ".ntv" with no trailing
            // dot.
            docExtension = string.IsNullOrWhiteSpace(docExtension) ? string.Empty : $".{docExtension}";

            return Path.Combine(imageDirectory, 
                                "$EDD",
                                "$NativeFiles",
                                docIDStr.Substring(0, 2), 
                                docIDStr.Substring(2, 2), 
                                docIDStr.Substring(4, 2), 
                                $"{docIDStr.Substring(6, 2)}.ntv{docExtension}");
        }


        /// <summary>
        /// Returns the path to the native file for a given document. 
        /// </summary>
        /// <remarks>
        /// Checks first for a native file path provided by the document repository. If none exists, 
        /// it will build a path using <see cref="FilePathHelper.BuildNativeFilePath" />
        /// </remarks>
        /// <param name="doc"></param>
        public string GetNativeFilePathForDocument(ConcreteIxvaroDocument doc)
        {
            // A path stored by the repository takes precedence; the built path is used only when
            // that value is null or empty.
            var pathInfo = _documentRepository.GetNativeFilePathInfoForDocument(doc.Id);

            if (string.IsNullOrEmpty(pathInfo.NativeFilePath))
            {
                return BuildNativeFilePath(_imageDirectory, doc.Id, doc.DocExt);
            }
            else
            {
                return pathInfo.NativeFilePath;
            }
            
        }


        /// <summary>
        /// Accepts only a non-blank relative path, because record paths are resolved under the
        /// image directory.
        /// </summary>
        public static void ValidateRecordPath(string recordPath)
        {
            if (string.IsNullOrWhiteSpace(recordPath))
            {
                throw new ArgumentException("The RecordPath value cannot be null or empty");
            }

            if (Path.IsPathRooted(recordPath))
            {
                throw new ArgumentException("RecordPath must be relative to the Image directory.");
            }
        }


        /// <summary>
        /// The full-text index root sits under the case's image directory, in the $FTHome folder.
        /// </summary>
        public string GetndexRootDirectory => _imageDirectory.CombinePathSafe("$FTHome");
    }
}
