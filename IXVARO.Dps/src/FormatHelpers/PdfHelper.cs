namespace IXVARO.Dps.FormatHelpers {
    using System;
    using System.IO;
    using System.Text;
    using iTextSharp.text.pdf;

    using VELMELIA.GenUtils.Windows;

    /// <summary>
    /// Utility for dealing with PDF files.
    /// </summary>
    public static class PdfHelper {
        /// <summary>
        /// These texts are compared with iTextSharp exception messages in IsEncryptedException, and
        /// the match is case-insensitive.
        /// </summary>
        private const String BadCerificateMessage = "Bad certificate and key.";
        private const String BadPassMessage = "Bad User Password";
        private const String BadCryptFilterMessage = "/DefaultCryptFilter not found (encryption)";
        private const String UnknownEncryptionMessage = "Unknown encryption type";
        private const String EncryptedFile = "The file is encrypted.";

        #region 'Public' Methods

        /// <summary>
        ///     Opens a PdfReader.
        /// </summary>
        /// <param name="fileName">
        ///     If an empty/null file name is given, the pdf file is taken from buffer if avaialable.
        /// </param>
        /// <param name="buffer">
        ///     Our FileStat buffer. If specified along with fileName, the file is read from buffer with fileName, if a file of same name is needed.
        ///     If we decide not to read the file from buffer in the future, we will consider them as two different files.
        /// </param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static PdfReader OpenPdfReader(String fileName, Byte[] buffer = null, String password = "") {
            // When a buffer is given it always wins over the file name. Long paths go through
            // OpenRead because the path overload cannot open them.
            PdfReader reader;
            if (buffer != null) {
                using (var stream = new MemoryStream(buffer))
                    reader = OpenPdfReader(stream, password);
            } else {
                if (VELMELIA.GenUtils.Windows.FileExtensions.IsLongPath(fileName)) {
                    using (var stream = FileExtensions.OpenRead(fileName, buffer, 8096))
                        reader = OpenPdfReader(stream, password);
                }
                else
                    return OpenPdfReader(fileName, password);
            }
            return reader;
        }

        /// <summary>
        /// A workaround to open a PdfReader from given stream. Limitation: it will not accept zero-length password.
        /// </summary>
        /// <param name="stream">Input stream</param>
        /// <param name="password">Zero length password will through an exception</param>
        /// <returns></returns>
        public static PdfReader OpenPdfReader(Stream stream, String password = "") {
            // An empty password uses the overload without a password, so an empty owner password
            // is never passed as bytes.
            if (String.IsNullOrEmpty(password)) {
                return new PdfReader(stream);
            } else {
                // The password is ASCII-encoded, so any non-ASCII character turns into '?'.
                var pass = Encoding.ASCII.GetBytes(password);
                return new PdfReader(stream, pass);
            }
        }

        /// <summary>
        /// Added due to stat 18490. Reading a PDF file where Linearized version is "0.0". But file is not an encryption file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static PdfReader OpenPdfReader(String fileName, String password = "") {
            if (String.IsNullOrEmpty(password)) {
                return new PdfReader(fileName);
            } else {
                var pass = Encoding.ASCII.GetBytes(password);
                return new PdfReader(fileName, pass);
            }
        }


        /// <summary>
        /// Utility for catching encryption errors.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static Boolean IsEncryptedException(Exception ex) {
            // Treats any BadPdfFormatException, plus the listed messages, as a sign of encryption.
            // All other exceptions count as not encrypted.
            if (ex is BadPdfFormatException)
                return true;

            if (string.Compare(ex.Message, BadCerificateMessage, true) == 0)
                return true;

            if (string.Compare(ex.Message, BadPassMessage, true) == 0)
                return true;

            if (string.Compare(ex.Message, BadCryptFilterMessage, true) == 0)
                return true;

            if (string.Compare(ex.Message, BadCerificateMessage, true) == 0)
                return true;

            if (string.Compare(ex.Message, EncryptedFile, true) == 0)
                return true;

            // This is a prefix match because the message continues with type details.
            if (ex.Message.StartsWith(UnknownEncryptionMessage, System.StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }
        #region Deal with PDFs with embedded portfolios or embedded files


        /// <summary>
        /// The reader opens with an empty password. Closing the reader in finally also releases the
        /// stream.
        /// </summary>
        public static Boolean IsPortfolio(String inputFile, Byte[] buffer = null) {
            PdfReader reader = null;
            try {
                // First test if certain things exist in the file that will be in a portfolio
                reader = new PdfReader(FileExtensions.OpenRead(inputFile, buffer, 8096), Encoding.ASCII.GetBytes(""));
                // The cheaper name tree check runs first. Only if it passes is the Collection
                // dictionary examined.
                return HasEmbeddedFilesInCatalog(reader) && IsPortfolio(reader);
            } finally {
                if (reader != null)
                    reader.Close();
            }
        }

        public static Boolean IsPortfolio(PdfReader reader) {
            PdfDictionary collection = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Collection));
            // A Collection whose /View is a name marks the file as a portfolio. A Collection
            // without a view does not count.
            return collection != null && PdfReader.GetPdfObject(collection.Get(new PdfName("View"))) is PdfName;
        }

        public static Boolean HasEmbeddedFilesInCatalog(PdfReader reader) {
            PdfDictionary names = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names));
            return names != null && (PdfDictionary)PdfReader.GetPdfObject(names.Get(new PdfName("EmbeddedFiles"))) != null;
        }

        // Looks for the attachment annotations in a page. This method is
        // needed for pdf files that have embedded portfolios but no EmbeddedFiles
        // name tree in the catalog.
        public static Boolean HasEmbeddedFilesInPages(PdfReader reader) {
            // Page numbers are 1-based in PdfReader.
            for (var page = 1; page <= reader.NumberOfPages; page++) {
                PdfArray annotations = (PdfArray)PdfReader.GetPdfObject(reader.GetPageN(page).Get(PdfName.Annots));
                if (annotations != null) {
                    foreach (var annotation in annotations.ArrayList) {
                        // The cast assumes that every annotation is a dictionary with a /Subtype,
                        // and an annotation without one throws here.
                        PdfName subtype = (PdfName)PdfReader.GetPdfObject(((PdfDictionary)PdfReader.GetPdfObject(annotation)).Get(PdfName.Subtype));
                        if (subtype.Equals(PdfName.Fileattachment)) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion


        #endregion
    }
}
