/*
 * Makes a hidden Excel workbook visible again by rewriting the file in place. TryUnhideWorkbook
 * checks the container type. A zip archive goes to the Open XML path, which edits the visibility
 * attribute of the first workbookView in xl\workbook.xml. An OLE structured storage goes to the
 * BIFF path, which walks the records of the Workbook or Book stream to the first WINDOW1 record
 * and clears the low bit of the byte at offset 8 of its data. Both paths return true when the
 * workbook was found and is already visible or has been made visible, and they write the file only
 * when something changed.
 */
using Independentsoft.IO.StructuredStorage;
using System;
using System.IO;
using System.Text;
using System.Xml;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps.Archive;
using AGZip = Chilkat.Zip;

namespace IXVARO.Dps.FormatHelpers
{
    public static class ExcelHelper
    {
        #region API

        /// <summary>
        /// Returns false for a file that is neither a zip nor a structured storage, and turns any
        /// exception from either path into false.
        /// </summary>
        public static bool TryUnhideWorkbook(string fileName)
        {
            try
            {
                if (ZipHelper.IsZip(fileName))
                {
                    return UnhideExcelOpenXmlWorkbook(fileName);
                }
                if (OleHelper.IsStructuredStorage(fileName))
                {
                    return UnhideExcelBiffWorkbook(fileName);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        private static bool UnhideExcelBiffWorkbook(string fileName)
        {
            using (var stream = FileExtensions.OpenRead(fileName))
            {
                // The whole compound file is loaded from the read stream, so the modified copy can
                // be written over the same path after the stream is closed.
                var compoundFile = new CompoundFile(stream);
                // The stream name "Workbook" is tried first and "Book" second; if neither is
                // present there is nothing to edit.
                var workbook = OleHelper.FindStream(compoundFile.Root.DirectoryEntries, "Workbook");
                if (workbook == null)
                {
                    workbook = OleHelper.FindStream(compoundFile.Root.DirectoryEntries, "Book");
                }
                if (workbook == null)
                {
                    return false;
                }

                var i = 0;
                var header = new byte[4];
                // Each BIFF record is a 4-byte header (16-bit type, then 16-bit data length)
                // followed by its data; for example, header bytes 3D 00 12 00 read as type 0x3D
                // with 18 data bytes.
                while (i <= workbook.Buffer.Length)
                {
                    Buffer.BlockCopy(workbook.Buffer, i, header, 0, 4);
                    i += 4;
                    var recordType = BitConverter.ToInt16(header, 0);
                    var recordLen = BitConverter.ToInt16(header, 2);

                    // Reaching the EOF record without a WINDOW1 record means there is no window to
                    // unhide.
                    if (recordType == 0x2F)  // EOF
                    {
                        return false;
                    }

                    if (recordType == 0x3D)   // WINDOW1
                    {
                        // i already points past the header, so this is the byte at offset 8 of the
                        // WINDOW1 data.
                        var visibilityBit = i + 8;
                        if ((workbook.Buffer[visibilityBit] & 0x01) == 0x01)
                        {
                            // The bit is known to be set here, so XOR with 0x01 clears it; the
                            // storage is rewritten only in this case.
                            workbook.Buffer[visibilityBit] = (byte)(workbook.Buffer[visibilityBit] ^ 0x01);
                            File.WriteAllBytes(fileName, OleHelper.NormalizeStorage(compoundFile));
                        }
                        // A window that was already visible also counts as success, without any
                        // write.
                        return true;
                    }

                    // Skips the record data so that i lands on the next header.
                    i += recordLen;
                }
            }

            return false;
        }
        private static bool UnhideExcelOpenXmlWorkbook(string fileName)
        {
            // Uses the Chilkat Zip object built by ArchiveExpanderBase.BuildZip; the using block
            // disposes it on every return path.
            using (AGZip zipApi = ArchiveExpanderBase.BuildZip())
            {
                zipApi.OpenZip(fileName);
                var entry = zipApi.FirstMatchingEntry(@"xl\workbook.xml");
                if (entry == null)
                {
                    return false;
                }

                // The entry timestamp is kept so it can be put back after ReplaceData.
                var fileDateTime = entry.FileDateTime;

                var doc = new XmlDocument();
                doc.LoadXml(Encoding.UTF8.GetString(entry.Inflate()));

                var nsmgr = new XmlNamespaceManager(doc.NameTable);
                // Binds the prefix "o" to the SpreadsheetML main namespace; without it the XPath
                // below would not match the namespaced elements.
                nsmgr.AddNamespace("o", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");

                // Only the first workbookView is examined; other views are left unchanged.
                var workbookView = doc.SelectSingleNode("/o:workbook/o:bookViews/o:workbookView", nsmgr);
                if (workbookView == null)
                {
                    return false;
                }

                var visibilityAttribute = workbookView.Attributes.GetNamedItem("visibility");
                if (visibilityAttribute == null)
                {
                    return false;
                }

                // The comparison ignores case, so "Visible" counts as visible; any other value,
                // such as "hidden", is replaced.
                if (!visibilityAttribute.InnerText.Equals("visible", StringComparison.OrdinalIgnoreCase))
                {
                    visibilityAttribute.InnerText = "visible";
                    using (var ms = new MemoryStream())
                    {
                        // The edited document is serialised to memory and becomes the new content
                        // of the same entry.
                        doc.Save(ms);
                        entry.ReplaceData(ms.ToArray());
                    }
                    // reset the file time to its original date
                    if (entry.FileDateTime != fileDateTime)
                    {
                        entry.FileDateTime = fileDateTime;
                    }
                    // Writes the modified archive and closes it; this runs only when the attribute
                    // was changed.
                    zipApi.WriteZipAndClose();
                }
            }

            return true;
        }
        #endregion
    }
}
