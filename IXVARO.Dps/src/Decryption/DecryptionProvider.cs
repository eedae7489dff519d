using System.Collections.Generic;
using IXVARO.Dps.Encryption;
using IXVARO.FileIdentification;

namespace IXVARO.Dps.Decryption
{
    /// <summary>
    /// Picks the decryptor for a document and tries the candidate passwords on it in order; the
    /// first password that opens the document wins.
    /// </summary>
    public class DecryptionProvider : IDecryptionProvider
    {
        /// <summary>
        /// Set here, but nothing in this class reads it.
        /// </summary>
        public EncryptionApis DefaultEncryptionApi { get; set; } = EncryptionApis.Aspose;

        /// <summary>
        /// Null, or empty, means nothing is tried and both Try methods return false. A blank
        /// password is tried only if it appears in the list.
        /// </summary>
        public IEnumerable<string> Passwords { get; set; }

        /// <summary>
        /// Chooses by category, then by the Office application (taken from the detected file type
        /// when the category carries none). Null when no decryptor handles the format.
        /// </summary>
        public IDecryptionFormat GetDecryptionFormat(FileCategory fileCategory, int fileType, OfficeCategory officeCategory)
        {
            // An explicit Word, Excel or PowerPoint category is kept. When fileType matches none
            // of them, None or Unknown stays and falls to the default branch.
            if (officeCategory == OfficeCategory.None || officeCategory == OfficeCategory.Unknown)
            {
                if (fileType.IsWord()) officeCategory = OfficeCategory.Word;
                else if (fileType.IsExcel()) officeCategory = OfficeCategory.Excel;
                else if (fileType.IsPowerPoint()) officeCategory = OfficeCategory.PowerPoint;
            }

            // Every category other than Pdf, OfficeBin and OfficeXml returns null, so callers must
            // handle a null decryptor.
            switch (fileCategory)
            {
                // PDF ignores the Office category entirely.
                case FileCategory.Pdf:
                    return GetDecryptionFormat(Decryptors.PdfDecryptor);
                case FileCategory.OfficeBin:
                    switch (officeCategory)
                    {
                        case OfficeCategory.Word: return GetDecryptionFormat(Decryptors.WordDecryptor);
                        case OfficeCategory.Excel: return GetDecryptionFormat(Decryptors.ExcelDecryptor);
                        case OfficeCategory.PowerPoint: return GetDecryptionFormat(Decryptors.PowerPointDecryptor);
                        // A protected Open XML package is itself a compound file, so it can be
                        // identified as a binary Office file of no known application.
                        default: return GetDecryptionFormat(Decryptors.OpenXmlDecryptor);
                    }
                case FileCategory.OfficeXml:
                    switch (officeCategory)
                    {
                        case OfficeCategory.Word: return GetDecryptionFormat(Decryptors.WordOpenXmlDecryptor);
                        case OfficeCategory.Excel: return GetDecryptionFormat(Decryptors.ExcelOpenXmlDecryptor);
                        case OfficeCategory.PowerPoint: return GetDecryptionFormat(Decryptors.PowerPointOpenXmlDecryptor);
                        // An Open XML file of unknown application still gets the generic package
                        // decryptor.
                        default: return GetDecryptionFormat(Decryptors.OpenXmlDecryptor);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// A new instance is made on every call; nothing is cached or shared.
        /// </summary>
        public IDecryptionFormat GetDecryptionFormat(Decryptors decryptor)
        {
            switch (decryptor)
            {
                case Decryptors.PdfDecryptor: return new PdfDecryptor();
                case Decryptors.WordDecryptor: return new WordDecryptor();
                case Decryptors.ExcelDecryptor: return new ExcelDecryptor();
                case Decryptors.PowerPointDecryptor: return new PowerPointDecryptor();
                case Decryptors.OpenXmlDecryptor: return new OpenXmlDecryptor();
                case Decryptors.WordOpenXmlDecryptor: return new WordOpenXmlDecryptor();
                case Decryptors.ExcelOpenXmlDecryptor: return new ExcelOpenXmlDecryptor();
                case Decryptors.PowerPointOpenXmlDecryptor: return new PowerPointOpenXmlDecryptor();
                default: return null;
            }
        }

        /// <summary>
        /// decryptor must not be null whenever at least one password is listed. Candidates are
        /// tried in list order and stop at the first success.
        /// </summary>
        public bool TryDecryptToFile(IDecryptionFormat decryptor, string inputFile, byte[] inputBuffer, string outputFile, out string password)
        {
            if (Passwords != null)
            {
                foreach (var candidate in Passwords)
                {
                    if (decryptor.TryDecryptToFile(inputFile, inputBuffer, candidate, outputFile))
                    {
                        password = candidate;
                        return true;
                    }
                }
            }
            // Null both when no candidate worked and when no candidates were given.
            password = null;
            return false;
        }

        public bool TryDecryptToBuffer(IDecryptionFormat decryptor, string inputFile, byte[] inputBuffer, out byte[] outputBuffer, out string password)
        {
            if (Passwords != null)
            {
                foreach (var candidate in Passwords)
                {
                    // A failing candidate's buffer is overwritten by the next attempt and set to
                    // null at the end.
                    if (decryptor.TryDecryptToBuffer(inputFile, inputBuffer, candidate, out outputBuffer))
                    {
                        password = candidate;
                        return true;
                    }
                }
            }
            outputBuffer = null;
            password = null;
            return false;
        }
    }
}
