/*
 * Static helpers over iTextSharp for inspecting PDFs. The OpenPdfReader overloads build a reader
 * from a path, a long path, an in-memory buffer or a stream, and pass a password only when one is
 * given. IsPortfolio opens a reader, requires embedded files in the catalog name tree, then looks
 * for collection markers, and closes the reader on every path. HasEmbeddedFilesInPages scans page
 * annotations instead, and IsEncryptedException classifies exceptions as encryption failures by
 * type or message.
 */
using VELMELIA.GenUtils.Windows;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Text;

using itex = iTextSharp.text.pdf;

namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    static class PdfHelper
    {
        #region Constants
        /// <summary>
        /// IsEncryptedException matches these against Exception.Message, ignoring case; all but the
        /// last must equal the whole message.
        /// </summary>
        private const string BadCerificateMessage = "Bad certificate and key.";
        private const string BadCryptFilterMessage = "/DefaultCryptFilter not found (encryption)";
        private const string BadPassMessage = "Bad User Password";
        private const string UnknownEncryptionMessage = "Unknown encryption type";
        #endregion

        #region Public methods
        public static bool HasEmbeddedFilesInCatalog(itex.PdfReader reader)
        {
            // GetPdfObject resolves indirect references, so a missing /Names entry or a missing
            // /EmbeddedFiles subtree gives null, and the method returns false.
            PdfDictionary names = (PdfDictionary) PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Names));
            return names != null && (PdfDictionary)PdfReader.GetPdfObject(names.Get(new PdfName("EmbeddedFiles"))) != null;
        }

        public static bool HasEmbeddedFilesInPages(itex.PdfReader reader)
        {
            // Page numbers in iText start at one, so the loop runs from 1 through NumberOfPages
            // inclusive.
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                PdfArray annots = (PdfArray)PdfReader.GetPdfObject(reader.GetPageN(i).Get(PdfName.Annots));
                if (annots != null)
                {
                    foreach (object a in annots.ArrayList)
                    {
                        PdfDictionary annotationObj = (PdfDictionary)PdfReader.GetPdfObject((PdfObject)a);
                        PdfName type = (PdfName)PdfReader.GetPdfObject(annotationObj.Get(PdfName.Subtype));
                        // The first file-attachment annotation on any page is enough, and the
                        // remaining pages are not read.
                        if (type.Equals(PdfName.Fileattachment))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any BadPdfFormatException counts, whatever its message. Other exceptions count when
        /// their message equals one of the constants, ignoring case, or starts with the
        /// unknown-encryption text, so a message such as 'Unknown encryption type R = 5' also
        /// returns true.
        /// </summary>
        public static bool IsEncryptedException(Exception ex)
        {
            if (ex is itex.BadPdfFormatException)
            {
                return true;
            }

            if (string.Compare(ex.Message, BadCerificateMessage, true) == 0)
            {
                return true;
            }

            if (string.Compare(ex.Message, BadPassMessage, true) == 0)
            {
                return true;
            }

            if (string.Compare(ex.Message, BadCryptFilterMessage, true) == 0)
            {
                return true;
            }

            if (string.Compare(ex.Message, BadCerificateMessage, true) == 0)
            {
                return true;
            }

            if (ex.Message.StartsWith(UnknownEncryptionMessage, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Opens the PDF from the buffer when one is given, otherwise from the path, with an empty
        /// owner password. A file without embedded files in the catalog is rejected before the
        /// collection check. Exceptions reach the caller, and the finally block closes the reader
        /// even when a check throws.
        /// </summary>
        public static bool IsPortfolio(string inputFile, byte[] buffer = null)
        {
            itex.PdfReader reader = null;
            try
            {
                using (Stream stream = inputFile.OpenRead(buffer))
                {
                    reader = new itex.PdfReader(stream, Encoding.ASCII.GetBytes(""));
                }
                if (HasEmbeddedFilesInCatalog(reader))
                {
                    return IsPortfolio(reader);
                }

                return false;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
                
        public static itex.PdfReader OpenPdfReader(string fileName, byte[] buffer = null, string password = "")
        {
            itex.PdfReader reader;

            // A non-null buffer takes priority, and the file name is then not opened.
            if (buffer == null)
            {
                //file size doesn't matter for reading, we'll only have problems when reading in very large files
                if (fileName.IsLongPath())
                {
                    using (Stream stream = fileName.OpenRead())
                    {
                        reader = OpenPdfReader(stream, password);
                    }
                }
                else
                {
                    // Short paths go to the overload that takes a path and a password, so iText
                    // opens the file itself.
                    return (OpenPdfReader(fileName, password));
                }
            }
            else
            {
                using (MemoryStream stream = new MemoryStream(buffer))
                {
                    reader = OpenPdfReader(stream, password);
                }
            }
            return (reader);
        }

        public static itex.PdfReader OpenPdfReader(Stream stream, string password = "")
        {
            // A null or empty password uses the constructor without a password. Otherwise the
            // password is ASCII-encoded, so non-ASCII characters become '?'.
            if (string.IsNullOrEmpty(password))
            {
                return (new itex.PdfReader(stream));
            }
            byte[] passwordBytes = Encoding.ASCII.GetBytes(password);
            return (new itex.PdfReader(stream, passwordBytes));
        }

        public static itex.PdfReader OpenPdfReader(string fileName, string password = "")
        {
            if (string.IsNullOrEmpty(password))
            {
                return (new itex.PdfReader(fileName));
            }
            byte[] passwordBytes = Encoding.ASCII.GetBytes(password);
            return (new itex.PdfReader(fileName, passwordBytes));
        }


        #endregion

        #region Helper methods
        /// <summary>
        /// Determine if the reader represents a portfolio.
        /// See http://pdfbox.cvs.sourceforge.net/pdfbox/pdfbox/src/main/java/org/apache/pdfbox/pdmodel/PDDocumentCatalog.java?view=markup
        /// And http://itext.ugent.be/library/api/com/lowagie/text/pdf/PdfReader.html#getCatalog()
        /// </summary>
        /// <param name="reader">Input pdf reader.</param>
        /// <returns>Boolean to indicate that the portfolio markers were found.</returns>
        public static bool IsPortfolio(iTextSharp.text.pdf.PdfReader reader)
        {
            // This holds the catalog's /Collection dictionary, not the catalog itself; a PDF
            // without one is not a portfolio.
            PdfDictionary catalog = (PdfDictionary)PdfReader.GetPdfObject(reader.Catalog.Get(PdfName.Collection));
            if (catalog != null)
            {
                PdfName view = PdfReader.GetPdfObject(catalog.Get(new PdfName("View"))) as PdfName;
                PdfString initialDoc = PdfReader.GetPdfObject(catalog.Get(new PdfName("D"))) as PdfString;
                PdfDictionary schema = PdfReader.GetPdfObject(catalog.Get(new PdfName("Schema"))) as PdfDictionary;
                // The 'as' casts make an entry of the wrong type count as absent, and any one of
                // /View, /D or /Schema is enough.
                return (view != null || initialDoc != null || schema != null);
            }
            return false;
        }

        #endregion
    }
}
