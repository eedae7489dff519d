/*
 * Moves a document's exported native, text and TIFF files into their case locations, and removes
 * outdated natives. The public methods get the destination from the document or from the path
 * generator. They treat a missing export file as an error only when it is flagged as exported.
 * They hand each actual move to MoveFile, which creates folders, replaces any existing target,
 * sets it read-only and retries not-found errors with growing waits. An HTML native that has an
 * image folder is split into renamed images, a rewritten HTML file and a .dep list of the image
 * names. DeleteOutdatedNativeFile later uses that list to remove the images again.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.FileIdentification;
using IXVARO.IxvaroInterop.Document;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    internal class DirectFileManager : IDirectFileManager
    {
        /// <summary>
        /// Resolves a document's native file path; MoveNativeFile and DeleteOutdatedNativeFile both
        /// use it, so the file moved in is the same path later checked for deletion.
        /// </summary>
        private readonly IIxvaroCasePathGenerator _ixvaroCasePathGenerator;
        /// <summary>
        /// Extension of the list of image names that MoveHtml writes beside an HTML native and
        /// DeleteImages reads to remove those images.
        /// </summary>
        private const string DepExt = ".dep";

        public DirectFileManager(IIxvaroCasePathGenerator ixvaroCasePathGenerator)
        {
            _ixvaroCasePathGenerator = ixvaroCasePathGenerator;
        }

        public void MoveNativeFile(IxvaroExportFile exportFile, ConcreteIxvaroDocument ixvaroDoc)
        {
            var edaId = ixvaroDoc.EdaId.GetValueOrDefault();
            var sourcePath = exportFile.FilePath;
            var destinationPath = _ixvaroCasePathGenerator.GetNativeFilePathForDocument(ixvaroDoc);
            // A missing export file is an error only when it is flagged as exported; a file that
            // was never exported is simply skipped.
            if (!exportFile.FileExists)
            {
                if (exportFile.FileExported)
                {
                    throw new PopulateIxvaroException(
                        $"Failed to move native file from [{exportFile.FilePath}] to [{destinationPath}] for Eda ID {edaId}. Reason: File is missing.");
                }

                return; // file not exported, so nothing to move
            }

            // HTML natives may have an image folder beside them, so they go through MoveHtml,
            // which falls back to a plain MoveFile when there is no such folder.
            if (sourcePath.IsHtmlExtension())
            {
                MoveHtml(edaId, sourcePath, destinationPath);
            }
            else
            {
                MoveFile(edaId, sourcePath, destinationPath);
            }
        }

        private void MoveHtml(int edaId, string exportFilePath, string ixvaroNativePath)
        {
            // Images are looked for in a folder next to the export file, named after the export
            // file name with its extension stripped twice.
            var htmlBaseName = exportFilePath.GetFileNameSafe().StripExtension().StripExtension();
            string htmlImageFolder =
                Path.Combine(exportFilePath.GetDirectoryNameSafe(), htmlBaseName.AddBackslash());
            if (!Directory.Exists(htmlImageFolder))
            {
                MoveFile(edaId, exportFilePath, ixvaroNativePath);
                return;
            }

            var html = File.ReadAllText(exportFilePath);
            var targetFolder = ixvaroNativePath.GetDirectoryNameSafe().AddBackslash();
            var imageList = new System.Text.StringBuilder();
            var metadataFileBaseName = ixvaroNativePath.GetFileNameSafe().StripExtension().StripExtension();

            // For example, with a stripped export name of doc and a stripped native name of 0001,
            // image a.png in doc\ becomes 0001_a.png in the native folder, and each occurrence of
            // doc\a.png in the HTML text is replaced with 0001_a.png.
            foreach (FileInfo di in new DirectoryInfo(htmlImageFolder).GetFiles())
            {
                var imageNameInTarget = metadataFileBaseName + "_" + di.Name;

                MoveFile(edaId, di.FullName, Path.Combine(targetFolder, imageNameInTarget));
                imageList.AppendLine(imageNameInTarget);

                var imageNameInHtml = Path.Combine(htmlBaseName, di.Name);
                html = html.Replace(imageNameInHtml, imageNameInTarget);
            }
            // The image folder is removed only after every image has been moved; then the HTML is
            // written with its rewritten links and the export HTML is deleted.
            Directory.Delete(htmlImageFolder, true);

            WriteTextFile(edaId, ixvaroNativePath, html, flagAsReadonly:true);
            exportFilePath.TryDelete();

            // Holds one image name per line, so DeleteImages can later remove exactly these files.
            var imageListFilePath = Path.Combine(targetFolder, metadataFileBaseName + DepExt);
            WriteTextFile(edaId, imageListFilePath, imageList.ToString(), flagAsReadonly: true);
        }

        private void WriteTextFile(int edaId, string path, string content, bool flagAsReadonly = true)
        {
            // Written files are set read-only, so an existing target is removed first rather than
            // overwritten.
            if (File.Exists(path))
            {
                path.TryDelete();
            }

            File.WriteAllText(path, content);

            if (flagAsReadonly)
            {
                // Failing to set the read-only flag only logs a warning; the written file stays in
                // place.
                try
                {
                    File.SetAttributes(path, FileAttributes.ReadOnly);
                }
                catch (Exception ex)
                {
                    Log.Warning(
                        $"Could not set the document read-only for EdaId {edaId}: {ex.ToLogMessage()}");
                }
            }
        }

        public void MoveTextFile(IxvaroExportTextFile exportFile, ConcreteIxvaroDocument ixvaroDoc)
        {
            var edaId = ixvaroDoc.EdaId.GetValueOrDefault();
            bool insertBom;
            string ixvaroTextPath;

            // A TextSource of "1" selects the OCR text path; any other value, including null,
            // selects the extracted text path.
            if (exportFile.TextSource == "1")
            {
                ixvaroTextPath = ixvaroDoc.Files.OcrText.Path;
                insertBom = false;
            }
            else
            {
                ixvaroTextPath = ixvaroDoc.Files.ExtractedText.Path;
                insertBom = true;
            }

            if (!exportFile.FileExists)
            {
                if (exportFile.FileExported)
                {
                    throw new PopulateIxvaroException(
                        $"Failed to move text file from [{exportFile.FilePath}] to [{ixvaroTextPath}] for Eda ID {edaId}. Reason: File is missing");
                }

                return;
            }

            MoveFile(edaId, exportFile.FilePath, ixvaroTextPath, insertBom);
        }

        public void MoveTiffFile(IxvaroExportTiffFile exportFile, ConcreteIxvaroDocument ixvaroDoc)
        {
            // Nothing is moved without an export file or when the document has no pages; a missing
            // source file is left to MoveFile, which logs a warning and returns instead of
            // throwing.
            if (exportFile != null && ixvaroDoc.Pages.Count > 0)
            {
                var ixvaroTiffPath = ixvaroDoc.Files.TiffFile.Path;
                MoveFile(ixvaroDoc.EdaId.GetValueOrDefault(), exportFile.FilePath, ixvaroTiffPath);
            }
        }

        /// <summary>
        /// Returns false when there is no existing native, or when the new export file has the same
        /// size and extension, e.g. an existing 2048-byte .pdf and a new 2048-byte .pdf. Otherwise
        /// the old native is deleted, along with its listed images for HTML, and true is returned;
        /// delete errors are logged, not thrown.
        /// </summary>
        public bool DeleteOutdatedNativeFile(IxvaroExportDocument exportDoc, ConcreteIxvaroDocument ixvaroDoc)
        {
            var nativeFile = _ixvaroCasePathGenerator.GetNativeFilePathForDocument(ixvaroDoc);

            if (!nativeFile.Exists())
            {
                return false;
            }

            var newNativeFile = exportDoc.NativeFile.FilePath;
            if (newNativeFile.Exists() &&
                nativeFile.GetFileSize() == newNativeFile.GetFileSize() &&
                nativeFile.GetFileExtensionSafe() == newNativeFile.GetFileExtensionSafe())
            {
                return false; // new file already exists and has same file size/extension, so no need to delete the existing file
            }

            try
            {
                nativeFile.TryDelete();

                if (nativeFile.IsHtmlExtension())
                {
                    DeleteImages(nativeFile);
                }
            }
            catch (Exception ex)
            {
                Log.Error(
                    $"Could not delete outdated native file '{nativeFile}' for EdaId {exportDoc.EdaId}: {ex.ToLogMessage()}");
            }

            return true;
        }

        /// <summary>
        /// Builds the .dep path the same way MoveHtml does, from the native name stripped twice. It
        /// deletes each listed image that still exists and then the list itself; without a list
        /// nothing is removed.
        /// </summary>
        private void DeleteImages(string ixvaroNativePath)
        {
            var targetFolder = ixvaroNativePath.GetDirectoryNameSafe();

            var imageListFilePath = Path.Combine(targetFolder,
                ixvaroNativePath.GetFileNameSafe().StripExtension().StripExtension() + DepExt);

            if (!File.Exists(imageListFilePath))
            {
                return;
            }

            foreach (string imageName in File.ReadLines(imageListFilePath))
            {
                var htmlImagePath = Path.Combine(targetFolder, imageName);
                if (File.Exists(htmlImagePath))
                {
                    htmlImagePath.TryDelete();
                }
            }

            imageListFilePath.TryDelete();
        }

        /// <summary>
        /// Recurses up to the nearest existing ancestor and then creates each missing level
        /// top-down. This way each newly created folder whose name starts with $ gets the attribute
        /// change below, not just the last one.
        /// </summary>
        private static void CreateDirectory(string subfolder)
        {
            if (Directory.Exists(subfolder))
            {
                return;
            }

            CreateDirectory(Path.GetDirectoryName(subfolder)); // create the parent directory if it doesn't exist

            DirectoryInfo di = Directory.CreateDirectory(subfolder); // Create the missing directory

            if (di.Name.StartsWith("$"))
            {
                // Unhide the created EDA directory
                di.Attributes ^= FileAttributes.Hidden;
            }
        }

        /// <summary>
        /// The source check, the replacement of the target and the move all sit inside one try, so
        /// each retry re-checks the source; if it has vanished meanwhile, the retry logs a warning
        /// and returns.
        /// </summary>
        private void MoveFile(int edaId, string sourcePath, string destinationPath, bool flagAsReadonly = true, int retries = 0)
        {
            try
            {
                // Check whether the source file exists
                if (!File.Exists(sourcePath))
                {
                    Log.Warning($"Skipping move of file [{sourcePath}] for EdaId {edaId}: Source file does not exist.");
                    return;
                }

                // Delete the target file if it exists
                if (File.Exists(destinationPath))
                {
                    destinationPath.TryDelete();
                }

                CreateDirectory(Path.GetDirectoryName(destinationPath));

                Log.Debug("Moving file for EdaId {0} from {1} to {2}", edaId, sourcePath, destinationPath);
                File.Move(sourcePath, destinationPath);

                if (flagAsReadonly)
                {
                    try
                    {
                        File.SetAttributes(destinationPath, FileAttributes.ReadOnly);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(
                            $"Could not set read-only flag for file [{destinationPath}], EdaId {edaId}: {ex.ToLogMessage()}");
                    }
                }
            }
            catch (Exception exc)
            {
                // Only not-found errors are retried, up to ten times with doubling waits: retry 1
                // waits 200 ms, retry 2 waits 400 ms, up to 102400 ms on retry 10, about 205 s in
                // all. The eleventh failure, like any other exception, is logged and rethrown, and
                // it passes out through the outer catch blocks without being logged again.
                if ((exc is DirectoryNotFoundException || exc is FileNotFoundException) && ++retries <= 10)
                {
                    var milliseconds = 100 * (int)Math.Pow(2, retries);
                    Log.Warning(
                        $"Retry {retries} to move file for EdaId {edaId} from [{sourcePath}] to [{destinationPath}] due to {exc.GetType().Name}. Waiting {milliseconds} ms...");
                    Thread.Sleep(milliseconds);

                    MoveFile(edaId, sourcePath, destinationPath, flagAsReadonly, retries);
                    return;
                }

                Log.Error($"Failed to move file for EdaId {edaId} from [{sourcePath}] to [{destinationPath}]");
                throw;
            }
        }
    }
}
