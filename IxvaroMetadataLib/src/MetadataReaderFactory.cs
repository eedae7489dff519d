using IxvaroMetadataLib.Office;
using IxvaroMetadataLib.Pdf;
using System;
using System.Collections.Generic;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// Creates a new reader on every call; nothing is cached or shared between calls.
    /// </summary>
    internal class MetadataReaderFactory
    {
        // This function returns the appropriate metadata reader implementation to use for a given file type.
        internal static IMetadataReader GetReader(int FileType, Dictionary<int, DocumentReaderTypes> readerMap)
        {
            // A reader kind found in the map but with no branch below, such as DOCTYPE_UNKNOWN,
            // leaves this null, and null is returned.
            IMetadataReader rv = null;
            DocumentReaderTypes readerType = DocumentReaderTypes.DOCTYPE_UNKNOWN;

            // Get the reader type from the map given the provided file type
            if(!readerMap.TryGetValue(FileType, out readerType))
            {
                // If the type isn't found in the map, the file type is unsupported
                throw new Exception(string.Format("Unsupported file type: {0}", FileType.ToString()));
            }

            // Use the reader type to determine the corresponding document reader
            if (readerType == DocumentReaderTypes.DOCTYPE_EXCEL || readerType == DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML) // Excel
            {
                rv = new ExcelMetadataReader();
            }
            else if (readerType == DocumentReaderTypes.DOCTYPE_JPEG || readerType == DocumentReaderTypes.DOCTYPE_TIFF) // Jpg and Tiff
            {
                // JPEG and TIFF share one EXIF-based reader.
                rv = new ExifMetadataReader();
            }
            else if (readerType == DocumentReaderTypes.DOCTYPE_PDF) // PDF
            {
                rv = new PdfMetadataReader();
            }
            else if (readerType == DocumentReaderTypes.DOCTYPE_POWERPOINT || readerType == DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML) // PPT
            {
                // Only the PowerPoint reader is told which kind was mapped, which separates binary
                // from OpenXML. The Excel and Word readers get no such hint.
                rv = new PowerPointMetadataReader(readerType);
            }
            else if (readerType == DocumentReaderTypes.DOCTYPE_PROJECT) // MPP
            {
                rv = new ProjectMetadataReader();
            }
            else if (readerType == DocumentReaderTypes.DOCTYPE_VISIO) // VSD
            {
                rv = new VisioMetadataReader();
            }
            else if (readerType == DocumentReaderTypes.DOCTYPE_WORD || readerType == DocumentReaderTypes.DOCTYPE_WORD_OPENXML) // Word
            {
                rv = new WordMetadataReader();
            }

            return rv;
        }
    }
}
