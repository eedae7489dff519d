using System;
using System.IO;
using System.Collections.Generic;
using IXVARO.Dps;
using IXVARO.Dps.FormatHelpers;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Dps.Compound
{
    /// <summary>
    /// Expander for PowerPoint files in binary format.
    /// </summary>
    /// <remarks>
    /// Can expand: PowerPoint Document (.ppt)
    /// </remarks>
    public class BiffPptExpander : CompoundExpanderBase
    {
        #region class PptRecord
        /// <summary>
        /// The header of a record holding an atom or a container.
        /// </summary>
        /// <remarks>
        /// The header occupies 8 bytes in memory and in the file.
        /// </remarks>
        private class PptRecord
        {
            #region public static members
            public static int HeaderLen { get { return 8; } }

            public static PptRecord CreateRecord(byte[] buffer, int offset)
            {
                return CreateRecord(buffer, offset, 0);
            }

            public static PptRecord CreateRecord(byte[] buffer, int offset, int recordNumber)
            {
                PptRecord result = new PptRecord();

                //  recVer is one byte value, bit 0 through bit 3 
                //  If this record is a container, it will have a record value of 0xF (1111b). 
                result.IsContainer = (buffer[offset] & 0xF) == 0xF;
                //  the low 4 bits of recInstance
                result.Instance = buffer[offset] >> 4;
                //  rectype is a 2-byte value
                result.RecordType = BitConverter.ToUInt16(buffer, offset + 2);
                //  recLen is a 4 byte value
                result.Length = BitConverter.ToInt32(buffer, offset + 4);
                //  tghe ordinal number of the record in the ppt file
                result.RecordNumber = recordNumber;
                //  and the 0-based buffer offset
                result.Offset = offset;

                //  This record type is never read as a container.
                if (result.RecordType == 0x428)
                {
                    result.IsContainer = false;
                }

                return result;
            }
            #endregion

            #region public members

            /// <summary>
            /// Is this a container?
            /// </summary>
            /// <remarks>
            /// This requires the first 4 bits of the field known as recVer containing F, or 15
            /// </remarks>
            public bool IsContainer { get; set; }

            /// <summary>
            /// Holds the low 4 bits of the field known as recInstance in this record.
            /// </summary>
            public int Instance { get; set; }

            /// <summary>
            /// stores field known as rectype in this structure.
            /// </summary>
            public ushort RecordType { get; set; }

            /// <summary>
            /// Gets/sets the length, or recLen in this structure.
            /// </summary>
            public int Length { get; set; }

            /// <summary>
            /// the sequential number of the record
            /// </summary>
            /// <remarks>
            /// the first is numbered 1, and each subsequent is incremented. 
            /// </remarks>
            public int RecordNumber { get; set; }

            /// <summary>
            /// the offset from the beginning of the file as read to the first byte of the record
            /// </summary>
            public int Offset { get; set; }
            #endregion
        }
        #endregion

        #region class StoragePointer

        /// <summary>
        /// A ppt provides an index of embedded streams in its stream by id with the needed offset (called a persist directory in ms documentation)
        /// this class provides a lookup of that index so we can find the data for a persist object
        /// </summary>
        private class StoragePointer
        {
            #region pubic properties

            /// <summary>
            /// The PersistID
            /// </summary>
            public UInt32 PersistId { get; set; }
            /// <summary>
            /// The offset in a ppt stream defining where Persist Data record tagged with the PersistID exists in this stream.
            /// </summary>
            public int Offset { get; set; }

            #endregion

            public StoragePointer(UInt32 persistId, int offset)
            {
                this.PersistId = persistId;
                this.Offset = offset;
            }
        }

        #endregion

        #region private class PptEmbedInfo
        /// <summary>
        /// Contains the ExObjListAtom and related information
        /// </summary>
        private class PptEmbedInfo
        {
            public int Type { get; set; }
            public int ExObjId { get; set; }
            public OleSubTypes OleSubType { get; set; }
            public UInt32 PersistId { get; set; }
            public string MenuName { get; set; }
            public string ProgId { get; set; }
        }
        #endregion
        #region private class PptEmbedData
        /// <summary>
        /// contains the data we need for an embedded document
        /// </summary>
        private class PptEmbedData
        {
            #region public properties
            public int Offset { get; set; }
            public int Length { get; set; }
            public bool WasCompressed { get; set; }
            public byte[] Data { get; set; }
            #endregion
        }
        #endregion

        #region private members

        #region private class PptRecordTypes
        /// <summary>
        /// the MS-PPT documentation for these very low level record type values
        /// </summary>
        private static class PptRecordTypes
        {
            public const ushort CString = 0xFBA;
            public const ushort PersistDirectoryAtom = 0x1772;
            public const ushort ExOleObjectAtom = 0xFC3;
            public const ushort ExOleEmbedContainer = 0xFCC;
        }
        #endregion

        #region private enum OleSubTypes
        /// <summary>
        /// These are ppt ole subtypes that determine if we need to parse below the ole stream
        /// </summary>
        private enum OleSubTypes
        {
            Default = 0,
            ClipArt = 1,
            MsWordTable = 2,
            Excel = 3,
            Graph = 4,
            OrgChart = 5,
            EquationEditor = 6,
            WordArt = 7,
            Sound = 8,
            Imager = 9,
            PowerPresentation = 10,
            PowerPointSlide = 11,
            Project = 12,
            NoteIt = 13,
            ExcelChart = 14,
            MediaPlayer = 15,
            WordPad = 16
        }
        #endregion

        private static readonly HashSet<EmbeddingMethods> SkipPostProcessingMethods = new HashSet<EmbeddingMethods>() { EmbeddingMethods.BiffStorage, EmbeddingMethods.ExcelBiffStorage };

        private static readonly HashSet<OleSubTypes> OleSubTypesToExclude = new HashSet<OleSubTypes>
        {
            OleSubTypes.ClipArt,
            OleSubTypes.Graph,
            OleSubTypes.WordArt
        };

        #endregion

        #region DpsIndexerBase implementation
        public override Expanders ExpanderType
        {
            get { return Expanders.BiffPowerPointExpander; }
        }

        public override void ExpandAll(DpsDocument parentDoc, byte[] parentBuffer)
        {
            if (!ExpandCompoundDocuments) return;
            parentDoc.AppliedProcesses |= SubProcessFlags.Expand;

            if (!parentDoc.IsCompound) return;

            Dictionary<UInt32, StoragePointer> persistObjects = new Dictionary<uint, StoragePointer>();
            Dictionary<UInt32, PptEmbedInfo> embedObjects = new Dictionary<uint, PptEmbedInfo>();

            try
            {
                using (Stream inputStream = parentDoc.WorkingFile.OpenRead(parentBuffer, 8096))
                {
                    var docStreamBuffer = GetPowerPointDocumentStreamBuffer(inputStream);
                    foreach (var record in ReadRecords(docStreamBuffer))
                    {
                        try
                        {
                            if (record.RecordType == PptRecordTypes.PersistDirectoryAtom)
                            {
                                SetStoragePointersFromPersistDirectory(record, docStreamBuffer, ref persistObjects);
                            }
                            else if (record.RecordType == PptRecordTypes.ExOleEmbedContainer)
                            {
                                PptEmbedInfo embedInfo = GetEmbedInfoFromExOleEmbedContainer(record, docStreamBuffer);
                                if (embedInfo != null && !embedObjects.ContainsKey(embedInfo.PersistId))
                                {
                                    embedObjects.Add(embedInfo.PersistId, embedInfo);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //ignore and keep going
                        }
                    }

                    //look up embeds for which we have persist objects
                    foreach (PptEmbedInfo embedInfo in embedObjects.Values)
                    {
                        if (persistObjects.ContainsKey(embedInfo.PersistId) && (!OleSubTypesToExclude.Contains(embedInfo.OleSubType)))
                        {
                            if (Cancelled)
                            {
                                break;
                            }
                            ExpandEmbed(parentDoc, embedInfo, persistObjects[embedInfo.PersistId], docStreamBuffer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                parentDoc.Exceptions.Add(new ListingException(Expanders.BiffPowerPointExpander, ExpandErrorMessage, ex));
            }
        }

        public override void ExtractFile(string parentFileName, byte[] parentBuffer, UriNavigator navigator)
        {
            if (Cancelled) return;

            if (!navigator.CurrentPoint.Locator.StartsWith("ppt:"))
            {
                throw new ArgumentException("Invalid locator for ppt binary extractor (" + navigator.CurrentPoint.Locator + ")");
            }

            DecryptFileForExtractionIfEncrypted(ref parentFileName, ref parentBuffer, navigator);

            byte[] buffer = null;
            using (Stream inputStream = parentFileName.OpenRead(parentBuffer, 8096))
            {
                buffer = ExtractBuffer(inputStream, navigator);
            }

            if (navigator.IsEndPoint)
            {
                File.WriteAllBytes(navigator.OutputFile, buffer);

                UnHideExcelWorkbookIfRequired(navigator.OutputFile, false);
                return;
            }

            navigator.CurrentPointIndex++;

            //create an expander to handle it and expand...
            {
                var receiver = CreateSubExpander(navigator.CurrentPoint.Provider, false);
                if (!ExtractionRequired(buffer.Length) && receiver.SupportsBufferedInput)
                {
                    receiver.ExtractFile(navigator.PreviousPoint.CompositeName, buffer, navigator);
                }
                else
                {
                    string tempFileName = GenerateUniqueFileName(navigator.PreviousPoint.CompositeName);
                    string tempFile = Path.Combine(TempDirectory, tempFileName);
                    File.WriteAllBytes(tempFile, buffer);
                    navigator.CurrentPoint.TempFile = tempFile;
                    receiver.ExtractFile(tempFile, null, navigator);
                }
                VELMELIA.GenUtils.Util.GCHelper.DisposeIfDisposable(receiver);
            }
        }

        #endregion

        #region Extraction helper methods
        /// <summary>
        /// Get the actual, decompressed buffer for an embedded record...
        /// </summary>
        /// <remarks>
        /// The locator contains all the data we need...
        /// The locator takes the form: ppt:compressed,offset,length[,documentStreamLength]
        /// </remarks>
        private byte[] ExtractBuffer(Stream inputStream, UriNavigator navigator)
        {
            string[] locatorParams = navigator.CurrentPoint.Locator.Replace("ppt:", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            bool compressed = int.Parse(locatorParams[0]) == 1;
            int offset = int.Parse(locatorParams[1]);
            int length = int.Parse(locatorParams[2]);
            // length will count from 0 for old data, and will count from 1 for newly processed zips
            // this is a hack because it is used solely for ppt files to indicate which zip version we are reading from.
            int originalDocStreamBufferLength = locatorParams.Length > 3 ? int.Parse(locatorParams[3]) : 0;

            // get the stream data from the file
            byte[] docStreamBuffer = GetPowerPointDocumentStreamBuffer(inputStream);

            // If theres data, and the sent in data length doesnt match the current one, we have a different ppt in our first pass processed zip.
            // The item before you has an unknown length, and we need to change the based on that.
            // This problem still plagues us in the regular expander so we dont have anything better to go on for now as far as
            // fixing is concerned
            if (originalDocStreamBufferLength > 0 && docStreamBuffer.Length != originalDocStreamBufferLength)
            {
                offset += (docStreamBuffer.Length - originalDocStreamBufferLength);
            }

            CheckRange(docStreamBuffer, offset, length);
            byte[] data = new byte[length];

            //copy the buffer
            Buffer.BlockCopy(docStreamBuffer, offset, data, 0, length);

            //decompress if we need to...
            if (compressed)
            {
                data = Decompress(data);
            }

            //see if we have biff data inside (with special methods for splitting up bin files and inner ole files correctly)
            Independentsoft.IO.StructuredStorage.RootDirectoryEntry storage = OleHelper.GetRootStorage(data);
            EmbeddingMethods method = DetectEmbeddingMethod(storage.DirectoryEntries, "");

            if (SkipPostProcessingMethods.Contains(method))
            {
                return data;
            }

            EmbeddedFile embedFile = new EmbeddedFile();
            if (BiffExpander.TryExtractFromStorage(storage.DirectoryEntries, out embedFile, method))
            {
                return embedFile.Data;
            }

            return data;
        }

        private void ExpandEmbed(DpsDocument parentDoc, PptEmbedInfo embedDescriptor, StoragePointer persistObject, byte[] pptBuffer)
        {
            PptEmbedData embedData = GetEmbedData(persistObject, pptBuffer);

            if (!OleHelper.IsStructuredStorage(embedData.Data)) return;

            Independentsoft.IO.StructuredStorage.RootDirectoryEntry storage = OleHelper.GetRootStorage(embedData.Data);
            EmbeddingMethods method = DetectEmbeddingMethod(storage.DirectoryEntries, "");

            if ((method == EmbeddingMethods.None)) return;

            string locator = string.Format("ppt:{0},{1},{2},{3}", (embedData.WasCompressed ? "1" : "0"), embedData.Offset, embedData.Length, pptBuffer.Length);
            if (!string.IsNullOrEmpty(parentDoc.Password))
            {
                locator = string.Format("{0}\u000B{1}", parentDoc.Password, locator);
            }

            string fileTitle = GetDefaultFileTitle(embedDescriptor.ProgId, method, "EmbeddedFile.bin");
            var compoundDocument = parentDoc.NewCompoundDocumentEntry(fileTitle, ++CurrentOffset, locator, embedData.Data.Length);

            if (!SkipPostProcessingMethods.Contains(method))
            {
                //see if we recognized and can expand...
                EmbeddedFile embedFile = new EmbeddedFile();
                if (BiffExpander.TryExtractFromStorage(storage.DirectoryEntries, out embedFile, method))
                {
                    embedData.Data = embedFile.Data;
                    if (method == EmbeddingMethods.Ole10Package)
                    {
                        compoundDocument.FileTitle = embedFile.FileTitle;
                    }
                }
            }
            
            ImproveFileTitleIfPossible(compoundDocument, embedData.Data);

            string tempDir = "";

            if (ListingSubProcesses != SubProcessFlags.None && ExtractionRequired(compoundDocument))
            {
                if (string.IsNullOrEmpty(tempDir))
                {
                    tempDir = GenerateUniqueTemp();
                }

                string tempFile = Path.Combine(tempDir, GenerateUniqueFileName(compoundDocument.FileTitle));
                File.WriteAllBytes(tempFile, embedData.Data);
                compoundDocument.TempFile = tempFile;

                embedData.Data = null;
            }
            DocumentExpanded(compoundDocument);
            SubProcessArchiveEntry(compoundDocument, embedData.Data, 0);
        }

        private PptEmbedData GetEmbedData(StoragePointer persistObject, byte[] pptBuffer)
        {
            int offset = persistObject.Offset;

            //persist objects point to a record holding the data
            CheckRange(pptBuffer, persistObject.Offset, PptRecord.HeaderLen);
            PptRecord record = PptRecord.CreateRecord(pptBuffer, persistObject.Offset);
            offset += PptRecord.HeaderLen;

            PptEmbedData result = new PptEmbedData();

            if (record.Instance == 1)
            {
                CheckRange(pptBuffer, offset + 6, record.Length - 6);
                byte[] compressedOleBuffer = new byte[record.Length - 6];
                Buffer.BlockCopy(pptBuffer, offset + 6, compressedOleBuffer, 0, compressedOleBuffer.Length);
                result.Data = Decompress(compressedOleBuffer);
                result.WasCompressed = true;
                result.Offset = offset + 6;
                result.Length = compressedOleBuffer.Length;
            }
            else
            {
                CheckRange(pptBuffer, offset, record.Length);
                byte[] uncompressedOleBuffer = new byte[record.Length];
                Buffer.BlockCopy(pptBuffer, offset, uncompressedOleBuffer, 0, uncompressedOleBuffer.Length);
                result.Data = uncompressedOleBuffer;
                result.WasCompressed = false;
                result.Offset = offset;
                result.Length = uncompressedOleBuffer.Length;
            }

            return result;
        }

        /// <summary>
        /// Ensures that the given range lies within the buffer.
        /// </summary>
        private static void CheckRange(byte[] buffer, int offset, int length)
        {
            if (offset < 0 || length < 0 || offset > buffer.Length || length > buffer.Length - offset)
            {
                throw new InvalidDataException("Record extends beyond the end of the PowerPoint Document stream.");
            }
        }

        private byte[] Decompress(byte[] compressedBuffer)
        {
            using (var dstream = new System.IO.Compression.DeflateStream(new MemoryStream(compressedBuffer), System.IO.Compression.CompressionMode.Decompress))
            using (MemoryStream decompressedData = new MemoryStream())
            {
                dstream.CopyTo(decompressedData);
                return decompressedData.ToArray();
            }
        }

        /// <summary>
        /// Extracts some more relevant interesting info about a compound ppt document
        /// </summary>
        private PptEmbedInfo GetEmbedInfoFromExOleEmbedContainer(PptRecord record, byte[] pptBuffer)
        {
            PptEmbedInfo info = new PptEmbedInfo();

            int offset = record.Offset + PptRecord.HeaderLen;

            //read the ExEmbed and ignore
            PptRecord exEmbed = PptRecord.CreateRecord(pptBuffer, offset);
            offset += exEmbed.Length + PptRecord.HeaderLen;

            //read the exObjAtom - this has the info we need
            PptRecord exOleObjAtom = PptRecord.CreateRecord(pptBuffer, offset);
            offset += PptRecord.HeaderLen;

            info.Type = BitConverter.ToInt32(pptBuffer, offset + 4);
            //this is a legit ppt embedded object
            info.ExObjId = BitConverter.ToInt32(pptBuffer, offset + 8);
            var oleSubType = OleSubTypes.Default;
            if (Enum.TryParse<OleSubTypes>(BitConverter.ToInt32(pptBuffer, offset + 12).ToString(), out oleSubType))
            {
                info.OleSubType = oleSubType;
            }
            else
            {
                info.OleSubType = OleSubTypes.Default;
            }
            /** 
              * this is the ID of the persist record. It will allow us to find the persistentstore offset
              * 
              * http://msdn.microsoft.com/en-us/library/dd944783(v=office.12).aspx
              **/
            info.PersistId = BitConverter.ToUInt32(pptBuffer, offset + 16);

            offset += exOleObjAtom.Length;

            //name (a CString) is the next primary record
            PptRecord recMenuName = PptRecord.CreateRecord(pptBuffer, offset);
            offset += PptRecord.HeaderLen;

            info.MenuName = CStringFromPptRecord(recMenuName, pptBuffer);

            offset += recMenuName.Length;

            //embed id (a CString) is the next primary record
            PptRecord recProgId = PptRecord.CreateRecord(pptBuffer, offset);
            offset += PptRecord.HeaderLen;

            info.ProgId = CStringFromPptRecord(recProgId, pptBuffer);
            offset += recProgId.Length;

            return info;
        }

        /// <summary>
        /// Extracts a unicode string from a ppt CString record type
        /// </summary>
        private static string CStringFromPptRecord(PptRecord record, byte[] pptBuffer)
        {
            if (record == null || record.RecordType != PptRecordTypes.CString) return "";
            CheckRange(pptBuffer, record.Offset + PptRecord.HeaderLen, record.Length);
            byte[] cStringData = new byte[record.Length];
            Buffer.BlockCopy(pptBuffer, record.Offset + PptRecord.HeaderLen, cStringData, 0, cStringData.Length);

            return System.Text.Encoding.Unicode.GetString(cStringData).Trim();
        }

        private static void SetStoragePointersFromPersistDirectory(PptRecord record, byte[] pptBuffer, ref Dictionary<UInt32, StoragePointer> persistObjects)
        {
            int offset = record.Offset + PptRecord.HeaderLen;

            //write down the file offsets of ole data
            while (offset <= record.Offset + record.Length)
            {
                UInt32 persistIdRef = BitConverter.ToUInt32(pptBuffer, offset);
                offset += 4;
                UInt32 cPersist = persistIdRef >> 20;
                UInt32 persistId = persistIdRef - (cPersist << 20);

                for (UInt32 i = 0; i < cPersist; i++)
                {
                    //for the index i, the id of the current existing persist object is
                    UInt32 currentReference = persistId + i;
                    int currentOffset = BitConverter.ToInt32(pptBuffer, offset);
                    var currentObj = new StoragePointer(currentReference, currentOffset);

                    if (persistObjects.ContainsKey(currentObj.PersistId))
                    {
                        persistObjects[currentReference] = currentObj;
                    }
                    else
                    {
                        persistObjects.Add(currentObj.PersistId, currentObj);
                    }

                    offset += 4;
                }
            }
        }

        #endregion

        #region public static methods

        public static bool IsCompound(Stream inputStream)
        {
            bool result = false;

            try
            {
                int recordReadLimit = 1000000;
                foreach (var record in ReadRecords(GetPowerPointDocumentStreamBuffer(inputStream)))
                {
                    if (record.RecordNumber > recordReadLimit) break;

                    if (record.RecordType == PptRecordTypes.ExOleObjectAtom)
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/dd944901(v=office.12).aspx
        /// </summary>
        /// <remarks>
        /// The PowerPoint Document stream holds the records of the presentation.
        /// </remarks>
        private static byte[] GetPowerPointDocumentStreamBuffer(Stream inputStream)
        {
            var compoundFile = new Independentsoft.IO.StructuredStorage.CompoundFile(inputStream);
            var dataStream = OleHelper.FindStream(compoundFile.Root.DirectoryEntries, "PowerPoint Document", false);

            if (dataStream != null)
            {
                return dataStream.Buffer ?? new byte[0];
            }

            return new byte[0];
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/dd948895(v=office.12).aspx
        /// </summary>
        /// <remarks>
        /// ms-ppt documentation
        /// An array of records in a PowerPoint file.
        /// </remarks>
        private static IEnumerable<PptRecord> ReadRecords(byte[] pptBuffer)
        {
            int recordsRead = 0;
            int offset = 0;

            while (offset >= 0 && offset <= pptBuffer.Length)
            {
                if (offset + PptRecord.HeaderLen > pptBuffer.Length) yield break;
                var record = PptRecord.CreateRecord(pptBuffer, offset, ++recordsRead);
                offset += PptRecord.HeaderLen;
                if (record.Length < 0) yield break;
                yield return record;
                if (!record.IsContainer) offset += record.Length;
            }
        }

        #endregion
    }
}
