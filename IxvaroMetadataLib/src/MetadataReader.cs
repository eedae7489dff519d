/*
 * Picks a metadata reader for a numeric file type and returns the properties it extracts from
 * either a file path or an in-memory byte buffer, and is exposed to COM clients. Each instance
 * builds its own table mapping file-type numbers to reader kinds. Each call hands that table to
 * MetadataReaderFactory, which throws for a number not in the table and otherwise creates a new
 * reader. For file paths, the caller's IxvaroTimeZone is copied onto the reader first when the
 * reader accepts it; for buffers it is not. The constructor fills the table, so it must run before
 * either method.
 */
using IxvaroMetadataLib.Office;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxvaroMetadataLib
{
    /// <summary>
    /// ComVisible with a fixed Guid keeps the COM class identity stable across builds. AutoDual
    /// makes COM clients see an interface generated from the public members in declaration order,
    /// so adding, removing or reordering public members changes that interface for clients already
    /// bound to it.
    /// </summary>
    [ComVisible(true)]
    [Guid("8F3B6583-C5C4-4DDB-B66A-0DD9901E71F6")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class MetadataReader
    {
        /// <summary>
        /// Built once in the constructor and only read afterwards. It belongs to each instance, so
        /// two MetadataReader objects hold separate copies of the same table.
        /// </summary>
        Dictionary<int, DocumentReaderTypes> _documentReaderMap;

        /// <summary>
        /// COM activation needs this public parameterless constructor. The table gets its only
        /// value here.
        /// </summary>
        public MetadataReader()
        {
            // Called on every construction, before the table is built and before this instance can
            // create any reader.
            AssemblyInitializer.Initialize();
            _documentReaderMap = InitializeDocumentReaderMap();
            // Starts as an empty string, not null, so until a caller sets it the value copied to
            // readers is empty.
            IxvaroTimeZone = string.Empty;
        }

        /// <summary>
        /// Read at each GetDocumentPropertiesFromFile call, so a change takes effect on the next
        /// file read. Stream reads never use it.
        /// </summary>
        public string IxvaroTimeZone { get; set; }

        /// <summary>
        /// FileType must be a key of the table, or the factory throws an Exception naming the
        /// number. For example, 216 maps to DOCTYPE_WORD and yields a WordMetadataReader, while 999
        /// throws. flags is passed through unchanged.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromFile(string FileName, int FileType, PropertyFlags flags)
        {
            // A fresh reader is created per call, so the time zone set below does not carry over
            // into other calls or instances.
            IMetadataReader r = MetadataReaderFactory.GetReader(FileType, _documentReaderMap);
            // The cast throws InvalidCastException for a reader that is not an
            // OfficeMetadataReaderBase. The empty catch also swallows anything the TargetTimeZone
            // setter throws, so the read below runs either way.
            try
            {
                ((OfficeMetadataReaderBase)r).TargetTimeZone = IxvaroTimeZone;
            }
            catch
            {
                // If this doesn't work, the original configured time zone will be used
            }
            // This call sits outside the try, so any failure while reading the file reaches the
            // caller.
            return r.GetDocumentPropertiesFromFile(FileName, flags);
        }

        /// <summary>
        /// Uses the same table lookup and unsupported-type exception as the file path, but
        /// IxvaroTimeZone is not assigned to the reader here.
        /// </summary>
        public DocumentProperties GetDocumentPropertiesFromStream(byte[] buffer, int FileType, PropertyFlags flags)
        {
            return MetadataReaderFactory.GetReader(FileType, _documentReaderMap).GetDocumentPropertiesFromStream(buffer, flags);
        }

        /// <summary>
        /// The collection initializer calls Dictionary.Add, so a repeated key throws
        /// ArgumentException in the constructor and no MetadataReader can be created; each number
        /// may appear only once. Several numbers share one reader kind: 216, 1249 and 4216 all map
        /// to DOCTYPE_WORD. WORD and WORD_OPENXML both reach WordMetadataReader in the factory,
        /// whereas for the POWERPOINT pair the kind is passed on to PowerPointMetadataReader.
        /// </summary>
        private Dictionary<int, DocumentReaderTypes> InitializeDocumentReaderMap()
        {
            // This dictionary maps known file types to supported document reader types. If the file
            //  type doesn't exist in this list, it's considered unsupported, and no metadata can be gathered
            return new Dictionary<int, DocumentReaderTypes>
            {
                // Word
                { 216, DocumentReaderTypes.DOCTYPE_WORD }, // .doc
                { 217, DocumentReaderTypes.DOCTYPE_WORD }, // .dot
                { 229, DocumentReaderTypes.DOCTYPE_WORD }, // .dotm
                { 1249, DocumentReaderTypes.DOCTYPE_WORD }, // .doc
                { 1760, DocumentReaderTypes.DOCTYPE_WORD }, // .docm
                { 1761, DocumentReaderTypes.DOCTYPE_WORD }, // docx
                { 2208, DocumentReaderTypes.DOCTYPE_WORD }, // .docx
                { 2738, DocumentReaderTypes.DOCTYPE_WORD }, // .dotx
                { 2763, DocumentReaderTypes.DOCTYPE_WORD }, // .docm
                { 4216, DocumentReaderTypes.DOCTYPE_WORD }, // .doc
                { 4217, DocumentReaderTypes.DOCTYPE_WORD }, // .dot
                { 4218, DocumentReaderTypes.DOCTYPE_WORD }, // .dotm
                { 2500, DocumentReaderTypes.DOCTYPE_WORD_OPENXML }, // .doc
                { 269, DocumentReaderTypes.DOCTYPE_WORD }, // .rtf
                { 1756, DocumentReaderTypes.DOCTYPE_WORD }, // .rtf
                { 3299, DocumentReaderTypes.DOCTYPE_WORD }, // .rtf

                // Excel
                { 111, DocumentReaderTypes.DOCTYPE_EXCEL }, // .xlt
                { 274, DocumentReaderTypes.DOCTYPE_EXCEL }, // .xls
                { 1248, DocumentReaderTypes.DOCTYPE_EXCEL }, // .xls
                { 1766, DocumentReaderTypes.DOCTYPE_EXCEL }, // .xlsm
                { 2207, DocumentReaderTypes.DOCTYPE_EXCEL }, // .xlsm
                { 2209, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xlsx
                { 2626, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xlsx
                { 4219, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xlt
                { 4220, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xltm
                { 4221, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xltx
                { 4947, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xlsx
                { 2498, DocumentReaderTypes.DOCTYPE_EXCEL_OPENXML }, // .xlt

                // Powerpoint
                { 164, DocumentReaderTypes.DOCTYPE_POWERPOINT }, // ppt
                { 718, DocumentReaderTypes.DOCTYPE_POWERPOINT }, // potm
                { 1758, DocumentReaderTypes.DOCTYPE_POWERPOINT }, // .ppt
                { 4222, DocumentReaderTypes.DOCTYPE_POWERPOINT }, // .pot
                { 4225, DocumentReaderTypes.DOCTYPE_POWERPOINT }, // .pps
                { 2210, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .pp
                { 2496, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .ppt
                { 4223, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .ppt
                { 4224, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .pps
                { 4946, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .pptx
                { 4948, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .pptx
                { 4949, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .potx
                { 4950, DocumentReaderTypes.DOCTYPE_POWERPOINT_OPENXML }, // .ppsx

                // Project
                { 348, DocumentReaderTypes.DOCTYPE_PROJECT }, // .mpp
                { 1253, DocumentReaderTypes.DOCTYPE_PROJECT }, // .mpp

                // Visio
                { 1130, DocumentReaderTypes.DOCTYPE_VISIO }, // .vsd
                { 1132, DocumentReaderTypes.DOCTYPE_VISIO }, // .vss
                { 1133, DocumentReaderTypes.DOCTYPE_VISIO }, // .vst
                { 4551, DocumentReaderTypes.DOCTYPE_VISIO }, // .vsd

                // PDF
                { 258, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 1331, DocumentReaderTypes.DOCTYPE_PDF }, // PDF
                { 4062, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4063, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4064, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4065, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4516, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4517, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4521, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4522, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4523, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4524, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4572, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4573, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4574, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4575, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4576, DocumentReaderTypes.DOCTYPE_PDF }, // .pdf
                { 4577, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4578, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4579, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4580, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4581, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4582, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4583, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4584, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4585, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4586, DocumentReaderTypes.DOCTYPE_PDF }, // .pdfs
                { 4676, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdf,
                { 4677, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdf,
                { 4678, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdf,
                { 4679, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4680, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdf,
                { 4681, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4682, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4683, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4684, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4685, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4686, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 4687, DocumentReaderTypes.DOCTYPE_PDF }, // .Pdfs,
                { 65536, DocumentReaderTypes.DOCTYPE_PDF }, // PDF

                // JPEGS
                { 173, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpeg
                { 185, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpeg
                { 509, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpg
                { 1294, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpeg
                { 1332, DocumentReaderTypes.DOCTYPE_JPEG }, // JPEG
                { 1660, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpg
                { 1733, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpeg
                { 2921, DocumentReaderTypes.DOCTYPE_JPEG }, // .jpeg

                // TIFFS
                { 146, DocumentReaderTypes.DOCTYPE_TIFF }, // .tif
                { 298, DocumentReaderTypes.DOCTYPE_TIFF }, // .tiff
                { 321, DocumentReaderTypes.DOCTYPE_TIFF }, // .tif
                { 2929, DocumentReaderTypes.DOCTYPE_TIFF }, // .tiff
            };
        }
    }
}
