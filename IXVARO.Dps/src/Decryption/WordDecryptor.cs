/*
 * Detects, decrypts and re-saves Word-family documents with Aspose.Words. The static constructor
 * applies the library license once, before any instance is used. Both decrypt paths open the input
 * through OpenRead, try to load it with the password, rewind the stream, and choose a save format
 * from the extension or the detected format. They then save the unprotected document to a file or
 * a byte array. IsEncrypted and IsSupportedType turn detection errors into false instead of
 * throwing.
 */
using Aspose.Words;
using Aspose.Words.Loading;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using System;
using System.IO;

namespace IXVARO.Dps.Decryption
{
    public class WordDecryptor : DecryptionFormatBase
    {
        static WordDecryptor()
        {
            using (var stream = Util.GetAsposeLicenseStream())
            {
                var license = new License();
                license.SetLicense(stream);
            }
        }

        /// <summary>
        /// The formats in the first group of cases are reported as unencrypted whatever detection
        /// says, and any other format uses the detected encryption flag. An unsupported format
        /// returns false silently; any other error is logged as a warning and also returns false.
        /// </summary>
        public bool IsEncrypted(Stream inputStream)
        {
            var isEncrypted = false;
            try
            {
                var format = FileFormatUtil.DetectFileFormat(inputStream);
                switch (format.LoadFormat)
                {
                    case LoadFormat.FlatOpc:
                    case LoadFormat.Rtf:
                    case LoadFormat.Html:
                    case LoadFormat.Mhtml:
                    case LoadFormat.Odt:
                    case LoadFormat.Unknown:
                        break;
                    default:
                        if (format.IsEncrypted)
                        {
                            isEncrypted = true;
                        }
                        break;
                }
            }
            catch (UnsupportedFileFormatException)
            {
                isEncrypted = false;
            }
            catch (Exception e)
            {
                Log.Warning("Error determining encryption of Word document: " + e);
                isEncrypted = false;
            }
            return isEncrypted;
        }

        protected override bool IsEncrypted(string inputFile, byte[] inputBuffer)
        {
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                return IsEncrypted(stream);
            }
        }

        /// <summary>
        /// The output folder is created up front, but the output file is created only after the
        /// password has opened the document, so a wrong password leaves no file behind. An existing
        /// file at that path is overwritten.
        /// </summary>
        protected override bool DecryptToFile(string inputFile, byte[] inputBuffer, string password, string outputFile)
        {
            var directoryName = Path.GetDirectoryName(outputFile);
            Directory.CreateDirectory(directoryName);
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                if (TryOpenDoc(stream, password , out var doc))
                {
                    using (var fileStream = new FileStream(outputFile, FileMode.Create, FileAccess.ReadWrite))
                    {
                        // Loading the document moved the stream, and format detection has to read
                        // from the start.
                        stream.Seek(0, SeekOrigin.Begin);
                        var saveFormat = GetSaveFormat(inputFile, stream);
                        doc.Save(fileStream, saveFormat);
                    }
                    return true;
                }
            }
            return false;
        }

        protected override bool DecryptToBuffer(string inputFile, byte[] inputBuffer, string password, out byte[] outputBuffer)
        {
            outputBuffer = null;
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                if (TryOpenDoc(stream, password, out var doc))
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        // The rewind here serves the same purpose as in DecryptToFile. The saved
                        // bytes are copied out before the memory stream is disposed.
                        stream.Seek(0, SeekOrigin.Begin);
                        var saveFormat = GetSaveFormat(inputFile, stream);
                        doc.Save(memoryStream, saveFormat);
                        outputBuffer = memoryStream.ToArray();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The extension wins when it is in MsWordVerifier's misidentified list and also names a
        /// SaveFormat member: "a.DOCM" becomes "docm" and, if listed, SaveFormat.Docm. Otherwise
        /// the detected LoadFormat is mapped by name, for example LoadFormat.Docx to
        /// SaveFormat.Docx. When no SaveFormat has that name, the library's own mapping is used.
        /// </summary>
        private static SaveFormat GetSaveFormat(string fileName, Stream inputStream)
        {
            var ext = fileName.GetFileExtensionSafe()?.TrimStart('.').ToLower();
            if (!string.IsNullOrEmpty(ext) && IXVARO.FileIdentification.Verifiers.MsWordVerifier.MisidentifiedExtensions.Contains(ext)
                && Enum.TryParse(ext, true, out SaveFormat saveFormat))
            {
                return saveFormat;
            }
            var format = FileFormatUtil.DetectFileFormat(inputStream);
            if (!Enum.TryParse<SaveFormat>(format.LoadFormat.ToString(), true, out saveFormat))
            {
                saveFormat = FileFormatUtil.LoadFormatToSaveFormat(format.LoadFormat);
            }

            return saveFormat;
        }

        /// <summary>
        /// Any load failure, such as a wrong password or a damaged file, is swallowed and reported
        /// as false, with wordDoc left null.
        /// </summary>
        private bool TryOpenDoc(Stream inputStream, string password, out Document wordDoc)
        {
            wordDoc = null;
            try
            {
                wordDoc = new Document(inputStream, new LoadOptions(password));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any detected format other than Unknown counts as supported, and every exception returns
        /// false.
        /// </summary>
        public bool IsSupportedType(string inputFile, byte[] inputBuffer)
        {
            using (var stream = inputFile.OpenRead(inputBuffer))
            {
                try
                {
                    var format = FileFormatUtil.DetectFileFormat(stream);
                    return format.LoadFormat != LoadFormat.Unknown;
                }
                catch (UnsupportedFileFormatException)
                {
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
