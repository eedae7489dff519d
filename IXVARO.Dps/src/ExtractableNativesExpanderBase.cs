/*
 * Base for expanders that write extracted messages to disk as native files under the temp
 * directory named in the extraction options. Each save method asks GetExtractionPath for the next
 * numbered path, writes the message there and records that path on the document. Failures are
 * logged and added to the document's exceptions instead of being thrown. Paths come from
 * per-instance counters: a random folder name plus a file number that runs from 1 to 1000, after
 * which a new folder starts. When a save rejects illegal characters, the extension is cut at its
 * first invalid character and the save is retried.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Aspose.Email.Mapi;
using VELMELIA.Logging;
using Independentsoft.Msg;

namespace IXVARO.Dps
{
    public abstract class ExtractableNativesExpanderBase : ExpanderBase
    {
        /// <summary>
        /// Random 32-hex-digit folder name, replaced whenever the per-folder file limit is passed.
        /// </summary>
        private string folderNumber;
        /// <summary>
        /// Next file number to hand out in the current folder, from 1 up to MaxFilesPerFolder.
        /// </summary>
        private int fileNumber;
        private const int MaxFilesPerFolder = 1000;

        /// <summary>
        /// Both constructors seed a fresh folder name and counter, so the first path ends in
        /// '0001'.
        /// </summary>
        protected ExtractableNativesExpanderBase(ExpanderBase parentLister) : base(parentLister)
        {
            InitializeFileAndFolderNumbers();
        }

        protected ExtractableNativesExpanderBase() : base()
        {
            InitializeFileAndFolderNumbers();
        }

        /// <summary>
        /// Saves a parsed message to the next extraction path. On success it sets
        /// ExtractedNativeFilePath; otherwise it adds a ListingException to the document and
        /// returns without setting it.
        /// </summary>
        protected void SaveIndependentsoftMessageToDisk(Independentsoft.Msg.Message message, DpsDocument dpsEmail)
        {
            string extractionPath = GetExtractionPath(dpsEmail);
            // An empty path means GetExtractionPath has already logged and recorded the failure.
            if (string.IsNullOrEmpty(extractionPath))
            {
                return;
            }

            var success = false;
            // The loop repeats only after an illegal extension has been trimmed; every other
            // outcome either sets success or returns.
            do
            {
                try
                {
                    message.Save(extractionPath);
                    dpsEmail.ExtractedNativeFilePath = extractionPath;
                    Log.Debug($"... Writing file '{dpsEmail.FullPath}' to disk as '{extractionPath}'.");

                    success = true;
                }
                catch (ArgumentException ex)
                {
                    // For example, a path ending '0007.msg|x', with '|' invalid, has its extension
                    // '.msg|x' cut to '.msg' and is saved again.
                    if (ex.Message.Contains("Illegal characters in path"))
                    {
                        var extension = Path.GetExtension(extractionPath);
                        var extensionWithoutIllegalChars = GetExtensionWithoutIllegalChars(extension);
                        Log.Warning($"The file's extension, '{extension}', contains at least one illegal character. Replacing with '{extensionWithoutIllegalChars}'.");
                        // String.Replace swaps every occurrence of the extension text in the path,
                        // not only the trailing one.
                        extractionPath = extractionPath.Replace(extension, extensionWithoutIllegalChars);
                        continue;
                    }
                    dpsEmail.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'.", ex));
                    Log.Error($"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return;
                }
                catch (Exception ex)
                {
                    dpsEmail.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'.", ex));
                    Log.Error($"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return;
                }
            } while (!success);
        }

        /// <summary>
        /// Same save-and-retry flow as the method above, for a MAPI message object.
        /// </summary>
        protected void SaveMapiMessageToDisk(MapiMessage mapiMessage, DpsDocument dpsEmail)
        {
            string extractionPath = GetExtractionPath(dpsEmail);
            if (string.IsNullOrEmpty(extractionPath))
            {
                return;
            }

            var success = false;
            do
            {
                try
                {
                    mapiMessage.Save(extractionPath);
                    dpsEmail.ExtractedNativeFilePath = extractionPath;
                    Log.Debug($"... Writing file '{dpsEmail.FullPath}' to disk as '{extractionPath}'.");

                    success = true;
                }
                catch (ArgumentException ex)
                {
                    if (ex.Message.Contains("Illegal characters in path"))
                    {
                        var extension = Path.GetExtension(extractionPath);
                        var extensionWithoutIllegalChars = GetExtensionWithoutIllegalChars(extension);
                        Log.Warning($"The file's extension, '{extension}', contains at least one illegal character. Replacing with '{extensionWithoutIllegalChars}'.");
                        extractionPath = extractionPath.Replace(extension, extensionWithoutIllegalChars);
                        continue;
                    }
                    dpsEmail.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'.", ex));
                    Log.Error($"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return;
                }
                catch (Exception ex)
                {
                    dpsEmail.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'.", ex));
                    Log.Error($"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return;
                }
            } while (!success);
        }

        /// <summary>
        /// Writes raw message bytes, or copies the document's working file when no bytes are given.
        /// </summary>
        protected void SaveMessageAsBytesToDisk(byte[] messageBytes, DpsDocument dpsEmail)
        {
            string extractionPath = GetExtractionPath(dpsEmail);
            if (string.IsNullOrEmpty(extractionPath))
            {
                return;
            }

            var success = false;
            do
            {
                try
                {
                    // Null or zero-length bytes fall back to copying WorkingFile; File.Copy
                    // without an overwrite flag throws if the target exists, and that ends in the
                    // general catch.
                    if (messageBytes == null || messageBytes.Length == 0)
                    {
                        File.Copy(dpsEmail.WorkingFile, extractionPath);
                        Log.Debug($"... Copying file from '{dpsEmail.WorkingFile}' to '{extractionPath}'.");

                        success = true;
                    }
                    else
                    {
                        File.WriteAllBytes(extractionPath, messageBytes);
                        Log.Debug($"... Writing file '{dpsEmail.FullPath}' to disk as '{extractionPath}'.");
                        success = true;
                    }
                    // Reached only when the write or copy did not throw.
                    dpsEmail.ExtractedNativeFilePath = extractionPath;
                }
                catch (ArgumentException ex)
                {
                    if (ex.Message.Contains("Illegal characters in path"))
                    {
                        var extension = Path.GetExtension(extractionPath);
                        var extensionWithoutIllegalChars = GetExtensionWithoutIllegalChars(extension);
                        Log.Warning($"The file's extension, '{extension}', contains at least one illegal character. Replacing with '{extensionWithoutIllegalChars}'.");
                        extractionPath = extractionPath.Replace(extension, extensionWithoutIllegalChars);
                        continue;
                    }
                    dpsEmail.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'.", ex));
                    Log.Error($"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return;
                }
                catch (Exception ex)
                {
                    dpsEmail.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'.", ex));
                    Log.Error($"Error saving extracted file '{dpsEmail.FullPath}' as '{extractionPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return;
                }
            } while (!success);
        }

        /// <summary>
        /// Keeps the extension up to its first invalid file-name character; it is called only after
        /// a save rejected the path.
        /// </summary>
        private static string GetExtensionWithoutIllegalChars(string extension)
        {
            return extension.Substring(0, GetIndexOfFirstIllegalCharacter(extension));
        }

        /// <summary>
        /// The GUID 'N' format gives 32 hex digits without hyphens, so each allocation gets a new
        /// folder name.
        /// </summary>
        private static string GetFolderNumber()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Finds the first character that appears in Path.GetInvalidFileNameChars and returns the
        /// index of its first occurrence.
        /// </summary>
        private static int GetIndexOfFirstIllegalCharacter(string filePart)
        {
            var first = filePart.First(c => Path.GetInvalidFileNameChars().Any(i => c == i));
            return filePart.IndexOf(first);
        }

        /// <summary>
        /// Builds the next '&lt;temp dir&gt;\&lt;folder&gt;\&lt;number&gt;&lt;extension&gt;' path
        /// from the document's FullPath, creates the folder if needed and advances the counters. It
        /// returns empty after recording an error if the extension cannot be read.
        /// </summary>
        protected string GetExtractionPath(DpsDocument doc)
        {
            var filePath = doc.FullPath;

            var directoryPath = Path.Combine(this.ExtractDuringAnalysisOptions.ExtractedNativeTempDir, folderNumber);
            var extension = string.Empty;
            var success = false;

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // If Path.GetExtension rejects the path, the first invalid character found is replaced
            // by '_' wherever it occurs, and the lookup is retried until it succeeds.
            do
            {
                try
                {
                    extension = Path.GetExtension(filePath);
                    success = true;
                }
                catch (ArgumentException)
                {
                    var index = GetIndexOfFirstIllegalCharacter(filePath);
                    Log.Debug($"filePath character at index {index} is invalid: '{filePath[index]}'.");
                    filePath = filePath.Replace(filePath[index], '_');
                    Log.Debug($"Updated filePath: '{filePath}'.");
                }
                catch (Exception ex)
                {
                    doc.Exceptions.Add(new ListingException(ExpanderType, $"Error saving extracted file '{doc.FullPath}' as '{directoryPath}'.", ex));

                    Log.Error($"Error saving extracted file '{doc.FullPath}' as '{directoryPath}'." + Environment.NewLine + ex.ToLogMessage());

                    return string.Empty;
                }
            }
            while (!success);

            // D4 pads to four digits: file number 7 with '.msg' gives '0007.msg', and 1000 gives
            // '1000.msg'.
            var fileName = $"{fileNumber:D4}{extension}";

            // The number is used up here, so a save that fails later leaves a gap in the sequence.
            IncrementFileAndFolderNumbers();

            return Path.Combine(directoryPath, fileName);
        }

        /// <summary>
        /// Trace: after the 1000th path, fileNumber becomes 1001, which is over the limit, so a new
        /// folder starts at 1. Each folder therefore holds 0001 to 1000.
        /// </summary>
        private void IncrementFileAndFolderNumbers()
        {
            fileNumber++;
            if (fileNumber <= MaxFilesPerFolder)
            {
                return;
            }

            InitializeFileAndFolderNumbers();
        }

        private void InitializeFileAndFolderNumbers()
        {
            this.folderNumber = GetFolderNumber();
            this.fileNumber = 1;
        }
    }
}
