/*
 * Reads a PST or OST mail store from a Buffer by walking its two B-trees, and turns node data into
 * Email, Folder and attachment objects. Construction reads the header to fix file type, encryption
 * and page size. It then fills _blockPointers from the block B-tree and walks the node B-tree once
 * to load folders, store properties and the named-property map. Each public call sets
 * _currentActivity and walks the node tree again, and WalkTheBlocks decides per node whether to
 * count, collect, match or hand it to BlockProcessor. BlockProcessor and BlockReader classify
 * blocks, and the DataWriter and ObjectWriter methods write contexts into CurrentMessage,
 * CurrentAttachment and Folders, mostly through shared instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVARO.PstMsgProcessor.Output;
using IXVARO.PstMsgProcessor.Util;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    /// Instances come only from the CreateReader factories, which run the whole initial load before
    /// returning. The base MailObjectReader supplies CurrentMessage and CurrentAttachment, which
    /// the writer methods below replace as message and attachment nodes are met, and which every
    /// later property and subnode write goes to.
    /// </summary>
    public class CustomPstReaderEngine : MailObjectReader, IDisposable
    {
        /// <summary>
        /// Attachment-table row data keyed by row id. A new dictionary is made for each message
        /// whose parent is a folder. ObjectWriter_TableContext adds rows with a non-zero size, and
        /// CopyAttachmentTableData removes each entry once it has merged it into the matching
        /// attachment.
        /// </summary>
        private Dictionary<uint, EmailAttachment> _attachmentTableData;
        /// <summary>
        /// Every block listed in the block B-tree, keyed by bid with the low bit cleared.
        /// CollectBlockPointers fills it once during construction; the processors later write the
        /// same pointer back under its bid after setting its BlockType. Indexer lookups throw when
        /// a bid is absent, which is why several readers test ContainsKey first.
        /// </summary>
        private Dictionary<ulong, BlockPointer> _blockPointers;
        /// <summary>
        /// Root of the block B-tree, read from the file header. CollectBlockPointers and the BBT
        /// search helpers start from it.
        /// </summary>
        private Bref _brefBbt;
        /// <summary>
        /// Root of the node B-tree, read from the file header. Every WalkTheBlocks pass and every
        /// FindMatchingSubInNbt search starts here.
        /// </summary>
        private Bref _brefNbt;
        /// <summary>
        /// Source of all raw bytes. Every page and block read goes through CopyBytes with an
        /// absolute file offset taken from a BREF or a block pointer.
        /// </summary>
        private Buffer _buffer;
        /// <summary>
        /// Selects what WalkTheBlocks does with each leaf node: count it, record a reference,
        /// compare its entry id, or process it. Public methods set it before walking, and only
        /// WalkTheBlocks reads it.
        /// </summary>
        private Activity _currentActivity;
        /// <summary>
        /// Set by WalkTheBlocks when a message's entry id equals _searchId. Once set it ends the
        /// walk at every level, and only RetrieveMessageByEntryId clears it.
        /// </summary>
        private bool _foundMatchingMessage;
        /// <summary>
        /// True while the message being written has a folder as parent. At the end of the message's
        /// property context it decides whether the Email goes into _messages or becomes the
        /// embedded message of CurrentAttachment.
        /// </summary>
        private bool _isRootMessage;
        /// <summary>
        /// Filled by GetMessageCount: one per NormalMessage node whose data bid is known in
        /// _blockPointers.
        /// </summary>
        private int _messageCount;
        /// <summary>
        /// References gathered by GetMessageDataList, one per message node, for later use with
        /// ReadMessagesByMessageData or RetrieveMessageByMessageData without another walk.
        /// </summary>
        private List<MessageData> _messageDataList;
        /// <summary>
        /// Top-level messages keyed by nid value. Embedded messages never enter it, and
        /// DataWriter_PropertyContext reads its last entry to give an embedded message a folder.
        /// </summary>
        private Dictionary<uint, Email> _messages;
        /// <summary>
        /// Message-store properties kept on first sight. PidTagRecordKey in here is what
        /// CreateEntryId needs, so entry ids are empty until the store node has been written.
        /// </summary>
        private Dictionary<PropertyIdentifier, object> _messageStoreInfo;
        /// <summary>
        /// Named-property map built from the name-to-id map node, keyed by property id from 0x8000
        /// upward. The first definition of an id is kept and later ones are ignored.
        /// </summary>
        private Dictionary<ushort, NamedProperty> _namedProperties;
        /// <summary>
        /// Set at the end of the name-to-id map read. WalkTheBlocks uses it in the
        /// GetNameToIdMapping activity to stop processing and to return early.
        /// </summary>
        private bool _nameToIdMappingComplete;
        /// <summary>
        /// Bytes per B-tree page: 512, or 4096 once the header marks an OST 2013 file. Every page
        /// read copies exactly this many bytes before the trailer is parsed.
        /// </summary>
        private int _pageSize;
        /// <summary>
        /// Entry id sought by RetrieveMessageByEntryId, compared with the CreateEntryId result of
        /// each message node in the walk.
        /// </summary>
        private string _searchId;
        /// <summary>
        /// Nid value of the message that matched _searchId, used afterwards as the key into
        /// _messages.
        /// </summary>
        private uint _searchNidValue;

        //=========
        // Creation
        //=========
        private CustomPstReaderEngine(string inputPath)
        {
            // All parsing happens inside construction: the file is opened, the header read and the
            // initial walk run, so an unsupported or malformed file throws from CreateReader.
            InitializeForFile(inputPath);
        }

        private CustomPstReaderEngine(Buffer buffer)
        {
            // Same load as the file constructor, but over a Buffer the caller already holds.
            InitializeForBuffer(buffer);
        }

        /// <summary>
        /// Taken from the header's crypt-method byte; values not defined in EncryptionType fall
        /// back to 0. Every decryption call in this class passes it.
        /// </summary>
        public EncryptionType EncryptionType { get; private set; }

        /// <summary>
        /// Unknown until GetHeaderInfo maps the header version. It fixes record widths, field
        /// offsets, trailer positions and block padding everywhere below.
        /// </summary>
        public FileType FileType { get; private set; }

        /// <summary>
        /// Folders keyed by the folder's nid value as a decimal string. A child folder indexes its
        /// parent's key directly, so a parent must already be present when its child node is
        /// written.
        /// </summary>
        public Dictionary<string, Folder> Folders { get; private set; }

        /// <summary>
        /// Builds a new list from the dictionary values on each call, so changing the list leaves
        /// the reader's messages unchanged.
        /// </summary>
        public List<Email> Messages
        {
            get { return _messages.Values.ToList(); }
        }

        /// <summary>
        /// Set when PidTagPstPassword is written for the store node; stays 0 when that property is
        /// absent.
        /// </summary>
        public int PasswordCheckSum { get; private set; }

        /// <summary>
        /// Set from PidTagDisplayName of the internal message-store node.
        /// </summary>
        public string PstDisplayName { get; private set; }

        /// <summary>
        /// Holds the key of the root folder's parent, stored when the root folder node is written;
        /// children's Parent values refer to keys in Folders.
        /// </summary>
        public string RootFolder { get; private set; }

        /// <summary>
        /// Buffer size in bytes, captured in Initialize before the header is read.
        /// </summary>
        public long Size { get; private set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Opens the file and runs the full initial load before returning the reader.
        /// </summary>
        public static CustomPstReaderEngine CreateReader(string inputPath)
        {
            return new CustomPstReaderEngine(inputPath);
        }

        /// <summary>
        /// Wraps an existing Buffer and runs the same initial load.
        /// </summary>
        public static CustomPstReaderEngine CreateReader(Buffer buffer)
        {
            return new CustomPstReaderEngine(buffer);
        }

        /// <summary>
        ///     Cleanup any unneeded stored attachment data
        /// </summary>
        public void ClearMessages()
        {
            // Replaces the top-level message map with an empty one; folders, named properties,
            // store info and block pointers are kept. Afterwards RetrieveMessageByMessageData
            // returns null until some message is stored again.
            _messages = new Dictionary<uint, Email>();
        }

        public int GetMessageCount()
        {
            // Counting walk: WalkTheBlocks adds one for each NormalMessage node whose data bid is
            // known and reads no block data.
            _currentActivity = Activity.CountMessages;
            _messageCount = 0;
            WalkTheBlocks(_brefNbt);
            return _messageCount;
        }

        public List<MessageData> GetMessageDataList()
        {
            // Records a MessageData for every message node; folder nodes are still written during
            // this walk, and Folders keeps its first entry for each key.
            _currentActivity = Activity.GetMessageIds;
            // A new list per call, so lists returned by earlier calls are not modified.
            _messageDataList = new List<MessageData>();
            WalkTheBlocks(_brefNbt);
            return _messageDataList;
        }

        public void ReadMessagesByMessageData(List<MessageData> messageDataList)
        {
            // Sets Search mode, then processes each referenced message directly from its stored
            // pointers without walking the node tree; results collect in _messages.
            _currentActivity = Activity.Search;
            foreach (MessageData messageData in messageDataList)
                FindSpecificMessage(messageData);
        }

        /// <summary>
        ///     Read through the PST data to pull out the messages.
        /// </summary>
        public void ReadPst()
        {
            // Processes every node with a known data bid; a message whose nid is already in
            // _messages is not added a second time.
            _currentActivity = Activity.GetMessages;
            WalkTheBlocks(_brefNbt);
        }

        /// <summary>
        ///     Read through the PST data to pull out the messages.
        /// </summary>
        /// <param name="entryId"> Search property to return entryId </param>
        public Email RetrieveMessageByEntryId(string entryId)
        {
            // Search mode skips every node before the match, processes only the matching message
            // node, and then ends the walk at every level.
            _searchId = entryId;
            _currentActivity = Activity.Search;
            _foundMatchingMessage = false;

            WalkTheBlocks(_brefNbt);

            // Null when no entry id matched, or when the matching node left no message under its
            // nid.
            return _foundMatchingMessage && _messages.ContainsKey(_searchNidValue) ? _messages[_searchNidValue] : null;
        }

        public Email RetrieveMessageByMessageData(MessageData messageData)
        {
            // Processes the referenced message without a tree walk and without changing
            // _currentActivity.
            FindSpecificMessage(messageData);

            // Returns null only when _messages is empty; if it holds other messages but not this
            // nid, the indexer throws KeyNotFoundException.
            return _messages.Count > 0 ? _messages[messageData.Nid.Value] : null;
        }

        /// <summary>
        ///     Converts one-off distribution list members to embedded recipient data
        /// </summary>
        private static void ExtractOneOffDistListData(byte[] entryData, DistributionListMember member)
        {
            // Confirm this is a one-off entry id
            var rgbUID = new byte[16];
            // Bytes 4 to 19 hold a 16-byte UID. Only an entry whose UID equals the constant below
            // is parsed; any other entry leaves the member unchanged.
            Array.Copy(entryData, 4, rgbUID, 0, 16);
            if (Bytes.ToHexString(rgbUID) != "812B1FA4BEA310199D6E00DD010F5402")
                return;

            // Determine if we are dealing with unicode or ascii data
            Encoding encType = (entryData[23] & 0x80) == 0x80
                ? Encoding.Unicode
                : Encoding.UTF8;

            // Convert to a string in the correct encoding
            var stringData = new byte[entryData.Length - 24];
            // The text starts at byte 24, right after the flag byte 23 tested above; an entry
            // shorter than 24 bytes gives a negative length and throws.
            Array.Copy(entryData, 24, stringData, 0, entryData.Length - 24);
            // Fields are NUL-separated and empty ones are dropped, so an empty field shifts later
            // values forward. Text "Name\0SMTP\0addr\0" splits into Name, SMTP and addr.
            string[] dataLines = encType.GetString(stringData).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);

            // Fewer than three fields leaves the member's name, address type and address
            // untouched.
            if (dataLines.Length < 3)
                return;

            member.MemberName = dataLines[0];
            member.AddressType = dataLines[1];
            member.EmailAddress = dataLines[2];
        }

        /// <summary>
        ///     Read the entry count, entry size, level and page type from the page trailer
        /// </summary>
        /// <returns> false if the file type is not supported </returns>
        private static bool GetTrailerValues(byte[] page, FileType fileType, out uint cEnt, out uint cbEnt, out uint cLevel, out ushort pType)
        {
            // Outputs start at zero, so an unsupported file type returns false with all four
            // values zero.
            cEnt = 0;
            cbEnt = 0;
            cLevel = 0;
            pType = 0;
            bool result = true;

            // Trailer fields sit near the end of each page, so offsets differ by format: 512-byte
            // pages for ANSI and Unicode, 4096-byte pages for OST 2013. The entry count is one
            // byte except for OST 2013, which reads a 16-bit value.
            switch (fileType)
            {
                case FileType.Ansi:
                    // ANSI: entry count at 496, entry size at 498, tree level at 499, page type at
                    // 500.
                    cEnt = page[496];
                    cbEnt = page[498];
                    cLevel = page[499];
                    pType = page[500];
                    break;
                case FileType.Unicode:
                    // Unicode: the same four fields at 488, 490, 491 and 496.
                    cEnt = page[488];
                    cbEnt = page[490];
                    cLevel = page[491];
                    pType = page[496];
                    break;
                case FileType.Ost2013:
                    // OST 2013: 16-bit count at 4056, then single bytes for entry size at 4060,
                    // level at 4061 and page type at 4072.
                    cEnt = BitConverter.ToUInt16(page, 4056);
                    cbEnt = page[4060];
                    cLevel = page[4061];
                    pType = page[4072];
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        //=============
        // Block Helpers
        //=============
        /// <summary>
        ///     Determine the type of the block and pass it on to the matching processor
        /// </summary>
        private void BlockProcessor(List<ParentType> parentChain, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, BlockPointer dataPointer, BlockPointer subPointer, bool isRoot)
        {
            uint compareSize;
            // Reads and, if needed, inflates the block. compareSize is its logical size, which
            // must equal the size implied by the entry count before the block counts as an X, SL
            // or SI block.
            byte[] concreteData = GetBlockData(dataPointer, out compareSize);

            // Byte 0 is the block type, byte 1 its sub-type or level, bytes 2-3 the entry count.
            // For a plain data block these bytes are only payload, which is why every case below
            // also checks the size.
            byte clientSignature = concreteData[0];
            byte wSig = concreteData[1];
            var rgbFillLevel = BitConverter.ToUInt16(concreteData, 2);

            switch (clientSignature)
            {
                case 01: //0x01 XBlock / XXBlock
                {
                    // An XBLOCK is an 8-byte header plus one bid per entry, 4 bytes each for ANSI
                    // and 8 otherwise. A Unicode block with 3 entries must be (3+1)*8 = 32 bytes;
                    // with any other size it falls through to heap handling.
                    var xBlockSize = (uint)(FileType == FileType.Ansi ? rgbFillLevel*4 + 8 : (rgbFillLevel + 1)*8);
                    if (compareSize == xBlockSize)
                    {
                        // The pointer is updated in place and written back under the same bid,
                        // recording how this block was classified.
                        dataPointer.BlockType = BlockType.XBlock;
                        _blockPointers[bidData] = dataPointer;
                        BlockProcessor_XBlock(concreteData, parentChain, subPointer, bidData, bidSub, nid, parentNid, rgbFillLevel, isRoot);
                        return;
                    }
                    break;
                }
                case 02: // 0x02 SLBLOCK / SIBLOCK
                {
                    // A zero second byte marks a subnode leaf block; any other value takes the
                    // intermediate branch.
                    if (wSig == 0) // SLBLOCK
                    {
                        // SLBLOCK entries are nid, data bid and subnode bid: 12 bytes each after a
                        // 4-byte header for ANSI, 24 bytes each after an 8-byte header otherwise.
                        // A Unicode block with 2 entries must be 2*24+8 = 56 bytes; a count of 0
                        // never qualifies.
                        var slBlockSize = (uint)(FileType == FileType.Ansi ? rgbFillLevel*12 + 4 : rgbFillLevel*24 + 8);
                        if (rgbFillLevel != 0 && compareSize == slBlockSize)
                        {
                            dataPointer.BlockType = BlockType.SlBlock;
                            _blockPointers[bidData] = dataPointer;
                            BlockProcessor_SlBlock(concreteData, parentChain, parentNid, rgbFillLevel);
                            return;
                        }
                    }
                    else // SIBLOCK
                    {
                        // SIBLOCK entries are nid and bid: 8 bytes each for ANSI, 16 otherwise,
                        // plus 8 bytes of header. An ANSI block with 5 entries must be (5+1)*8 =
                        // 48 bytes.
                        var siBlockSize = (uint)(FileType == FileType.Ansi ? (rgbFillLevel + 1)*8 : rgbFillLevel*16 + 8);
                        if (rgbFillLevel != 0 && compareSize == siBlockSize)
                        {
                            dataPointer.BlockType = BlockType.SiBlock;
                            _blockPointers[bidData] = dataPointer;
                            BlockProcessor_SiBlock(concreteData, parentChain, parentNid, rgbFillLevel);
                            return;
                        }
                    }
                    break;
                }
            }

            // HN: Heap on Node data
            dataPointer.BlockType = BlockType.DataBlock;
            _blockPointers[bidData] = dataPointer;
            // Every block not taken above is treated as heap data. fromXBlock comes from the last
            // chain entry, so parentChain must hold at least one entry here. The X, SL and SI
            // handlers append to this same list, so an entry added while handling one child stays
            // in place for later siblings.
            BlockProcessor_Data_HeapOnNode(concreteData, subPointer, 0, bidData, bidSub, nid, parentNid, isRoot, parentChain.Last() == ParentType.XBlock);
        }

        /// <summary>
        ///     Processing for data blocks
        /// </summary>
        /// <param name="data"> The data block to be processed </param>
        private void BlockProcessor_Data_HeapOnNode(byte[] data, BlockPointer subPointer, int blockNumber, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, bool isRoot, bool fromXBlock)
        {
            // Decrypt the data
            //          the CRC in the block is computed using the bid value in the Hblock before it is permuted/encrypted. MS-PST 5.5 Block CRC
            data = Calculations.DecryptData(EncryptionType, data, (uint)bidData);

            // Both bytes are read after decryption: byte 2 is compared with the heap signature,
            // byte 3 with the PC and TC client types.
            byte clientSignature = data[2]; // Block type
            byte wSig = data[3]; // Additional type info

            //Non-Heap, but reconstruct block target data if a multi-block Heap block - MS-PST 2.3.1.3
            if (clientSignature != (byte)ClientSignature.BTreeOnHeapNode && fromXBlock == false)
                return;
            // BlockProcessor passes blockNumber 0, so with the test above every non-heap block
            // returns here without effect.
            if (clientSignature != (byte)ClientSignature.BTreeOnHeapNode && blockNumber == 0)
                return;

            // Bytes 4-7 hold the heap id of the node's root allocation; its block index and
            // zero-based allocation index select an allocation in BlockData.
            Nid hid = new Nid(BitConverter.ToUInt32(data, 4), FileType);
            // BlockData splits the decrypted block into its heap allocations, indexed from zero,
            // with their byte positions.
            var blockData = new BlockData(data);

            // Is the full contents of the data block. MS-PST 2.3.1.4
            // PC: Property Case type block
            if (wSig == (byte)ClientSignature.bTypePC && blockData.Allocations[hid.ZeroIndex].Length == 8)
                BlockProcessor_Data_PropertyContext(blockData, subPointer, bidData, bidSub, nid, parentNid, false);

            // TC: Table Context type block
            if (wSig != (byte)ClientSignature.bTypeTC)
                return;
            // A TC whose root allocation lies in a later heap block is not handled on this
            // single-block path and is skipped.
            if (hid.BlockIndex > 0)
                return;
            // Writes recipient or attachment rows, with the root allocation index as the table
            // header position.
            BlockProcessor_Data_TC_Normal(blockData, subPointer, bidData, bidSub, nid, parentNid, hid.ZeroIndex, isRoot);
        }

        /// <summary>
        /// Builds _namedProperties from the name-to-id map node. It first gathers the entry, string
        /// and GUID streams from the PC records, then turns each 8-byte entry into a NamedProperty
        /// with id 0x8000 plus its index. pcTable records are 8 bytes: property id, property type,
        /// then a heap id or subnode nid for the value. The mapping is marked complete even when no
        /// entries are found.
        /// </summary>
        private void BlockProcessor_Data_PC_NameToIdMap(IReadOnlyDictionary<int, BlockData> allocationSets, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid parentNid, byte[] pcTable, int pcRecordCount)
        {
            // If this is a name to id map type then go ahead and populate that list
            var nameIdList = new List<NameId>();
            var guidList = new List<Guid>();
            // Stays null when no string-stream record is present; named entries below read their
            // names from it.
            byte[] stringData = null;
            for (var recordNumber = 0; recordNumber < pcRecordCount; recordNumber++)
            {
                // The identifier packs id and type into one 32-bit value with the id in the high
                // half, as NameToIdMapIdentifiers expects: id 0x0003 with type 0x0102 gives
                // 0x00030102.
                var rgChunk1 = BitConverter.ToUInt16(pcTable, recordNumber*8);
                var rgChunk2 = BitConverter.ToUInt16(pcTable, recordNumber*8 + 2);
                var propertyIdentifier = (NameToIdMapIdentifiers)((rgChunk1 << 16) | rgChunk2);

                var nidValuePointer = new Nid(BitConverter.ToUInt32(pcTable, recordNumber*8 + 4), FileType);
                // The bucket-count record holds no stream and is skipped before any value lookup.
                if (propertyIdentifier == NameToIdMapIdentifiers.PidTagNameidBucketCount)
                    continue;

                // A subnode-typed value is fetched through BlockReader with this node's subnode
                // bid; anything else is a heap allocation in the PC's own blocks.
                var valuePointer = nidValuePointer.NidType == NidType.Ltp
                    ? BlockReader(bidData, bidSub, nidValuePointer, parentNid, subPointer, null, false)
                    : allocationSets[nidValuePointer.BlockIndex].Allocations[nidValuePointer.ZeroIndex];

                switch (propertyIdentifier)
                {
                    case NameToIdMapIdentifiers.PidTagNameidStreamEntry:
                    {
                        // Entry-stream records are 8 bytes each, parsed by NameId; trailing bytes
                        // short of a full record are ignored.
                        var recCount = valuePointer.Length/8;
                        for (var i = 0; i < recCount; i++)
                        {
                            var rawEntry = new byte[8];
                            Array.Copy(valuePointer, i*8, rawEntry, 0, 8);
                            nameIdList.Add(new NameId(rawEntry));
                        }
                        break;
                    }
                    case NameToIdMapIdentifiers.PidTagNameidStreamString:
                        stringData = valuePointer;
                        break;
                    case NameToIdMapIdentifiers.PidTagNameidStreamGuid:
                    {
                        // GUID-stream records are 16 bytes each; entries refer to them below by
                        // index counted from 3.
                        var recCount = valuePointer.Length/16;
                        for (var i = 0; i < recCount; i++)
                        {
                            var rawGuid = new byte[16];
                            Array.Copy(valuePointer, i*16, rawGuid, 0, 16);

                            var newGuid = new Guid(rawGuid);
                            guidList.Add(newGuid);
                        }
                        break;
                    }
                }
            }

            // Process any named properties
            foreach (NameId nameId in nameIdList)
            {
                // Named property ids are 0x8000 plus the entry's index, so index 5 becomes 0x8005.
                var propertyId = (ushort)(nameId.WPropIdx + 0x8000);

                // Only process it if it's not already defined somewhere (no data overwrites)
                if (_namedProperties.ContainsKey(propertyId))
                    continue;

                var lid = 0u;
                string name = string.Empty;
                var pGuid = Guid.Empty;
                // For a string name, DwPropertyId is an offset into the string stream where a
                // 4-byte length is followed by that many bytes of UTF-16 text; otherwise
                // DwPropertyId is the numeric lid.
                if (nameId.N)
                {
                    var length = BitConverter.ToInt32(stringData, (int)nameId.DwPropertyId);
                    var data = new byte[length];
                    Array.Copy(stringData, nameId.DwPropertyId + 4, data, 0, length);

                    name = Encoding.Unicode.GetString(data);
                }
                else
                    lid = nameId.DwPropertyId;

                // Handle the GUID reference value
                switch (nameId.WGuid)
                {
                    // Guid indexes 1 and 2 select fixed GUIDs; 3 and above index the GUID stream
                    // from 3, so 4 selects guidList[1]; 0 leaves Guid.Empty.
                    case 1:
                        pGuid = new Guid("00020328-0000-0000-C000-000000000046");
                        break;
                    case 2:
                        pGuid = new Guid("00020329-0000-0000-C000-000000000046");
                        break;
                    default:
                        if (nameId.WGuid >= 3)
                            pGuid = new Guid(guidList[nameId.WGuid - 3].ToString().ToUpper());
                        break;
                }

                // A lid of 0 selects the name constructor, so a numeric entry whose lid is 0 is
                // stored with the empty name.
                var newProp = lid == 0 ? new NamedProperty(propertyId, name, pGuid) : new NamedProperty(propertyId, lid, pGuid);
                _namedProperties.Add(propertyId, newProp);
            }

            // Set on every completed call; in the GetNameToIdMapping activity this ends processing
            // in WalkTheBlocks.
            _nameToIdMappingComplete = true;
        }

        /// <summary>
        ///     The data for the block contains a Property Context (PC) type block
        /// </summary>
        private int BlockProcessor_Data_PropertyContext(IReadOnlyDictionary<int, BlockData> allocationSets, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, bool pcInTc)
        {
            var recordCount = 0;

            // No values are stored in HNDATA, but HNHDR contains a pointer to the BTH index for this PC. MS-PST 2.3.1.4
            BlockData blockData = allocationSets[0];
            // Allocation 0 of block 0 is read as the BTH header: key size at byte 1, index levels
            // at byte 3, root heap id at bytes 4-7.
            byte[] allocData = blockData.Allocations[0];
            byte pcTagSize = allocData[1];
            // Intermediate records are a key followed by a 4-byte heap id; a 2-byte key gives
            // 6-byte records.
            var rgbRecordSize = pcTagSize + 4;
            byte pcRecordLayers = allocData[3]; // bIdxLevels
            var bIdx = new Nid(BitConverter.ToUInt32(allocData, 4), FileType); // hidRoot

            // A zero root index means an empty tree, so nothing is counted or written and 0 is
            // returned.
            if (bIdx.Index == 0)
                return 0;

            // Get the contents of the block
            var indexRecords = new List<byte[]>();
            var blockPositions = new List<ulong>();
            var blockRecordCounts = new List<int>();
            // With index levels, the root's records point to leaf allocations, and each leaf adds
            // its length divided by rgbRecordSize to the count, along with its bytes and position.
            if (pcRecordLayers > 0)
            {
                var nidsFound = new List<Nid> { bIdx };
                for (var templateLayer = 0; templateLayer < pcRecordLayers; templateLayer++)
                {
                    foreach (Nid indexNid in nidsFound)
                    {
                        byte[] indexRec = allocationSets[indexNid.BlockIndex].Allocations[indexNid.ZeroIndex];
                        int indexRecSetCount = indexRec.Length/rgbRecordSize;

                        for (var i = 0; i < indexRecSetCount; i++)
                        {
                            // The child heap id follows the key inside each record: record 2 with
                            // a 2-byte key is read from bytes 2*6+2 = 14 to 17.
                            var nextNid = new Nid(BitConverter.ToUInt32(indexRec, i*rgbRecordSize + pcTagSize), FileType);
                            byte[] leafRecTable = allocationSets[nextNid.BlockIndex].Allocations[nextNid.ZeroIndex];
                            ulong leafPosition = allocationSets[nextNid.BlockIndex].AllocPositions[nextNid.ZeroIndex];
                            int recCount = leafRecTable.Length/rgbRecordSize;
                            recordCount += recCount;
                            indexRecords.Add(leafRecTable);
                            blockPositions.Add(leafPosition);
                            blockRecordCounts.Add(recCount);
                        }
                    }
                }
            }
            else
            {
                // Without index levels the root is the leaf itself, and it may lie in a later
                // block of the set.
                if (bIdx.BlockIndex != 0)
                    blockData = allocationSets[bIdx.BlockIndex];
                indexRecords.Add(blockData.Allocations[bIdx.ZeroIndex]);
                blockPositions.Add(blockData.AllocPositions[bIdx.ZeroIndex]);
                // Leaf records are counted as 8 bytes each here, so a 40-byte leaf gives 5
                // records.
                recordCount = indexRecords[0].Length/8;
                blockRecordCounts.Add(recordCount);
            }

            // Table-context callers need only the count, so they return before anything is
            // written.
            if (pcInTc)
                return recordCount;

            // Look for some special property interests
            if (nid.SpecialInterestNid == SpecialInterestNid.NameToIdMap)
                BlockProcessor_Data_PC_NameToIdMap(allocationSets, subPointer, bidData, bidSub, parentNid, indexRecords[0], recordCount);
            else
                DataWriter_PropertyContext(allocationSets, subPointer, bidData, bidSub, nid, parentNid, indexRecords[0], recordCount, 8);
            // The returned count covers every leaf gathered, while the writers above received only
            // the first leaf with an 8-byte record length.
            return recordCount;
        }

        /// <summary>
        ///     The data for the block contains a Property Context (PC) type block
        /// </summary>
        private int BlockProcessor_Data_PropertyContext(BlockData allocData, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, bool pcInTc)
        {
            // Allocation 0 is the BTH header: key size at byte 1, value size at byte 2, root heap
            // id at bytes 4-7. A record is key plus value, so 2 and 6 give 8-byte records.
            byte[] allocationData = allocData.Allocations[0];
            byte pcTagSize = allocationData[1];
            byte pcValueSize = allocationData[2];
            int recSize = pcTagSize + pcValueSize;

            var bIdx = new Nid(BitConverter.ToUInt32(allocationData, 4), FileType); // hidRoot
            if (bIdx.Index == 0)
                return 0;

            // The root allocation in this same block is taken as the whole record table; a 96-byte
            // table of 8-byte records gives 12 records.
            byte[] pcTable = allocData.Allocations[bIdx.ZeroIndex];
            int recordCount = pcTable.Length/recSize;

            if (pcInTc)
                return recordCount;

            // Convert Allocation into a dictionary matching block index to block for the PC processor
            var blockList = new Dictionary<int, BlockData>();
            // Wrapping the single block as block 0 lets the shared writers resolve heap ids
            // through the same dictionary shape the multi-block path uses.
            blockList.Add(0, allocData);

            // Look for some special property interests
            if (nid.SpecialInterestNid == SpecialInterestNid.NameToIdMap)
                BlockProcessor_Data_PC_NameToIdMap(blockList, subPointer, bidData, bidSub, parentNid, pcTable, recordCount);
            else
                DataWriter_PropertyContext(blockList, subPointer, bidData, bidSub, nid, parentNid, pcTable, recordCount, pcTagSize + pcValueSize);
            return recordCount;
        }

        /// <summary>
        ///     The block is a table normal block
        /// </summary>
        private void BlockProcessor_Data_TC_Normal(BlockData allocData, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, int headerPosition, bool isRoot)
        {
            // Only recipient and attachment tables are written, and only while a message is
            // current, because every row is attached to CurrentMessage or to its attachment table.
            if (nid.NidType != NidType.RecipientTable && nid.NidType != NidType.AttachmentTable)
                return;
            if (CurrentMessage == null)
                return;

            // The allocation at headerPosition is the table's info header;
            // ObjectWriter_TableContext reads its column descriptors from byte 22 on.
            byte[] hnHdr = allocData.Allocations[headerPosition];

            //Retrieve and process Property Context (PC) bit
            ushort rgbRecord = BitConverter.ToUInt16(hnHdr, 8);
            // The 16-bit value at offset 8 is used as the row width and the one at 6 as the start
            // of each row's cell-existence bitmap; bytes 14-17 locate the row data.
            ushort ibColStart = BitConverter.ToUInt16(hnHdr, 6);
            var ib = new Nid(BitConverter.ToUInt32(hnHdr, 14), FileType);
            // The PC overload counts the rows from this block with pcInTc set, so that call writes
            // nothing.
            int recordCount = BlockProcessor_Data_PropertyContext(allocData, subPointer, bidData, bidSub, nid, parentNid, true);

            // Load the block with the TCROWID records
            List<byte[]> rowMatrix = null;
            bool usedReference = false;
            // A non-zero nid type means the rows are held in a subnode, which is found by
            // searching both B-trees; otherwise they are a heap allocation in this block.
            if (ib.Type != 0)
            {
                rowMatrix = FindTableContextData(bidData, nid, ib, isRoot);
                usedReference = true;
            }
            // With a subnode, rows exist only if the search returned any block; with a heap
            // allocation, only if its index is non-zero.
            bool hasRowMatrix = usedReference ? rowMatrix.Count > 0 : ib.Index != 0;
            if (hasRowMatrix && !usedReference)
                rowMatrix = new List<byte[]> { allocData.Allocations[ib.ZeroIndex] };

            // Fixed block size used to split subnode rows into per-block groups; a heap allocation
            // instead uses its own length, so all its rows fall in one group.
            int blockSize = FileType == FileType.Ost2013 ? 65512 : 8176;
            if (hasRowMatrix && !usedReference)
                blockSize = rowMatrix[0].Length;

            if (!hasRowMatrix)
                return;

            // Convert Allocation into a dictionary matching block index to block for the PC processor
            var blockList = new Dictionary<int, BlockData>();
            // index -1 tells ObjectWriter_TableContext to choose the row block from the row
            // number.
            blockList.Add(0, allocData);
            ObjectWriter_TableContext(blockList, rowMatrix, hnHdr, subPointer, nid, parentNid, bidData, bidSub, blockSize, recordCount, rgbRecord, ibColStart, isRoot, -1);
        }

        /// <summary>
        ///     The data (stored within an XBLOCK or XXBLOCK) is a Table Context (TC) type,
        ///     Property Context (PC) type, or Heap on Node (HN) type
        ///     MS-PST 2.3.3
        /// </summary>
        private void BlockProcessor_Data_XBlock(List<BlockPointer> blockPointers, List<byte[]> blocks, Dictionary<int, BlockData> allocationSets, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, DataStructure parentType, Nid structureLocation, bool isRoot)
        {
            var storageLength = 0;

            // Combine blocks to non-fragmented form
            var normalizedBlocks = new List<byte[]>();
            for (var i = 0; i < blocks.Count; i++)
            {
                byte[] storedData = blocks[i];
                BlockPointer pointer = blockPointers[i];
                byte[] inflatedData;
                uint storedSize = pointer.StoredSize;
                uint inflatedSize = pointer.InflatedSize;
                // Compressed blocks are inflated to their logical size; the others are cut to
                // their stored size, which drops the padding read with them.
                if (storedSize < inflatedSize)
                    inflatedData = Support.InflateBlockData(storedData, storedSize, inflatedSize);
                else
                {
                    inflatedData = new byte[(int)storedSize];
                    Array.Copy(storedData, inflatedData, storedSize);
                }

                // Each member block is decrypted with bidData, the bid passed in for the whole
                // XBLOCK.
                inflatedData = Calculations.DecryptData(EncryptionType, inflatedData, (uint)bidData);

                storageLength = storageLength + inflatedData.Length;
                normalizedBlocks.Add(inflatedData);
            }

            // Extract the first block data information
            byte[] assemblyData = normalizedBlocks[0];
            // Only the first block's header decides the data's kind; later blocks are continuation
            // bytes.
            byte clientSignature = assemblyData[2];
            byte wSig = assemblyData[3];
            if (clientSignature != (byte)ClientSignature.BTreeOnHeapNode && parentType != DataStructure.PropertyContext && parentType != DataStructure.TableContext)
            {
                // OLE Attachment Data 
                if (nid.NidType != NidType.OleObjectData)
                    return;
                // Non-heap data is kept only for OLE object subnodes while an attachment is
                // current; any other raw data is dropped here.
                if (CurrentAttachment == null)
                    return;

                // Blocks are joined in order into one array of their summed length, which becomes
                // the attachment's OLE payload.
                var assembly = new byte[storageLength];
                var position = 0;
                foreach (byte[] normalBlock in normalizedBlocks)
                {
                    Array.Copy(normalBlock, 0, assembly, position, normalBlock.Length);
                    position = position + normalBlock.Length;
                }
                CurrentAttachment.OleAttachment = assembly;
                return;
            }
            // Heap data dispatches on the first block's client type; allocationSets holds only the
            // blocks BlockReader_Data_XBlock parsed as heaps.
            switch (wSig)
            {
                case (byte)ClientSignature.bTypePC:
                    BlockProcessor_Data_PropertyContext(allocationSets, subPointer, bidData, bidSub, nid, parentNid, false);
                    break;
                case (byte)ClientSignature.bTypeTC:
                    DataWriter_TableContext(allocationSets, subPointer, structureLocation, bidData, bidSub, nid, parentNid, isRoot);
                    break;
            }
        }

        /// <summary>
        /// Processes every SIBLOCK entry's block as a child, passing no subnode. Entries start at
        /// byte 8 and are a nid followed by a bid, 8 bytes for ANSI and 16 otherwise. The bid must
        /// be present in _blockPointers, since the indexer throws otherwise. One SiBlock entry is
        /// appended to the chain for the whole loop.
        /// </summary>
        private void BlockProcessor_SiBlock(byte[] data, List<ParentType> parentChain, Nid parentNid, ushort cEnt)
        {
            var i = 8;
            parentChain.Add(ParentType.SiBlock);
            for (var j = 0; j < cEnt; j++)
            {
                var tmpNid = new byte[4];
                Array.Copy(data, i, tmpNid, 0, 4);
                var nid = new Nid(tmpNid, FileType);
                // ANSI reads a 4-byte bid at i+4, otherwise an 8-byte bid at i+8, low bit cleared;
                // in a Unicode block entry 2 starts at 8+2*16 = 40 with its bid at 48.
                ulong bid = GetBid(data, i + 4, i + 8);
                BlockPointer pointer = _blockPointers[bid];
                BlockProcessor(parentChain, bid, 0, nid, parentNid, pointer, null, false);
                int sizeMultiplier = FileType == FileType.Ansi ? 8 : 16;
                i = i + sizeMultiplier;
            }
        }

        /// <summary>
        /// Processes each SLBLOCK entry's data block together with its own subnode block. Entries
        /// follow a 4-byte ANSI or 8-byte Unicode header and are 12 or 24 bytes: nid, data bid,
        /// subnode bid. Bids not in _blockPointers leave the pointers null, and they are passed on
        /// as null.
        /// </summary>
        private void BlockProcessor_SlBlock(byte[] data, List<ParentType> parentChain, Nid parentNid, ushort cEnt)
        {
            parentChain.Add(ParentType.SlBlock);
            var i = FileType == FileType.Ansi ? 4 : 8;
            for (var j = 0; j < cEnt; j++)
            {
                var tmpNid = new byte[4];
                Array.Copy(data, i, tmpNid, 0, 4);
                var nid = new Nid(tmpNid, FileType);
                // ANSI reads the data bid at i+4 and the subnode bid at i+8, 4 bytes each; Unicode
                // reads 8 bytes at i+8 and at i+16.
                ulong bid = GetBid(data, i + 4, i + 8);
                BlockPointer pointer = null;
                BlockPointer subPointer = null;
                if (_blockPointers.ContainsKey(bid))
                    pointer = _blockPointers[bid];
                ulong subBid = GetBid(data, i + 8, i + 16);
                if (subBid != 0 && _blockPointers.ContainsKey(subBid))
                    subPointer = _blockPointers[subBid];
                // Entries with an LTP nid type are not processed here; property values that name
                // such nids are read through BlockReader when needed.
                if (nid.NidType != NidType.Ltp)
                    BlockProcessor(parentChain, bid, subBid, nid, parentNid, pointer, subPointer, false);

                int sizeMultiplier = FileType == FileType.Ansi ? 12 : 24;
                i = i + sizeMultiplier;
            }
        }

        /// <param name="data"> The data block to be processed </param>
        private void BlockProcessor_XBlock(byte[] data, ICollection<ParentType> parentChain, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, ushort cEnt, bool isRoot)
        {
            // Bids start at byte 8 and are 4 bytes for ANSI and 8 otherwise.
            var i = 8;
            parentChain.Add(ParentType.XBlock);

            // Collect only the BrefData's that are going to be used. The 'type' field collected before this
            // is used to determine the layout of the stored data one last time and the rest are discarded
            var tmpRefList = new List<BlockPointer>();
            for (var j = 0; j < cEnt; j++)
            {
                ulong bid = GetBid(data, i);
                if (_blockPointers.ContainsKey(bid))
                {
                    tmpRefList.Add(_blockPointers[bid]);
                    int sizeMultiplier = FileType == FileType.Ansi ? 4 : 8;
                    i = i + sizeMultiplier;
                }
            }

            // Only Data Blocks and the block with the Data Structure type is needed. Feeding only this block in fools
            // the next step of the process to treat the data as non-fragmented
            BlockReader_Data_XBlock(tmpRefList, subPointer, bidData, bidSub, nid, parentNid, isRoot);
        }

        /// <summary>
        /// Reads a block and returns its bytes, or finds nid inside it; property lookups use it
        /// when a value names a subnode. An XBLOCK returns its reassembled payload, SL and SI
        /// blocks are searched for nid, and heap data is decrypted and either returned raw or, for
        /// a PC or TC heap, written as a side effect with null returned. A block failing a size
        /// test falls back to heap handling.
        /// </summary>
        private byte[] BlockReader(ulong bidData, ulong bidSub, Nid nid, Nid parentNid, BlockPointer dataPointer, BlockPointer subPointer, bool isRoot)
        {
            uint compareSize;
            byte[] concreteData = GetBlockData(dataPointer, out compareSize);

            byte clientSignature = concreteData[0];
            byte wSig = concreteData[1];
            var rgbFillLevel = BitConverter.ToUInt16(concreteData, 2);

            byte[] returnData;
            switch (clientSignature)
            {
                // Data Block: bid low bit clear
                case 01: //0x01 XBlock / XXBlock
                {
                    // Same XBLOCK size test as in BlockProcessor: 4 bytes per entry plus 8 for
                    // ANSI, 8*(count+1) otherwise.
                    var xBlockSize = (uint)(FileType == FileType.Ansi ? rgbFillLevel*4 + 8 : (rgbFillLevel + 1)*8);

                    // XBlock test
                    if (compareSize == xBlockSize)
                    {
                        dataPointer.BlockType = BlockType.XBlock;
                        _blockPointers[bidData] = dataPointer;
                        returnData = BlockReader_XBlock(concreteData, rgbFillLevel);
                    }
                        // Heap on Node data
                    else
                    {
                        dataPointer.BlockType = BlockType.DataBlock;
                        _blockPointers[bidData] = dataPointer;
                        returnData = BlockReader_Data_HeapOnNode(concreteData, subPointer, bidData, bidSub, nid, parentNid, isRoot);
                    }
                    break;
                }
                case 02: // 0x02 SLBLOCK / SIBLOCK
                {
                    if (wSig == 0) // SLBLOCK
                    {
                        // Same SLBLOCK size test as in BlockProcessor: 12*count+4 for ANSI,
                        // 24*count+8 otherwise.
                        var slBlockSize = (uint)(FileType == FileType.Ansi ? rgbFillLevel*12 + 4 : rgbFillLevel*24 + 8);
                        if (rgbFillLevel != 0 && compareSize == slBlockSize)
                        {
                            dataPointer.BlockType = BlockType.SlBlock;
                            _blockPointers[bidData] = dataPointer;
                            returnData = BlockReader_SlBlock(concreteData, nid, parentNid, rgbFillLevel);
                        }
                            // Heap on Node data
                        else
                        {
                            dataPointer.BlockType = BlockType.DataBlock;
                            _blockPointers[bidData] = dataPointer;
                            returnData = BlockReader_Data_HeapOnNode(concreteData, subPointer, bidData, bidSub, nid, parentNid, isRoot);
                        }
                    }
                    else // SIBLOCK
                    {
                        // Same SIBLOCK size test as in BlockProcessor: 8*(count+1) for ANSI,
                        // 16*count+8 otherwise.
                        var siBlockSize = (uint)(FileType == FileType.Ansi ? (rgbFillLevel + 1)*8 : rgbFillLevel*16 + 8);
                        if (rgbFillLevel != 0 && compareSize == siBlockSize)
                        {
                            dataPointer.BlockType = BlockType.SiBlock;
                            _blockPointers[bidData] = dataPointer;
                            returnData = BlockReader_SiBlock(concreteData, nid, parentNid, rgbFillLevel);
                        }
                            // Heap on Node data
                        else
                        {
                            dataPointer.BlockType = BlockType.DataBlock;
                            _blockPointers[bidData] = dataPointer;
                            returnData = BlockReader_Data_HeapOnNode(concreteData, subPointer, bidData, bidSub, nid, parentNid, isRoot);
                        }
                    }
                    break;
                }
                // Any other leading byte means heap or raw data.
                default:
                {
                    // HN: Heap on Node data
                    dataPointer.BlockType = BlockType.DataBlock;
                    _blockPointers[bidData] = dataPointer;

                    returnData = BlockReader_Data_HeapOnNode(concreteData, subPointer, bidData, bidSub, nid, parentNid, isRoot);
                    break;
                }
            }

            // Null when an SL or SI block holds no matching nid, or when a PC or TC heap was
            // written instead of returned.
            return returnData;
        }

        /// <summary>
        /// Classifies one member block of an XBLOCK after inflating it and decrypting it with bid.
        /// Block 0 without the heap signature is UnallocatedData; a later non-heap block, or a heap
        /// whose client type is neither of the two literal values, is AllocatedData. A PC heap
        /// yields PropertyContext with a location read from its header, and a TC yields
        /// TableContext with its root heap id. blockData is set for every result except the block-0
        /// non-heap case.
        /// </summary>
        private DataStructure BlockReader_Data_GetStructure(byte[] block, int blockNumber, ulong bid, uint storedSize, uint inflatedSize, out BlockData blockData, out Nid structureLocation)
        {
            bool testTableFormat = true; // Test whether this is a PC/TC or a different format
            blockData = null;
            structureLocation = null;

            // Determine if the block needs to be inflated
            byte[] inflatedBlock;
            if (storedSize < inflatedSize)
                inflatedBlock = Support.InflateBlockData(block, storedSize, inflatedSize);
            else
            {
                // Uncompressed blocks are cut to storedSize, dropping the padding and trailer the
                // caller read.
                inflatedBlock = new byte[(int)storedSize];
                Array.Copy(block, inflatedBlock, storedSize);
            }

            // Decrypt and reduce the block
            //          the CRC in the block is computed using the bid value in the Hblock before it is permuted/encrypted. MS-PST 5.5 Block CRC
            inflatedBlock = Calculations.DecryptData(EncryptionType, inflatedBlock, (uint)bid);
            byte clientSignature = inflatedBlock[2];
            byte wSig = inflatedBlock[3];
            if (clientSignature != (byte)ClientSignature.BTreeOnHeapNode)
            {
                if (blockNumber == 0)
                    return DataStructure.UnallocatedData;
                testTableFormat = false;
            }

            var hid = new Nid(BitConverter.ToUInt32(inflatedBlock, 4), FileType);
            blockData = new BlockData(inflatedBlock);

            // HN Heap on Node, normal data
            if (!testTableFormat || wSig != 188 && wSig != 124)
                return DataStructure.AllocatedData;
            // PC: Property Case type block
            if (wSig == (byte)ClientSignature.bTypePC && blockData.Allocations[hid.ZeroIndex].Length == 8)
            {
                // A PC needs an 8-byte root allocation; structureLocation is still null when the
                // header's id has a zero index.
                structureLocation = BlockReader_Data_PropertyContext(blockData, hid.ZeroIndex);
                return DataStructure.PropertyContext;
            }
            // TC: Table Context type block
            if (wSig != (byte)ClientSignature.bTypeTC)
                return DataStructure.UnallocatedData;
            // For a TC the structure location is the root heap id itself.
            structureLocation = hid;
            return DataStructure.TableContext;
        }

        /// <summary>
        ///     Here the block is identified as being a Heap-on-Node Block Type (MS-PST 2.3.1) and parsed as such
        /// </summary>
        private byte[] BlockReader_Data_HeapOnNode(byte[] data, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, bool isRoot)
        {
            // Decrypted with the block's bid before any header byte is read.
            data = Calculations.DecryptData(EncryptionType, data, (uint)bidData);
            byte clientSig = data[2]; // bClientSig
            byte wSig = data[3];

            //Non-Heap, but reconstruct block target data if a multi-block Heap block - MS-PST 2.3.1.3
            if (clientSig != (byte)ClientSignature.BTreeOnHeapNode)
                return data;

            // PC and TC contents are written through the block processors; on those paths the
            // method returns null.
            var hid = new Nid(BitConverter.ToUInt32(data, 4), FileType);
            var blockData = new BlockData(data);

            // Is the full contents of the data block. MS-PST 2.3.1.4
            if (wSig == (byte)ClientSignature.bTypePC && blockData.Allocations[hid.ZeroIndex].Length == 8)
                BlockProcessor_Data_PropertyContext(blockData, subPointer, bidData, bidSub, nid, parentNid, false);

            if (wSig == (byte)ClientSignature.bTypeTC)
            {
                // Multiple block persistent storage
                if (hid.BlockIndex > 0)
                    return null;
                BlockProcessor_Data_TC_Normal(blockData, subPointer, bidData, bidSub, nid, parentNid, hid.ZeroIndex, isRoot);
            }

            return null;
        }

        /// <summary>
        ///     Extracts the information needed to better parse XBlocks
        /// </summary>
        private Nid BlockReader_Data_PropertyContext(BlockData allocData, int headerPosition)
        {
            // Collect allocation data
            byte[] hnHdr = allocData.Allocations[headerPosition];
            // Reads the 32-bit id at byte 4 of the header allocation and returns it when its index
            // is non-zero, otherwise null.
            var ib = new Nid(BitConverter.ToUInt32(hnHdr, 4), FileType);
            return ib.Index > 0 ? ib : null;
        }

        /// <summary>
        /// Reads each member block's raw bytes, padded to its on-disk size, and classifies block 0;
        /// later blocks are classified only once some block has produced a structure location.
        /// Parsed heaps are kept by block number so heap ids that carry a block index can be
        /// resolved, and block 0's kind becomes the parent structure. Everything then goes to
        /// BlockProcessor_Data_XBlock, which inflates and decrypts the raw blocks itself.
        /// </summary>
        private void BlockReader_Data_XBlock(List<BlockPointer> blockPointers, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, bool isRoot)
        {
            bool xBlockParent = false;
            DataStructure parentStructure = DataStructure.UnallocatedData;
            Nid structureLocation = null;
            var uncompressedBlocks = new List<byte[]>();
            var blockStructures = new Dictionary<int, BlockData>();

            // Collect the data on each block starting with the first
            for (int blockNumber = 0; blockNumber < blockPointers.Count; blockNumber++)
            {
                BlockPointer pointer = blockPointers[blockNumber];
                ulong position = pointer.Position;
                uint storedSize = pointer.StoredSize;
                uint inflatedSize = pointer.InflatedSize;

                // The read length includes trailer and padding as GetBlockSize computes it; the
                // processor later trims each block to its stored size.
                uint blockSize = GetBlockSize(storedSize);
                byte[] block = _buffer.CopyBytes(position, blockSize);
                uncompressedBlocks.Add(block);

                // Later blocks are skipped for classification until xBlockParent has been set by
                // an earlier block.
                if (blockNumber != 0 && !xBlockParent) continue;
                BlockData tmpBlockData;
                Nid tmpLocation;
                // Classification decrypts with the XBLOCK's bid, the same key
                // BlockProcessor_Data_XBlock uses for every member.
                DataStructure tmpData = BlockReader_Data_GetStructure(block, blockNumber, bidData, storedSize, inflatedSize, out tmpBlockData, out tmpLocation);

                // Get the PC/TC structure location and the data structure for the whole
                if (tmpLocation != null)
                {
                    xBlockParent = true;
                    structureLocation = tmpLocation;
                }

                if (tmpBlockData != null)
                    blockStructures.Add(blockNumber, tmpBlockData);

                // First block found for reference type only
                if (blockNumber == 0)
                    parentStructure = tmpData;
            }
            BlockProcessor_Data_XBlock(blockPointers, uncompressedBlocks, blockStructures, subPointer, bidData, bidSub, nid, parentNid, parentStructure, structureLocation, isRoot);
        }

        /// <summary>
        ///     Here the data in the block is checked to see if it contains PC or TC data and that data is processed if it does.
        ///     Otherwise it's returned as a byte[] for the concrete data
        /// </summary>
        private byte[] BlockReader_Data_XBlock(IReadOnlyList<BlockPointer> blockPointers, IReadOnlyList<byte[]> blocks, IReadOnlyList<ulong> bidList, DataStructure parentType)
        {
            var uncompressedBlocks = new List<byte[]>();
            var storageLength = 0; // The size of the data held within the blocks
            for (var i = 0; i < blocks.Count; i++)
            {
                byte[] storedData = blocks[i];
                BlockPointer pointer = blockPointers[i];
                byte[] inflatedData;

                uint storedSize = pointer.StoredSize;
                uint inflatedSize = pointer.InflatedSize;
                if (storedSize < inflatedSize)
                    inflatedData = Support.InflateBlockData(storedData, storedSize, inflatedSize);
                else
                {
                    inflatedData = new byte[(int)storedSize];
                    Array.Copy(storedData, inflatedData, storedSize);
                }

                // Each member is decrypted with its own bid, so bidList must line up with
                // blockPointers and blocks by index.
                inflatedData = Calculations.DecryptData(EncryptionType, inflatedData, (uint)bidList[i]);

                // Setup for the later block assembly
                storageLength = storageLength + inflatedData.Length;
                uncompressedBlocks.Add(inflatedData);
            }

            // Extract the first block data information
            byte[] assemblyData = uncompressedBlocks[0];
            byte clientSignature = assemblyData[2];

            byte[] returnData = null; // Set to the whole data assembly and return it if it's NOT PC or TC type
            // Only raw, non-heap data is joined and returned; when the first block is a heap or
            // the structure is PC or TC, the result is null.
            if (clientSignature != (byte)ClientSignature.BTreeOnHeapNode && parentType != DataStructure.PropertyContext && parentType != DataStructure.TableContext)
            {
                // Blocks are joined in order: members of 8176, 8176 and 100 bytes give a
                // 16452-byte result.
                returnData = new byte[storageLength];
                var position = 0;
                foreach (byte[] normalBlock in uncompressedBlocks)
                {
                    Array.Copy(normalBlock, 0, returnData, position, normalBlock.Length);
                    position = position + normalBlock.Length;
                }
            }
            return returnData;
        }

        /// <summary>
        ///     The SIBlock is an encrypted data block collection of SLBlocks
        /// </summary>
        private byte[] BlockReader_SiBlock(byte[] data, Nid nidToMatch, Nid parentNid, ushort cEnt)
        {
            // Entries start at byte 8, 8 bytes for ANSI and 16 otherwise; the first entry whose
            // nid equals nidToMatch is read through BlockReader and returned, so later matches are
            // never seen.
            int i = 8;
            for (var j = 0; j < cEnt; j++)
            {
                var tmpNid = new byte[4];
                Array.Copy(data, i, tmpNid, 0, 4);
                var nid = new Nid(tmpNid, FileType);
                if (nid.Equals(nidToMatch))
                {
                    ulong bid = GetBid(data, i + 4, i + 8);
                    // The indexer throws when the matched bid is not in _blockPointers.
                    BlockPointer pointer = _blockPointers[bid];
                    return BlockReader(bid, 0, nid, parentNid, pointer, null, false);
                }

                int sizeMultiplier = FileType == FileType.Ansi ? 8 : 16;
                i = i + sizeMultiplier;
            }

            // Null when no entry matches.
            return null;
        }

        /// <summary>
        ///     An SLBlock (Subnode Leaf Block) is encoded like an XBlock
        /// </summary>
        private byte[] BlockReader_SlBlock(byte[] data, Nid nidToMatch, Nid parentNid, ushort cEnt)
        {
            // Entries follow a 4-byte ANSI or 8-byte Unicode header and are 12 or 24 bytes long.
            int i = FileType == FileType.Ansi ? 4 : 8;
            // Block count are (1,526 ANSI / 682 Unicode) for all data blocks in the chain
            for (var j = 0; j < cEnt; j++)
            {
                var tmpNid = new byte[4];
                Array.Copy(data, i, tmpNid, 0, 4);
                var nid = new Nid(tmpNid, FileType);

                // Found the data
                if (nid.Equals(nidToMatch))
                {
                    ulong bid = GetBid(data, i + 4, i + 8);
                    BlockPointer dataPointer = null;
                    if (_blockPointers.ContainsKey(bid))
                        dataPointer = _blockPointers[bid];
                    // From MS-PST 2.2.2.8.3.3.1, points to a valid SLBLOCK or SIBLOCK
                    ulong bidSub = GetBid(data, i + 8, i + 16);
                    BlockPointer subnodePointer = null;
                    if (bidSub != 0 && _blockPointers.ContainsKey(bidSub))
                        subnodePointer = _blockPointers[bidSub];

                    // A match whose data and subnode bids are both unknown is passed over, and the
                    // scan continues with the next entry.
                    if (dataPointer != null || subnodePointer != null)
                        return BlockReader(bid, bidSub, nid, parentNid, dataPointer, subnodePointer, false);
                }

                int sizeMultiplier = FileType == FileType.Ansi ? 12 : 24;
                i = i + sizeMultiplier;
            }
            // Null when no usable entry matched.
            return null;
        }

        /// <summary>
        ///     An XBlock (External Block) is used when the amount of external data in the HID is over 8KB
        ///     Since the data is splayed over multiple blocks we have to reconstitute it into a single byte array should it
        ///     actually do so.
        /// </summary>
        private byte[] BlockReader_XBlock(byte[] data, ushort cEnt)
        {
            // matchBids and tmpRefList grow together, so index j names the same block in both.
            var matchBids = new List<ulong>();
            int i = 8;
            var tmpRefList = new List<BlockPointer>();
            for (var j = 0; j < cEnt; j++)
            {
                ulong bid = GetBid(data, i);
                if (_blockPointers.ContainsKey(bid))
                {
                    tmpRefList.Add(_blockPointers[bid]);
                    matchBids.Add(bid);
                }
                int sizeMultiplier = FileType == FileType.Ansi ? 4 : 8;
                i = i + sizeMultiplier;
            }

            // Confirm lead is data block or structure but others are sequential data holding blocks
            DataStructure structure = DataStructure.UnallocatedData;
            var rawBlocks = new List<byte[]>();
            for (var j = 0; j < tmpRefList.Count; j++)
            {
                BlockPointer pointer = tmpRefList[j];
                ulong position = pointer.Position;
                uint storedSize = pointer.StoredSize;
                uint inflatedSize = pointer.InflatedSize;

                // Raw bytes include padding; inflation and decryption are done by
                // BlockReader_Data_XBlock.
                uint blockSize = GetBlockSize(storedSize);
                byte[] blockBytes = _buffer.CopyBytes(position, blockSize);
                rawBlocks.Add(blockBytes);

                // Only the first block is considered for the structure type
                if (j == 0)
                {
                    BlockData blockData;
                    Nid structureLocation;
                    // Only the first found block is classified, using its own bid; if no bid was
                    // found the loop never runs and the structure stays UnallocatedData.
                    structure = BlockReader_Data_GetStructure(blockBytes, j, matchBids[j], storedSize, inflatedSize, out blockData, out structureLocation);
                }
            }

            return BlockReader_Data_XBlock(tmpRefList, rawBlocks, matchBids, structure);
        }

        //=======
        // Common
        //=======
        /// <summary>
        ///     Here the block pointers begin to be collected.
        /// </summary>
        private void CollectBlockPointers(Bref bref)
        {
            // Till gone through all entries in the BTPAGE collect the BREFs - Both for the ANSI and Unicode style BTPAGEs
            //      but they are applied differently in the way the data is layed out
            byte[] pageBytes = _buffer.CopyBytes(bref.Ib, _pageSize);
            // The trailer drives the loop: cEnt entries, cbEnt bytes apart, with cLevel above 0 on
            // intermediate pages.
            uint cEnt;
            uint cbEnt;
            uint cLevel;
            ushort pType;
            // An unsupported file type makes GetTrailerValues fail, and the page's bytes go into
            // the exception text.
            if (!GetTrailerValues(pageBytes, FileType, out cEnt, out cbEnt, out cLevel, out pType))
                throw new Exception("Unable to get trailer data for page data: /r/n" + Support.StringifyBytes(pageBytes, 0, _pageSize));

            uint i = 0;
            for (var ulCount = 0; ulCount < cEnt; ulCount++)
            {
                if (cLevel > 0)
                {
                    // Intermediate entries are a key followed by a BREF, so the BREF starts 4
                    // bytes in for ANSI and 8 otherwise; each child page is read by recursion,
                    // depth first.
                    uint offset = (uint)(FileType == FileType.Ansi ? 4 : 8);
                    bref = GetBrefData(pageBytes, i + offset);
                    CollectBlockPointers(bref);
                }
                else
                {
                    // Leaf pages of other types are ignored; only block B-tree entries are
                    // recorded.
                    if (pType == (byte)PageType.BlockBTree)
                    {
                        // A leaf entry begins with the BREF; the 16-bit stored size follows at +8
                        // for ANSI and +16 otherwise.
                        bref = GetBrefData(pageBytes, i);
                        int offset = FileType == FileType.Ansi ? 8 : 16;
                        var size = BitConverter.ToUInt16(pageBytes, (int)i + offset);
                        ushort inflatedSize = 0;
                        // Only OST 2013 entries carry an inflated size, at +18. Elsewhere it stays
                        // 0, so stored < inflated never holds and no block of those files is
                        // inflated.
                        if (FileType == FileType.Ost2013)
                            inflatedSize = BitConverter.ToUInt16(pageBytes, (int)i + 18);

                        // Setup new block pointer
                        var pointer = new BlockPointer { Position = bref.Ib, StoredSize = size, InflatedSize = inflatedSize };
                        // Add throws on a repeated bid; bids are keyed with the low bit cleared by
                        // GetBid.
                        _blockPointers.Add(bref.Bid, pointer);
                    }
                }

                // Entries are cbEnt bytes apart at every level.
                i = i + cbEnt;
            }
        }

        /// <summary>
        /// Fills gaps in CurrentAttachment from the attachment-table row stored under
        /// attachmentNid, then removes that row so it is used once. A field counts as a gap when
        /// the size is 0, a string is null or empty, no flags are set, the method is None, or the
        /// rendering position is uint.MaxValue; values set by the attachment's own properties win.
        /// CurrentAttachment must be non-null; with no stored row nothing changes.
        /// </summary>
        private void CopyAttachmentTableData(uint attachmentNid)
        {
            if (_attachmentTableData.ContainsKey(attachmentNid))
            {
                EmailAttachment tableEmailAttachment = _attachmentTableData[attachmentNid];
                if (CurrentAttachment.Size == 0)
                    CurrentAttachment.Size = tableEmailAttachment.Size;
                if (string.IsNullOrEmpty(CurrentAttachment.Filename))
                    CurrentAttachment.Filename = tableEmailAttachment.Filename;
                if (!CurrentAttachment.Flags.Any())
                    CurrentAttachment.Flags = tableEmailAttachment.Flags;
                if (CurrentAttachment.AttachmentMethod == AttachmentMethod.None)
                    CurrentAttachment.AttachmentMethod = tableEmailAttachment.AttachmentMethod;
                if (string.IsNullOrEmpty(CurrentAttachment.Pathname))
                    CurrentAttachment.Pathname = tableEmailAttachment.Pathname;
                if (CurrentAttachment.RenderingPosition == uint.MaxValue)
                    CurrentAttachment.RenderingPosition = tableEmailAttachment.RenderingPosition;

                _attachmentTableData.Remove(attachmentNid);
            }
        }


        /// <summary>
        /// Builds a hex entry id: eight zeros, the hex text of the store's PidTagRecordKey, then
        /// the node's first four nid bytes reversed, read as a 32-bit value and formatted by
        /// Bytes.HexInt. Without a record key in _messageStoreInfo it returns an empty string.
        /// WalkTheBlocks compares the result with _searchId and stores it in each MessageData.
        /// </summary>
        private string CreateEntryId(Nid nid)
        {
            if (!_messageStoreInfo.ContainsKey(PropertyIdentifier.PidTagRecordKey))
                return string.Empty;

            var storeId = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary((byte[])_messageStoreInfo[PropertyIdentifier.PidTagRecordKey]).ToString();

            byte[] nidBytes = nid.Bytes;
            var reversedNidBytes = new byte[4];
            Array.Copy(nidBytes, reversedNidBytes, 4);
            Array.Reverse(reversedNidBytes);
            string nidHex = Bytes.HexInt(BitConverter.ToUInt32(reversedNidBytes, 0), false);

            return "00000000" + storeId + nidHex;
        }

        //=============
        // Data Writers
        //=============
        /// <summary>
        ///     Processor for the Property Context Block
        /// </summary>
        /// <param name="nid"> If this pertains to a specific message use the nid otherwise it is null </param>
        private void DataWriter_PropertyContext(IReadOnlyDictionary<int, BlockData> allocationSets, BlockPointer subPointer, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, byte[] pcTable, int pcRecordCount, int recordLength)
        {
            // Only normal messages, folders, attachments and the internal message-store node are
            // written; every other nid returns before any state changes.
            if (nid.NidType != NidType.NormalMessage && nid.NidType != NidType.NormalFolder && nid.NidType != NidType.Attachment
                && (nid.NidType != NidType.Internal || nid.SpecialInterestNid != SpecialInterestNid.MessageStore))
                return;

            Folder currentFolder = null;
            // The parent nid value as a decimal string is the key into Folders, both for linking
            // folders and for a message's folder.
            string parentFolderkey = parentNid.Value.ToString();
            if (nid.NidType == NidType.NormalMessage)
            {
                // Each message node starts a fresh Email, which becomes the target for every later
                // property and for its subnodes.
                CurrentMessage = new Email();
                CurrentMessage.EntryId = CreateEntryId(nid);

                if (parentNid.NidType == NidType.NormalFolder)
                // Emails get linked back to their original folder 
                {
                    // A folder parent marks a top-level message: attachment state and the
                    // per-message attachment-table data are reset here, before the subnodes that
                    // fill them are processed.
                    _isRootMessage = true;
                    CurrentAttachment = null;
                    _attachmentTableData = new Dictionary<uint, EmailAttachment>();
                    if (Folders.ContainsKey(parentFolderkey))
                        CurrentMessage.Folder = Folders[parentFolderkey];
                }
                else // Emails are normally linked to folders, but attachment emails are been encapsulated within an attachment
                {
                    // Any other parent marks a message embedded in an attachment. It takes the
                    // folder of the last message in _messages, which throws if that map is empty.
                    _isRootMessage = false;
                    var overallParent = _messages.Last().Value;
                    CurrentMessage.Folder = overallParent.Folder;
                }
            }

            // A new attachment replaces CurrentAttachment and stays current for its subnodes, such
            // as OLE data or an embedded message.
            if (nid.NidType == NidType.Attachment)
                CurrentAttachment = new EmailAttachment();

            if (nid.NidType == NidType.NormalFolder)
            {
                currentFolder = new Folder();
                // A non-root folder needs its parent already in Folders, since the indexer throws
                // otherwise, and registers itself as a child of that parent once.
                if (nid.SpecialInterestNid != SpecialInterestNid.RootFolder)
                {
                    currentFolder.ParentKey = parentFolderkey;
                    currentFolder.Parent = Folders[parentFolderkey].DisplayName;

                    var currentFolderKey = nid.Value.ToString();
                    if (!Folders[parentFolderkey].Children.Contains(currentFolderKey))
                        Folders[parentFolderkey].AddChild(currentFolderKey);
                }
                else
                    RootFolder = parentFolderkey;
            }

            // Handle completion of the recipient record
            byte[] recSchedule = null;
            // Distribution-list members and their one-off data are gathered across the record loop
            // and combined after it, so their order among the records does not matter.
            List<byte[]> recipientList = null;
            List<byte[]> distributionList = null;
            // Each record is recordLength bytes: property id, property type, then a 4-byte field
            // holding either the value itself or a heap or subnode reference.
            for (var j = 0; j < pcRecordCount; j++)
            {
                var rgChunk1 = BitConverter.ToUInt16(pcTable, j*recordLength);
                var rgChunk2 = BitConverter.ToUInt16(pcTable, j*recordLength + 2);
                var propertyType = (PropertyType)rgChunk2;
                var valueHnidNid = new Nid(BitConverter.ToUInt32(pcTable, j*recordLength + 4), FileType);

                // The value is resolved before the identifier, so referenced data is read even for
                // properties no branch below uses.
                object emailValue = GetEmailPropertyFromPc(propertyType, valueHnidNid, bidData, bidSub, parentNid, subPointer, allocationSets);
                // Known tags map to their enum member; a result equal to 0 sends the record down
                // the named-property path.
                PropertyIdentifier propertyId = GetPropertyIdentifier(rgChunk1);

                // Non-enum based property id
                if (propertyId == 0)
                {
                    // Looks the id up in the named-property map built from the name-to-id node.
                    NamedProperty namedProp = GetNamedProperty(rgChunk1);
                    if (namedProp.IsNull())
                    {
                        // I has a wPropId that is not in the well known(mapped) named prop list and is not in type(neither named(PropertyIdentifier) nor mapped(NamedProperty))
                        var lpId = (uint)((rgChunk1 << 16) + rgChunk2);
                        // An id with no named mapping is kept as a raw message property keyed by
                        // id in the high 16 bits and type in the low 16, first value wins: id
                        // 0x8010 with type 0x001F gives 0x8010001F.
                        if (CurrentMessage != null && !CurrentMessage.Properties.ContainsKey(lpId))
                            CurrentMessage.Properties.Add(lpId, emailValue);
                    }
                    else
                    {
                        // A mapped named property records this value and its type before it is
                        // routed.
                        namedProp.Value = emailValue;
                        namedProp.Type = rgChunk2;
                        // Guid assigned name, assign it

                        if (string.IsNullOrEmpty(namedProp.Name))
                        {
                            // A property without a name is routed by its property-set GUID. For
                            // known sets, a lid defined in the set's enum gives the name and may
                            // fill a typed field instead of the generic list.
                            string strGuid = PropertySets.GetNameForGuid(namedProp.Guid);
                            if (!string.IsNullOrEmpty(strGuid))
                            {
                                switch (strGuid)
                                {
                                    case "PSETID_Address":
                                    {
                                        // Address set: member lists are held for
                                        // ExtractDistributionList, e-mail and address fields go to
                                        // ContactData, and any other defined lid is kept as a
                                        // named property.
                                        if (Enum.IsDefined(typeof(AddressPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (AddressPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                            switch (pId)
                                            {
                                                case AddressPropertyIdentifier.PidLidDistributionListMembers:
                                                    distributionList = GetByteArrayPropertyAsMultipleByteArrays(propertyType, emailValue);
                                                    break;
                                                case AddressPropertyIdentifier.PidLidDistributionListOneOffMembers:
                                                    recipientList = GetByteArrayPropertyAsMultipleByteArrays(propertyType, emailValue);
                                                    break;
                                                case AddressPropertyIdentifier.PidLidEmail1DisplayName:
                                                    // A null value yields an empty string, because ??
                                                    // binds to the null in the false branch; any other
                                                    // value is stored through ToString.
                                                    CurrentMessage.ContactData.ContactEmailDisplayAs = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidEmail1EmailAddress:
                                                    CurrentMessage.ContactData.ContactEmail = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidEmail2DisplayName:
                                                    CurrentMessage.ContactData.ContactEmail2DisplayAs = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidEmail2EmailAddress:
                                                    CurrentMessage.ContactData.ContactEmail2 = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidEmail3DisplayName:
                                                    CurrentMessage.ContactData.ContactEmail3DisplayAs = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidEmail3EmailAddress:
                                                    CurrentMessage.ContactData.ContactEmail3 = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidHomeAddress:
                                                    CurrentMessage.ContactData.HomeAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidInstantMessagingAddress:
                                                    CurrentMessage.ContactData.InstantMessengerAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidOtherAddress:
                                                    CurrentMessage.ContactData.OtherAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AddressPropertyIdentifier.PidLidWorkAddress:
                                                    CurrentMessage.ContactData.BusinessAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                default:
                                                    if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                        CurrentMessage.NamedProperties.Add(namedProp);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                CurrentMessage.NamedProperties.Add(namedProp);
                                        }
                                        break;
                                    }
                                    case "PSETID_Appointment":
                                    {
                                        // Appointment set: values are cast straight to int, bool,
                                        // DateTime or byte[], so a value of another type throws
                                        // InvalidCastException; times are converted to local time.
                                        if (Enum.IsDefined(typeof(AppointmentPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (AppointmentPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                            switch (pId)
                                            {
                                                case AppointmentPropertyIdentifier.PidLidAppointmentColor:
                                                    CurrentMessage.Label = (int)emailValue;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentDuration:
                                                    CurrentMessage.AppointmentData.Duration = (int)emailValue;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentEndWhole:
                                                    CurrentMessage.AppointmentData.EndTime = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentRecur:
                                                    recSchedule = (byte[])emailValue;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentStartWhole:
                                                    CurrentMessage.AppointmentData.StartTime = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentStateFlags:
                                                    CurrentMessage.AppointmentData.MeetingStatus = (int)emailValue;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentSubType:
                                                    CurrentMessage.AppointmentData.IsAllDayEvent = (bool)emailValue;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentTimeZoneDefinitionStartDisplay:
                                                    CurrentMessage.AppointmentData.StartTimeZone = Support.GetTimeZoneDefinition((byte[])emailValue);
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidAppointmentTimeZoneDefinitionEndDisplay:
                                                    CurrentMessage.AppointmentData.EndTimeZone = Support.GetTimeZoneDefinition((byte[])emailValue);
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidLocation:
                                                    CurrentMessage.AppointmentData.Location = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidRecurrencePattern:
                                                    CurrentMessage.AppointmentData.RecurrencePattern = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidRecurrenceType:
                                                    CurrentMessage.AppointmentData.RecurrenceType = (RecurrenceType)(int)emailValue;
                                                    break;
                                                case AppointmentPropertyIdentifier.PidLidRecurring:
                                                    CurrentMessage.AppointmentData.IsRecurring = (bool)emailValue;
                                                    break;
                                                default:
                                                    if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                        CurrentMessage.NamedProperties.Add(namedProp);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                CurrentMessage.NamedProperties.Add(namedProp);
                                        }
                                        break;
                                    }
                                    case "PSETID_CalendarAssistant":
                                    {
                                        // Calendar-assistant properties only gain a name and are
                                        // always added to NamedProperties, never to typed fields.
                                        if (Enum.IsDefined(typeof(CalendarAssistantPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (CalendarAssistantPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                        }
                                        if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                            CurrentMessage.NamedProperties.Add(namedProp);
                                        break;
                                    }
                                    case "PSETID_Common":
                                    {
                                        // Common set: start and end times go to TaskData and the
                                        // reminder time to FlagDueBy, in local time; companies are
                                        // split into strings.
                                        if (Enum.IsDefined(typeof(CommonPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (CommonPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                            switch (pId)
                                            {
                                                case CommonPropertyIdentifier.PidLidCommonEnd:
                                                    CurrentMessage.TaskData.CommonEndTime = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case CommonPropertyIdentifier.PidLidCommonStart:
                                                    CurrentMessage.TaskData.CommonStartTime = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case CommonPropertyIdentifier.PidLidCompanies:
                                                    CurrentMessage.TaskData.Companies = GetByteArrayPropertyAsMultipleStrings(propertyType, emailValue);
                                                    break;
                                                case CommonPropertyIdentifier.PidLidPrivate:
                                                    CurrentMessage.IsPrivate = (bool)emailValue;
                                                    break;
                                                case CommonPropertyIdentifier.PidLidReminderSignalTime:
                                                    CurrentMessage.FlagDueBy = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                default:
                                                    if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                        CurrentMessage.NamedProperties.Add(namedProp);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                CurrentMessage.NamedProperties.Add(namedProp);
                                        }
                                        break;
                                    }
                                    case "PSETID_Log":
                                    {
                                        // Log set: journal start and end times and type strings go
                                        // to JournalData.
                                        if (Enum.IsDefined(typeof(LogPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (LogPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                            switch (pId)
                                            {
                                                case LogPropertyIdentifier.PidLidLogEnd:
                                                    CurrentMessage.JournalData.EndTime = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case LogPropertyIdentifier.PidLidLogStart:
                                                    CurrentMessage.JournalData.StartTime = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case LogPropertyIdentifier.PidLidLogType:
                                                    CurrentMessage.JournalData.JournalType = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case LogPropertyIdentifier.PidLidLogTypeDesc:
                                                    CurrentMessage.JournalData.JournalTypeDescription = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                default:
                                                    if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                        CurrentMessage.NamedProperties.Add(namedProp);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                CurrentMessage.NamedProperties.Add(namedProp);
                                        }
                                        break;
                                    }
                                    case "PSETID_Meeting":
                                    {
                                        // Meeting properties only gain a name and are added to
                                        // NamedProperties.
                                        if (Enum.IsDefined(typeof(MeetingPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (MeetingPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                        }
                                        if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                            CurrentMessage.NamedProperties.Add(namedProp);
                                        break;
                                    }
                                    case "PSETID_Note":
                                    {
                                        // Note properties only gain a name and are added to
                                        // NamedProperties.
                                        if (Enum.IsDefined(typeof(NotePropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (NotePropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                        }
                                        if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                            CurrentMessage.NamedProperties.Add(namedProp);
                                        break;
                                    }
                                    case "PSETID_Task":
                                    {
                                        // Task set: values fill TaskData, with integer codes cast
                                        // to TaskState, TaskStatus and TaskOwnership.
                                        if (Enum.IsDefined(typeof(TaskPropertyIdentifier), namedProp.Lid))
                                        {
                                            var pId = (TaskPropertyIdentifier)namedProp.Lid;
                                            namedProp.Name = pId.ToString();
                                            switch (pId)
                                            {
                                                case TaskPropertyIdentifier.PidLidPercentComplete:
                                                    // Percent complete must already be a double and is
                                                    // rounded to 15 decimal places.
                                                    CurrentMessage.TaskData.PercentComplete = Math.Round((double)emailValue, 15);
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskActualEffort:
                                                    CurrentMessage.TaskData.ActualWork = (int)emailValue;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskComplete:
                                                    CurrentMessage.TaskData.IsTaskCompleted = (bool)emailValue;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskDateCompleted:
                                                    CurrentMessage.TaskData.CompletedDate = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskDueDate:
                                                    CurrentMessage.TaskData.DueDate = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskEstimatedEffort:
                                                    CurrentMessage.TaskData.TotalWork = (int)emailValue;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskStartDate:
                                                    CurrentMessage.TaskData.StartDate = ((DateTime)emailValue).ToLocalTime();
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskState:
                                                    CurrentMessage.TaskData.DelegationState = (TaskState)(int)emailValue;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskStatus:
                                                    CurrentMessage.TaskData.Status = (TaskStatus)(int)emailValue;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTeamTask:
                                                    CurrentMessage.TaskData.IsTeamTask = (bool)emailValue;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskLastDelegate:
                                                    CurrentMessage.TaskData.Delegator = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskOwner:
                                                    CurrentMessage.TaskData.Owner = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                                                    break;
                                                case TaskPropertyIdentifier.PidLidTaskOwnership:
                                                    CurrentMessage.TaskData.Ownership = (TaskOwnership)(int)emailValue;
                                                    break;
                                                default:
                                                    if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                        CurrentMessage.NamedProperties.Add(namedProp);
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                                CurrentMessage.NamedProperties.Add(namedProp);
                                        }
                                        break;
                                    }
                                    // A recognised set name without its own branch adds the
                                    // property unchanged.
                                    default:
                                        if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                            CurrentMessage.NamedProperties.Add(namedProp);
                                        break;
                                }
                            }
                            else if (!CurrentMessage.NamedProperties.Contains(namedProp))
                                CurrentMessage.NamedProperties.Add(namedProp);
                        }
                        else if (namedProp.Name == "Keywords")
                        {
                            // A named property whose name is Keywords is split into strings and
                            // appended to the message's keywords.
                            List<string> keywords = GetByteArrayPropertyAsMultipleStrings(propertyType, emailValue);
                            CurrentMessage.Keywords.AddRange(keywords);
                        }
                        // The null-conditional skips this add when no message is current.
                        CurrentMessage?.NamedProperties.Add(namedProp);
                    }
                }
                else
                {
                    switch (propertyId)
                    {
                        // Known tags write straight to the current message, attachment, folder or
                        // store fields; most branches cast the value to an exact type, so a
                        // mismatch throws.
                        case PropertyIdentifier.PidTagBody:
                            CurrentMessage.Content = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagBodyHtml:
                            // HTML body bytes are decoded as UTF-8; a missing value gives an empty
                            // string.
                            CurrentMessage.HtmlContent = emailValue == null ? string.Empty : Encoding.UTF8.GetString((byte[])emailValue);
                            break;
                        case PropertyIdentifier.PidTagClientSubmitTime:
                            // Dates from GetEmailPropertyFromPc have an unspecified kind, which
                            // ToLocalTime treats as UTC before converting.
                            CurrentMessage.Sent = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagConversationIndex:
                            CurrentMessage.ConversationIndex = GetByteStringProperty(propertyType, emailValue);
                            break;
                        case PropertyIdentifier.PidTagConversationTopic:
                            CurrentMessage.ConversationTopic = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagCreationTime:
                            // Creation time is taken only for message nodes, so attachment and
                            // folder records do not overwrite it.
                            if (nid.NidType == NidType.NormalMessage)
                                CurrentMessage.Created = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagCreatorName:
                        // Creator and last modifier both write Author, so whichever record comes
                        // later wins.
                        case PropertyIdentifier.PidTagLastModifierName:
                            CurrentMessage.Author = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagFlagStatus:
                            var flagStatus = (int)emailValue;
                            // 2 maps to Marked, 1 to Complete, any other value to an empty string.
                            CurrentMessage.FlagStatus = flagStatus == 2 ? "Marked" : flagStatus == 1 ? "Complete" : string.Empty;
                            break;
                        case PropertyIdentifier.PidTagIconIndex:
                            var icon = (int)emailValue;
                            // -1 becomes uint.MaxValue; other values are kept as they are.
                            CurrentMessage.IconIndex = icon == -1 ? uint.MaxValue : icon;
                            break;
                        case PropertyIdentifier.PidTagInReplyToId:
                            CurrentMessage.InReplyToId = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagImportance:
                            CurrentMessage.Importance = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagInternetMessageId:
                            CurrentMessage.InternetMessageId = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagLastModificationTime:
                            // The same tag updates the message or the folder depending on the node
                            // type.
                            if (nid.NidType == NidType.NormalMessage)
                                CurrentMessage.LastModified = ((DateTime)emailValue).ToLocalTime();
                            else if (nid.NidType == NidType.NormalFolder)
                                currentFolder.LastModified = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagLastVerbExecuted:
                            CurrentMessage.LastVerbExecuted = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagLastVerbExecutionTime:
                            CurrentMessage.LastVerbExecutionTime = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagMessageClass:
                            CurrentMessage.MessageClass = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagMessageCodepage:
                            CurrentMessage.MessageCodePage = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagMessageDeliveryTime:
                            CurrentMessage.Received = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagMessageFlags:
                            CurrentMessage.MessageFlags = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagMessageSize:
                            // Size is taken only from message nodes.
                            if (nid.NidType == NidType.NormalMessage)
                                CurrentMessage.Size = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagNativeBody:
                            CurrentMessage.BodyType = (NativeBodyType)(int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagOriginatorDeliveryReportRequested:
                            CurrentMessage.DeliveryReceipt = (bool)emailValue;
                            break;
                        case PropertyIdentifier.PidTagRtfCompressed:
                            var compRtfData = (byte[])emailValue;
                            byte[] orgRtfData;
                            // Decompresser returns the RTF text and outputs the decompressed
                            // bytes; both are kept on the message.
                            CurrentMessage.RtfContent = Decompresser.DecompressRtf(compRtfData, out orgRtfData);
                            CurrentMessage.RtfBytes = orgRtfData;
                            break;
                        case PropertyIdentifier.PidTagSenderAddrType:
                            CurrentMessage.From.AddressType = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSenderEmailAddress:
                            CurrentMessage.From.EmailAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSenderEntryId:
                            CurrentMessage.From.EntryId = GetByteStringProperty(propertyType, emailValue);
                            break;
                        case PropertyIdentifier.PidTagSenderName:
                            CurrentMessage.From.Name = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSenderSearchKey:
                            CurrentMessage.From.SearchKey = GetByteStringProperty(propertyType, emailValue);
                            break;
                        case PropertyIdentifier.PidTagSenderSmtpAddress:
                            CurrentMessage.From.SmtpAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSensitivity:
                            CurrentMessage.Sensitivity = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagSentRepresentingAddrType:
                            CurrentMessage.From.SentRepresentingAddressType = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSentRepresentingEmailAddress:
                            CurrentMessage.From.SentRepresentingEmailAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSentRepresentingEntryId:
                        case PropertyIdentifier.PidTagSentMailEntryId:
                            CurrentMessage.From.SentRepresentingEntryId = GetByteStringProperty(propertyType, emailValue);
                            break;
                        case PropertyIdentifier.PidTagSentRepresentingName:
                            CurrentMessage.From.SentRepresentingName = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSentRepresentingSearchKey:
                            CurrentMessage.From.SentRepresentingSearchKey = GetByteStringProperty(propertyType, emailValue);
                            break;
                        case PropertyIdentifier.PidTagSentRepresentingSmtpAddress:
                            CurrentMessage.From.SentRepresentingSmtpAddress = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSubject:
                            // The subject is cleaned before it is stored, and the cleaned text
                            // also drives the file name, built with the msg extension.
                            var subject = (emailValue != null ? Support.CleanString(emailValue.ToString()) : null) ?? string.Empty;
                            CurrentMessage.Subject = subject;
                            CurrentMessage.Filename = Support.FileTitleFromSubject(subject, "msg");
                            break;
                        case PropertyIdentifier.PidTagSubjectPrefix:
                            CurrentMessage.SubjectPrefix = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagTransportMessageHeaders:
                            CurrentMessage.MessageHeaders = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAssistant:
                            CurrentMessage.ContactData.AssistantName = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAssistantTelephoneNumber:
                            CurrentMessage.ContactData.AssistantPhone = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagBirthday:
                            CurrentMessage.ContactData.Birthday = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagBusinessFaxNumber:
                            CurrentMessage.ContactData.BusinessFax = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagBusinessHomePage:
                            CurrentMessage.ContactData.BusinessHomePage = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagBusinessTelephoneNumber:
                            CurrentMessage.ContactData.BusinessPhone = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagBusiness2TelephoneNumber:
                            CurrentMessage.ContactData.BusinessPhone2 = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagCellularTelephoneNumber:
                            CurrentMessage.ContactData.CellularPhone = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagCompanyMainPhoneNumber:
                            CurrentMessage.ContactData.CompanyMainPhone = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagCompanyName:
                            CurrentMessage.ContactData.Company = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagCustomerId:
                            CurrentMessage.ContactData.CustomerId = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagDepartmentName:
                            CurrentMessage.ContactData.DepartmentName = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagDisplayName:
                            // The display name goes to contact data, folder, store name or
                            // attachment by node type; any other node keeps it in store info once.
                            string displayname = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            if (nid.NidType == NidType.NormalMessage)
                                CurrentMessage.ContactData.DisplayName = displayname;
                            else if (nid.NidType == NidType.NormalFolder)
                                currentFolder.DisplayName = displayname;
                            else if (nid.NidType == NidType.Internal && nid.SpecialInterestNid == SpecialInterestNid.MessageStore)
                                PstDisplayName = displayname;
                            else if (nid.NidType == NidType.Attachment)
                                CurrentAttachment.DisplayName = displayname;
                            else
                            {
                                if (!_messageStoreInfo.ContainsKey(propertyId))
                                    _messageStoreInfo.Add(propertyId, displayname);
                            }
                            break;
                        case PropertyIdentifier.PidTagDisplayNamePrefix:
                            CurrentMessage.ContactData.DisplayNamePrefix = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagGovernmentIdNumber:
                            CurrentMessage.ContactData.GovernmentId = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagHomeFaxNumber:
                            CurrentMessage.ContactData.HomeFax = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagHomeTelephoneNumber:
                            CurrentMessage.ContactData.HomePhone = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagHome2TelephoneNumber:
                            CurrentMessage.ContactData.HomePhone2 = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagManagerName:
                            CurrentMessage.ContactData.ManagerName = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagOfficeLocation:
                            CurrentMessage.ContactData.OfficeLocation = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagPersonalHomePage:
                            CurrentMessage.ContactData.PersonalHomePage = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagSpouseName:
                            CurrentMessage.ContactData.Spouse = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagTitle:
                            CurrentMessage.ContactData.JobTitle = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagWeddingAnniversary:
                            CurrentMessage.ContactData.WeddingAnniversary = ((DateTime)emailValue).ToLocalTime();
                            break;
                        case PropertyIdentifier.PidTagAttachDataBinary:
                            // Object-typed values are skipped; any other type becomes the
                            // attachment's bytes.
                            if (propertyType != PropertyType.PtypObject)
                                CurrentAttachment.Attachment = (byte[])emailValue;
                            break;
                        case PropertyIdentifier.PidTagAttachContentId:
                            CurrentAttachment.ContentId = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachContentLocation:
                            CurrentAttachment.ContentLocation = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachFilename:
                            CurrentAttachment.Filename = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachLongFilename:
                            CurrentAttachment.LongFilename = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachLongPathname:
                            CurrentAttachment.LongPathname = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachMethod:
                            // Cast through uint, so a negative int keeps its bit pattern.
                            CurrentAttachment.AttachmentMethod = (AttachmentMethod)((uint)(int)emailValue);
                            break;
                        case PropertyIdentifier.PidTagAttachMimeTag:
                            CurrentAttachment.MimeTag = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachPathname:
                            CurrentAttachment.Pathname = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            break;
                        case PropertyIdentifier.PidTagAttachTag:
                            CurrentAttachment.SetAttachmentTag((byte[])emailValue);
                            break;
                        case PropertyIdentifier.PidTagRenderingPosition:
                            // Same unsigned cast as the method above; a stored -1 becomes
                            // uint.MaxValue.
                            CurrentAttachment.RenderingPosition = (uint)(int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagComment:
                            // A comment belongs to a folder or, on the store node, to store info;
                            // other nodes ignore it.
                            if (nid.NidType == NidType.NormalFolder)
                                currentFolder.Comment = emailValue != null ? emailValue.ToString() : null ?? string.Empty;
                            else if (nid.SpecialInterestNid == SpecialInterestNid.MessageStore)
                                if (!_messageStoreInfo.ContainsKey(propertyId))
                                    _messageStoreInfo.Add(propertyId, emailValue);
                            break;
                        case PropertyIdentifier.PidTagContentCount:
                            // Folder counts need currentFolder, which is set only for folder
                            // nodes.
                            currentFolder.ItemCount = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagContentUnreadCount:
                            currentFolder.UnreadCount = (int)emailValue;
                            break;
                        case PropertyIdentifier.PidTagSubFolders:
                            currentFolder.HasSubfolders = (bool)emailValue;
                            break;
                        case PropertyIdentifier.PidTagReplVersionHistory:
                        case PropertyIdentifier.PidTagReplFlags:
                        case PropertyIdentifier.PidTagRecordKey:
                        case PropertyIdentifier.PidTagValidFolderMask:
                        case PropertyIdentifier.PidTagIpmSubTreeEntryId:
                        case PropertyIdentifier.PidTagIpmOutboxEntryId:
                        case PropertyIdentifier.PidTagIpmWastebasketEntryId:
                        case PropertyIdentifier.PidTagIpmSentMailEntryId:
                        case PropertyIdentifier.PidTagViewsEntryId:
                        case PropertyIdentifier.PidTagCommonViewsEntryId:
                        case PropertyIdentifier.PidTagFinderEntryId:
                        case PropertyIdentifier.PidTagPstLrNoRestrictions:
                        case PropertyIdentifier.PidTagLatestPstEnsure:
                            // Store-level values are captured once into _messageStoreInfo;
                            // PidTagRecordKey stored here feeds CreateEntryId.
                            if (_messageStoreInfo.ContainsKey(propertyId))
                                break;
                            _messageStoreInfo.Add(propertyId, emailValue);
                            break;
                        case PropertyIdentifier.PidTagPstPassword:
                            // The password checksum is kept as the int found.
                            PasswordCheckSum = (int)emailValue;
                            break;
                        default:
                        {
                            // Unknown tags are kept on the message, folder or attachment, keyed by
                            // id in the high 16 bits and type in the low 16, first value wins: id
                            // 0x1234 with type 0x0003 gives 0x12340003.
                            var lpId = (uint)((rgChunk1 << 16) + rgChunk2);
                            if (nid.NidType == NidType.NormalMessage && CurrentMessage != null && !CurrentMessage.Properties.ContainsKey(lpId))
                                CurrentMessage.Properties.Add(lpId, emailValue);
                            if (nid.NidType == NidType.NormalFolder && currentFolder != null && !currentFolder.Properties.ContainsKey(lpId))
                                currentFolder.Properties.Add(lpId, emailValue);
                            if (nid.NidType == NidType.Attachment && CurrentAttachment != null && !CurrentAttachment.Properties.ContainsKey(lpId))
                                CurrentAttachment.Properties.Add(lpId, emailValue);
                            break;
                        }
                    }
                }
            }

            // Finalize folder
            if (nid.NidType == NidType.NormalFolder)
            {
                // The root folder gets an empty name and path, so its children's paths start with
                // their own names.
                if (nid.SpecialInterestNid == SpecialInterestNid.RootFolder)
                {
                    currentFolder.DisplayName = string.Empty;
                    currentFolder.FullPath = string.Empty;
                }
                else if (string.IsNullOrEmpty(Folders[parentFolderkey].FullPath))
                    currentFolder.FullPath = currentFolder.DisplayName;
                else
                    currentFolder.FullPath = Folders[parentFolderkey].FullPath + "\\" + currentFolder.DisplayName;

                // Paths are joined with a backslash: parent path Inbox and name Reports give
                // Inbox\Reports. A folder seen again keeps its first entry.
                var currentFolderKey = nid.Value.ToString();
                if (!Folders.ContainsKey(currentFolderKey))
                    Folders.Add(currentFolderKey, currentFolder);
            }
            // Only message and attachment nodes reach the subnode step at the end, which processes
            // recipients and attachments with a fresh chain and this nid as parent; folder and
            // store nodes return first.
            if (nid.NidType == NidType.NormalMessage)
            {
                // Members are expanded only when the member list was present; one-off data alone
                // is ignored.
                if (distributionList != null)
                    ExtractDistributionList(distributionList, recipientList);
                // Appointments take their organizer from the sender recipient object.
                if (Email.GetMessageClassMapping(CurrentMessage.MessageClass) == MessageClassMappings.Appointment)
                    CurrentMessage.AppointmentData.Organizer = CurrentMessage.From;

                // Assign a subject prefix if it can be derived from the subject
                if (string.IsNullOrEmpty(CurrentMessage.SubjectPrefix) && CurrentMessage.Subject.Contains(":"))
                {
                    // The prefix runs up to and including the first colon, plus one following
                    // whitespace character: "RE: Hi" gives "RE: ", "RE:Hi" gives "RE:".
                    int colonIndex = CurrentMessage.Subject.IndexOf(":", StringComparison.CurrentCulture);
                    CurrentMessage.SubjectPrefix = CurrentMessage.Subject.Substring(0, colonIndex + 1);
                    if (colonIndex + 1 < CurrentMessage.Subject.Length && char.IsWhiteSpace(CurrentMessage.Subject[colonIndex + 1]))
                        CurrentMessage.SubjectPrefix = CurrentMessage.SubjectPrefix + CurrentMessage.Subject[colonIndex + 1];
                }

                // Assign a body type if it isn't already assigned
                if (CurrentMessage.BodyType == NativeBodyType.Undefined)
                {
                    // When PidTagNativeBody did not set it, the body type falls back in order
                    // HTML, RTF, plain text.
                    if (!string.IsNullOrEmpty(CurrentMessage.HtmlContent))
                        CurrentMessage.BodyType = NativeBodyType.Html;
                    else if (!string.IsNullOrEmpty(CurrentMessage.RtfContent))
                        CurrentMessage.BodyType = NativeBodyType.Rtf;
                    else if (!string.IsNullOrEmpty(CurrentMessage.Content))
                        CurrentMessage.BodyType = NativeBodyType.PlainText;
                }

                // A top-level message is added to _messages once; an embedded message becomes the
                // current attachment's embedded message.
                if (_isRootMessage && !_messages.ContainsKey(nid.Value))
                    _messages.Add(nid.Value, CurrentMessage);
                else if (CurrentAttachment != null)
                    CurrentAttachment.EmbeddedMessage = CurrentMessage;
            }
            else if (nid.NidType == NidType.Attachment)
            {
                // Table data is merged before the attachment is linked. It joins the stored
                // top-level parent when the parent nid is a key in _messages, otherwise the
                // current message.
                CopyAttachmentTableData(nid.Value);
                if (_messages.ContainsKey(parentNid.Value))
                    _messages[parentNid.Value].Attachments.Add(CurrentAttachment);
                else
                    CurrentMessage.Attachments.Add(CurrentAttachment);
            }
            else
                return;

            // Process the subnodes (recipients, attachments) belonging to this node
            if (subPointer != null)
                BlockProcessor(new List<ParentType>(), bidSub, 0, nid, nid, subPointer, null, false);
        }

        /// <summary>
        ///     Processor for the Table Context Block
        /// </summary>
        private void DataWriter_TableContext(Dictionary<int, BlockData> allocationSets, BlockPointer subPointer, Nid structureLocation, ulong bidData, ulong bidSub, Nid nid, Nid parentNid, bool isRoot)
        {
            // Same gate as the single-block path: only recipient and attachment tables, and only
            // with a current message.
            if (nid.NidType != NidType.RecipientTable && nid.NidType != NidType.AttachmentTable)
                return;

            if (CurrentMessage == null)
                return;

            // The table header is found through the structure location, which may name a later
            // heap block.
            byte[] hnHdr = allocationSets[structureLocation.BlockIndex].Allocations[structureLocation.ZeroIndex];

            ushort rgbRecord = BitConverter.ToUInt16(hnHdr, 8);
            ushort ibColStart = BitConverter.ToUInt16(hnHdr, 6);
            // Row width, bitmap start and row location are read from the same header offsets as in
            // BlockProcessor_Data_TC_Normal.
            var ib = new Nid(BitConverter.ToUInt32(hnHdr, 14), FileType);

            // Load the block with the TCROWID records
            List<byte[]> rowMatrix = null;
            bool usedReference = false;
            if (ib.Type != 0)
            {
                rowMatrix = FindTableContextData(bidData, nid, ib, isRoot);
                usedReference = true;
            }

            // Rows are counted with no subnode and zero bids; with pcInTc set the count returns
            // before anything would use them.
            int recordCount = BlockProcessor_Data_PropertyContext(allocationSets, null, 0, 0, nid, parentNid, true);

            // Here rows exist whenever the row reference has a non-zero index, even when they came
            // from a subnode search.
            bool hasRowMatrix = ib.Index != 0;
            if (hasRowMatrix && rowMatrix == null)
                rowMatrix = allocationSets[ib.BlockIndex].Allocations;
            int blockSize = FileType == FileType.Ost2013 ? 65512 : 8176;
            if (hasRowMatrix && !usedReference)
                blockSize = rowMatrix[ib.ZeroIndex].Length;
            if (!hasRowMatrix)
                return;

            // Heap rows pass their allocation index, so every row is read from that one
            // allocation; subnode rows pass -1 and step through blocks by row number.
            ObjectWriter_TableContext(allocationSets, rowMatrix, hnHdr, subPointer, nid, parentNid, bidData, bidSub, blockSize, recordCount, rgbRecord, ibColStart, isRoot, !usedReference ? ib.ZeroIndex : -1);
        }

        /// <summary>
        /// Turns each distribution-list member entry into a DistributionListMember on
        /// CurrentMessage. Only entries whose UID at bytes 4-19 equals one of the two constants are
        /// kept. The counter i still advances for every entry, so one-off data is paired by
        /// position in distListOneOff. The stored entry id is the hex of everything from byte 21,
        /// except for the second UID form, which keeps the whole entry.
        /// </summary>
        private void ExtractDistributionList(IEnumerable<byte[]> distListMembers, List<byte[]> distListOneOff)
        {
            int i = 0;
            foreach (var entryData in distListMembers)
            {
                // Check Entry ID type
                var rgbUID = new byte[16];
                Array.Copy(entryData, 4, rgbUID, 0, 16);
                string strUID = Bytes.ToHexString(rgbUID);
                if (strUID == "C091ADD3519DCF11A4A900AA0047FAA4" || strUID == "812B1FA4BEA310199D6E00DD010F5402")
                {
                    var newDL = new DistributionListMember();

                    // Extract EntryID
                    var finalLength = entryData.Length - 21;
                    var entryId = new byte[finalLength];
                    Array.Copy(entryData, 21, entryId, 0, finalLength);
                    newDL.EntryId = Bytes.ToHexString(entryId);

                    // Determine Entry ID type and Contact Address type
                    if (strUID == "C091ADD3519DCF11A4A900AA0047FAA4")
                    {
                        // Byte 20 packs two fields: the low four bits give the entry id type, bits
                        // 4-6 the contact address type; 0xC3 gives type 3 and address type 4.
                        byte entFlag = entryData[20];
                        var entType = entFlag & 0x0F;
                        newDL.EntryIdType = (EntryIdType)entType;

                        //EntryIDContactType
                        var conType = (entFlag & 0x70) >> 4;
                        newDL.ContactAddressType = (ContactAddressType)conType;

                        // One-off details come from the parallel list at the same index when it is
                        // long enough, otherwise from the entry's trailing bytes when its own type
                        // is one-off.
                        if (distListOneOff != null && distListOneOff.Count > i)
                            ExtractOneOffDistListData(distListOneOff[i], newDL);
                        else if (entType == (int)EntryIdType.OneOff)
                            ExtractOneOffDistListData(entryId, newDL);
                    }
                    else
                    {
                        newDL.EntryIdType = EntryIdType.OneOff;
                        newDL.ContactAddressType = ContactAddressType.None;
                        // This form is parsed as a whole one-off entry, so both the stored id and
                        // the parse use the entry from byte 0.
                        newDL.EntryId = Bytes.ToHexString(entryData);
                        ExtractOneOffDistListData(entryData, newDL);
                    }
                    CurrentMessage.DistributionList.Add(newDL);
                }
                i++;
            }
        }

        /// <summary>
        /// Searches the block B-tree from bref for matchBid and returns its decrypted bytes: one
        /// array for a data block, or one per member for an XBLOCK, each zero-padded to
        /// GetBlockSize of its length. Intermediate pages recurse and stop at the first non-empty
        /// result, and an unfound bid gives an empty list. Bids found in the tree must also be in
        /// _blockPointers, or the indexer throws.
        /// </summary>
        private List<byte[]> FindDataForBid(Bref bref, ulong matchBid)
        {
            var returnValue = new List<byte[]>();
            byte[] pageBytes = _buffer.CopyBytes(bref.Ib, _pageSize);
            uint cEnt;
            uint cbEnt;
            uint cLevel;
            ushort pType;
            if (!GetTrailerValues(pageBytes, FileType, out cEnt, out cbEnt, out cLevel, out pType))
                throw new Exception("Unable to get trailer data for page data: /r/n" + Support.StringifyBytes(pageBytes, 0, _pageSize));

            long location = 0;
            for (var ulCount = 0; ulCount < cEnt; ulCount++)
            {
                if (cLevel > 0)
                {
                    uint offset = (uint)(FileType == FileType.Ansi ? 4 : 8);
                    bref = GetBrefData(pageBytes, (uint)location + offset);
                    returnValue = FindDataForBid(bref, matchBid);
                    if (returnValue.Count > 0)
                        break;
                }
                else
                {
                    if (pType == (byte)PageType.BlockBTree)
                    {
                        bref = GetBrefData(pageBytes, (uint)location);
                        if (bref.Bid == matchBid)
                        {
                            // Grab entry data for position and size
                            BlockPointer target = _blockPointers[bref.Bid];

                            ulong bidPosition = target.Position;
                            uint storedSize = target.StoredSize;
                            uint inflatedSize = target.InflatedSize;

                            byte[] blockData = _buffer.CopyBytes(bidPosition, storedSize);
                            if (storedSize < inflatedSize)
                                blockData = Support.InflateBlockData(blockData, storedSize, inflatedSize);

                            // Bytes 0 and 1 both equal to 1 mark an XBLOCK here; its member count
                            // is at bytes 2-3 and its bids start at byte 8.
                            if (blockData[0] == 0x01 && blockData[1] == 0x01) // XBLOCK
                            {
                                var rgblockCount = BitConverter.ToUInt16(blockData, 2);
                                int pbeBidArrayStart = 8;
                                int pbeBidArrayIncr = FileType == FileType.Ansi ? 4 : 8;
                                for (var i = 0; i < rgblockCount; i++)
                                {
                                    // The same offset serves both formats: a 4-byte bid for ANSI,
                                    // 8 bytes otherwise.
                                    ulong blockBid = GetBid(blockData, pbeBidArrayStart, pbeBidArrayStart);

                                    // Grab next target block and decrypt it
                                    BlockPointer subTarget = _blockPointers[blockBid];

                                    ulong subBidPosition = subTarget.Position;
                                    uint subStoredSize = subTarget.StoredSize;
                                    uint subInflatedSize = subTarget.InflatedSize;

                                    byte[] subBlockData = _buffer.CopyBytes(subBidPosition, subStoredSize);
                                    if (subInflatedSize > subStoredSize)
                                        subBlockData = Support.InflateBlockData(subBlockData, subStoredSize, subInflatedSize);
                                    // Each member is inflated, then decrypted with its own bid.
                                    byte[] subBlockDataDecr = Calculations.DecryptData(EncryptionType, subBlockData, (uint)blockBid);
                                    // Expand to block size
                                    var subBlockDataReduced = new byte[GetBlockSize(subBlockDataDecr.Length)];
                                    Array.Copy(subBlockDataDecr, subBlockDataReduced, subBlockDataDecr.Length);
                                    returnValue.Add(subBlockDataReduced);

                                    pbeBidArrayStart = pbeBidArrayStart + pbeBidArrayIncr;
                                }
                            }
                            else // data block
                            {
                                // A plain data block is decrypted with its own bid, then copied
                                // into a buffer of GetBlockSize length, leaving the tail zero.
                                uint storageLengthCheck = GetBlockSize(blockData.Length);
                                byte[] decryptedData = Calculations.DecryptData(EncryptionType, blockData, (uint)bref.Bid);
                                var reducedData = new byte[storageLengthCheck];
                                Array.Copy(decryptedData, reducedData, decryptedData.Length);
                                returnValue.Add(reducedData);
                            }
                            // The matching entry ends this page's scan.
                            break;
                        }
                    }
                }
                location = location + cbEnt;
            }
            return returnValue;
        }

        /// <summary>
        /// Scans block B-tree leaves for SLBLOCKs in one of two modes. With findBidData false it
        /// returns the subnode bid of the entry whose nid is matchNid and whose data bid is
        /// matchBid. With findBidData true it waits for the SL block whose own bid is matchBid and
        /// returns the data bid of its entry for matchNid. Every leaf block is read and inflated to
        /// test it, and ulong.MaxValue means not found.
        /// </summary>
        private ulong FindMatchingBidInBbt(Bref bref, ulong matchBid, Nid matchNid, bool findBidData, bool foundBidInBref)
        {
            ulong returnValue = ulong.MaxValue;
            byte[] pageBytes = _buffer.CopyBytes(bref.Ib, _pageSize);
            uint cEnt;
            uint cbEnt;
            uint cLevel;
            ushort pType;
            if (!GetTrailerValues(pageBytes, FileType, out cEnt, out cbEnt, out cLevel, out pType))
                throw new Exception("Unable to get trailer data for page data: /r/n" + Support.StringifyBytes(pageBytes, 0, _pageSize));

            uint location = 0;
            for (var ulCount = 0; ulCount < cEnt; ulCount++)
            {
                if (cLevel > 0)
                {
                    uint offset = (uint)(FileType == FileType.Ansi ? 4 : 8);
                    bref = GetBrefData(pageBytes, location + offset);
                    returnValue = FindMatchingBidInBbt(bref, matchBid, matchNid, findBidData, foundBidInBref);
                    if (returnValue != ulong.MaxValue)
                        break;
                }
                else
                {
                    if (pType == (byte)PageType.BlockBTree)
                    {
                        bref = GetBrefData(pageBytes, location);

                        // The lookup matches the keys CollectBlockPointers stored from this same
                        // tree's leaf entries.
                        BlockPointer target = _blockPointers[bref.Bid];
                        ulong position = target.Position;
                        uint storedSize = target.StoredSize;
                        uint inflatedSize = target.InflatedSize;

                        byte[] blockData = _buffer.CopyBytes(position, storedSize);
                        uint storageLength = storedSize;
                        if (storedSize < inflatedSize)
                        {
                            blockData = Support.InflateBlockData(blockData, storedSize, inflatedSize);
                            storageLength = inflatedSize;
                        }
                        // SLBLOCK test: type byte 2, level 0, and a logical size equal to header
                        // plus count times entry size; a Unicode block with 3 entries must be
                        // 8+3*24 = 80 bytes.
                        if (blockData[0] == 0x02 && blockData.Length >= 4 && blockData[1] == 0) // SLBLOCK
                        {
                            var rgblockCount = BitConverter.ToUInt16(blockData, 2);
                            int sizeMultiplier = FileType == FileType.Ansi ? 12 : 24;
                            int sizeStart = FileType == FileType.Ansi ? 4 : 8;
                            // Ensure the data size fits the iRec table
                            int idealSize = sizeStart + rgblockCount*sizeMultiplier;
                            if (storageLength == idealSize)
                            {
                                // foundBidInBref is a by-value parameter; once set it stays true
                                // for the remaining entries of this page's loop.
                                if (bref.Bid == matchBid && findBidData)
                                    foundBidInBref = true;

                                int offset = FileType == FileType.Ansi ? 4 : 8;
                                for (var i = 0; i < rgblockCount; i++)
                                {
                                    var istructureNid = new Nid(BitConverter.ToUInt32(blockData, offset), FileType);
                                    ulong bidData = GetBid(blockData, offset + 4, offset + 8);
                                    if (istructureNid.Equals(matchNid))
                                    {
                                        // First mode: the entry must also point at matchBid, and
                                        // its subnode bid is returned, read at +8 for ANSI and +16
                                        // for Unicode.
                                        if (bidData == matchBid && !findBidData)
                                            return GetBid(blockData, offset + 8, offset + 16);
                                        // Second mode: any entry with the nid, once the target SL
                                        // block has been reached.
                                        if (foundBidInBref)
                                            return bidData;
                                    }
                                    offset = offset + sizeMultiplier;
                                }
                            }
                        }
                    }
                }
                location = location + cbEnt;
            }
            return returnValue;
        }

        /// <summary>
        /// Searches node B-tree leaves for the entry whose nid equals tableNid and whose data bid
        /// equals tableBid, and returns its subnode bid, or ulong.MaxValue when none matches.
        /// Intermediate pages recurse and stop at the first hit.
        /// </summary>
        private ulong FindMatchingSubInNbt(Bref bref, ulong tableBid, Nid tableNid)
        {
            ulong returnValue = ulong.MaxValue;
            byte[] pageBytes = _buffer.CopyBytes(bref.Ib, _pageSize);
            uint cEnt;
            uint cbEnt;
            uint cLevel;
            ushort pType;
            if (!GetTrailerValues(pageBytes, FileType, out cEnt, out cbEnt, out cLevel, out pType))
                throw new Exception("Unable to get trailer data for page data: /r/n" + Support.StringifyBytes(pageBytes, 0, _pageSize));

            uint location = 0;
            for (var ulCount = 0; ulCount < cEnt; ulCount++)
            {
                if (cLevel > 0)
                {
                    uint offset = (uint)(FileType == FileType.Ansi ? 4 : 8);
                    bref = GetBrefData(pageBytes, location + offset);
                    returnValue = FindMatchingSubInNbt(bref, tableBid, tableNid);
                    if (returnValue != ulong.MaxValue)
                        break;
                }
                else
                {
                    if (pType == (byte)PageType.NodeBTree)
                    {
                        // NBT entries for specific NIDs
                        var tmpNid = FileType == FileType.Ansi ? BitConverter.ToUInt32(pageBytes, (int)location) : BitConverter.ToUInt64(pageBytes, (int)location);
                        // Unicode nids are read as 8 bytes and cut to 32 bits before comparison.
                        var pbeNid = new Nid((uint)tmpNid, FileType);
                        // Data bid at +4 for ANSI or +8 for Unicode, subnode bid at +8 or +16,
                        // both with the low bit cleared.
                        ulong bid = GetBid(pageBytes, (int)location + 4, (int)location + 8);
                        if (pbeNid.Equals(tableNid) && bid == tableBid)
                            return GetBid(pageBytes, (int)location + 8, (int)location + 16);
                    }
                }

                location = location + cbEnt;
            }
            return returnValue;
        }

        /// <summary>
        /// Processes one message from stored references as if the walk had reached it, with isRoot
        /// set. The chain is copied into a new list, so BlockProcessor's appends never reach
        /// messageData.
        /// </summary>
        private void FindSpecificMessage(MessageData messageData)
        {
            var offsetNode = new List<ParentType>(messageData.ParentChain);
            BlockProcessor(offsetNode, messageData.BidData, messageData.BidSub, messageData.Nid, messageData.ParentNid, messageData.DataPointer, messageData.SubPointer, true);
        }

        /// <summary>
        /// Locates row data held in a subnode in three steps: the table node's subnode bid, from
        /// the node B-tree for a top-level table or from an SLBLOCK otherwise; then the data bid of
        /// dataNid in that subnode block; then the decrypted blocks. If the data bid is not found,
        /// FindDataForBid matches nothing and the list is empty.
        /// </summary>
        private List<byte[]> FindTableContextData(ulong tableBid, Nid tableNid, Nid dataNid, bool isRoot)
        {
            ulong subNodeBid = isRoot
                ? FindMatchingSubInNbt(_brefNbt, tableBid, tableNid)
                : FindMatchingBidInBbt(_brefBbt, tableBid, tableNid, false, false);
            ulong dataBid = FindMatchingBidInBbt(_brefBbt, subNodeBid, dataNid, true, false);

            return FindDataForBid(_brefBbt, dataBid);
        }

        /// <summary>
        ///     computes "ansi" & "unicode" versions of bid,
        /// </summary>
        /// <returns> The bid. </returns>
        private ulong GetBid(byte[] data, int start)
        {
            return GetBid(data, start, start);
        }

        /// <summary>
        ///     computes "ansi" & "unicode" versions of bid,
        /// </summary>
        /// <returns> The bid. </returns>
        private ulong GetBid(byte[] data, int ansiStart, int unicodeStart)
        {
            // ANSI bids are 4 bytes and Unicode and OST 2013 bids 8 bytes, each read at its own
            // offset.
            var retVal = FileType == FileType.Ansi ? BitConverter.ToUInt32(data, ansiStart) : BitConverter.ToUInt64(data, unicodeStart);
            // The low bit is cleared so bids match the keys in _blockPointers: a stored 0x25 comes
            // back as 0x24.
            if (retVal%2 == 1)
                retVal--;
            return retVal;
        }

        //==============
        // BBT helpers:
        //==============
        /// <summary>
        ///     Get the actual data in the block and inflate its size as needed.
        /// </summary>
        private byte[] GetBlockData(BlockPointer pointer, out uint compareSize)
        {
            // The OST blocks are no longer sized to match the block pointers, but are padded so they match the modulus 64

            // Get the data
            ulong position = pointer.Position;
            uint storedSize = pointer.StoredSize;
            uint inflatedSize = pointer.InflatedSize;

            // Reads the whole on-disk footprint, then keeps only storedSize bytes, dropping
            // padding and trailer.
            uint sizeWithTrailer = GetBlockSize(storedSize);
            byte[] scratchData = _buffer.CopyBytes(position, sizeWithTrailer);

            // Inflate or not as needed
            var isCompressed = storedSize < inflatedSize;
            var concreteData = new byte[(int)storedSize];
            Array.Copy(scratchData, concreteData, storedSize);
            if (isCompressed)
                concreteData = Support.InflateBlockData(concreteData, storedSize, inflatedSize);
            // compareSize is the logical size that the structure checks in BlockProcessor and
            // BlockReader are compared against.
            compareSize = isCompressed ? inflatedSize : storedSize;

            return concreteData;
        }

        /// <summary>
        /// Gives a block's on-disk footprint: stored size plus trailer, 24 bytes for OST 2013, 12
        /// for ANSI and 16 for Unicode, rounded up to a multiple of 512 for OST 2013 or 64
        /// otherwise. Unicode 100 gives 116, rounded to 128; ANSI 52 gives exactly 64; OST 2013
        /// 1000 gives exactly 1024.
        /// </summary>
        private uint GetBlockSize(uint storedSize)
        {
            // OST2013 pads the size to the next 512 value after adding the trailer
            uint trailerSize = (uint)(FileType == FileType.Ost2013 ? 24 : (FileType == FileType.Ansi ? 12 : 16));
            uint modulus = (uint)(FileType == FileType.Ost2013 ? 512 : 64);
            uint bbBase = (storedSize + trailerSize)/modulus;
            if ((storedSize + trailerSize)%modulus != 0)
                bbBase = bbBase + 1;

            return bbBase*modulus;
        }

        /// <summary>
        /// Overload for array lengths, which are int.
        /// </summary>
        private uint GetBlockSize(int storedSize)
        {
            return GetBlockSize((uint)storedSize);
        }

        /// <summary>
        ///     This will parse out a full BREF value for either the ANSI or Unicode version.
        /// </summary>
        private Bref GetBrefData(byte[] bytes, uint start)
        {
            int offset = FileType == FileType.Ansi ? 4 : 8;
            // A BREF is a bid followed by a byte offset, 4 bytes each for ANSI and 8 otherwise;
            // the bid has its low bit cleared by GetBid.
            ulong bid = GetBid(bytes, (int)start);
            ulong ib = FileType == FileType.Ansi ? BitConverter.ToUInt32(bytes, (int)start + offset) : BitConverter.ToUInt64(bytes, (int)start + offset);
            return new Bref(bid, ib);
        }

        //======
        // Email
        //======
        /// <summary>
        ///     Link the function to a specific type of email object.
        /// </summary>
        /// <param name="propertyType"> MS-OXCDATA Property Data Types specification </param>
        /// <param name="valueHnidNid"> The value processed </param>
        /// <returns> The actual value of the mail object </returns>
        private object GetEmailPropertyFromPc(PropertyType propertyType, Nid valueHnidNid, ulong bidData, ulong bidSub, Nid parentNid, BlockPointer subPointer, IReadOnlyDictionary<int, BlockData> allocationSets)
        {
            switch (propertyType)
            {
                // Fixed-size types are decoded from the 32-bit value field itself, with no lookup.
                case PropertyType.PtypInteger16:
                    return (short)valueHnidNid.Value;
                case PropertyType.PtypInteger32:
                case PropertyType.PtypErrorCode:
                    return (int)valueHnidNid.Value;
                case PropertyType.PtypCurrency: // The actual value is divided by 10,000 to get this amount - That is left up to the client
                case PropertyType.PtypInteger64:
                    return (long)valueHnidNid.Value;
                case PropertyType.PtypFloating32:
                    // Floating-point values reinterpret the nid's bytes as a float or double.
                    return BitConverter.ToSingle(valueHnidNid.Bytes, 0);
                case PropertyType.PtypFloating64: // double
                case PropertyType.PtypFloatingTime:
                    return BitConverter.ToDouble(valueHnidNid.Bytes, 0);
                case PropertyType.PtypBoolean:
                    return valueHnidNid.Value != 0;
                default:
                    // A reference with zero block index and zero index means no data: strings
                    // become empty, times DateTime.MinValue, anything else null.
                    if (valueHnidNid.BlockIndex == 0 && valueHnidNid.Index == 0)
                    {
                        if (propertyType == PropertyType.PtypString8 || propertyType == PropertyType.PtypString)
                            return string.Empty; // Empty String Field
                        if (propertyType == PropertyType.PtypTime)
                            return DateTime.MinValue; // Empty Date Field
                        return null;
                    }

                    // Data is actually accessed from the subnode in which the record is stored if it's a shared message else it comes from the BBT
                    byte[] valueData = valueHnidNid.NidType == NidType.Ltp
                        ? BlockReader(bidData, bidSub, valueHnidNid, parentNid, subPointer, null, false)
                        : allocationSets[valueHnidNid.BlockIndex].Allocations[valueHnidNid.ZeroIndex];

                    // Variable-size values are decoded from the fetched bytes: 8-bit strings as
                    // UTF-8, Unicode strings as UTF-16, with empty data giving an empty string.
                    switch (propertyType)
                    {
                        case PropertyType.PtypString8:
                            return valueData.Length != 0 ? Encoding.UTF8.GetString(valueData) : string.Empty;
                        case PropertyType.PtypString:
                            return valueData.Length != 0 ? Encoding.Unicode.GetString(valueData) : string.Empty;
                        case PropertyType.PtypTime:
                            var fromTime = new DateTime(1601, 1, 1);
                            // Stored times count 100-nanosecond intervals, the same unit as
                            // DateTime ticks, so the raw value is added to the base date directly.
                            fromTime = fromTime.AddTicks(BitConverter.ToInt64(valueData, 0));
                            return fromTime;
                        case PropertyType.PtypObject:
                        case PropertyType.PtypBinary:
                        case PropertyType.PtypMultipleString:
                        case PropertyType.PtypMultipleBinary:
                            // Binary, object and multi-valued types come back as raw bytes;
                            // splitting them is left to callers such as
                            // GetByteArrayPropertyAsMultipleStrings.
                            return valueData;
                        default:
                            // Variable types not listed give null.
                            return null;
                    }
            }
        }

        /// <summary>
        ///     Get a specific type of property item from a table context column
        /// </summary>
        private object GetEmailPropertyFromTc(ColDesc coldesc, IReadOnlyDictionary<int, BlockData> allocationSets, BlockPointer subPointer, uint value, ulong tableBid, ulong bidSub, Nid tableNid, Nid parentNid, bool isRoot)
        {
            PropertyType propertyType = coldesc.TagType;
            switch (propertyType)
            {
                case PropertyType.PtypInteger16:
                    return (short)value;
                case PropertyType.PtypInteger32:
                case PropertyType.PtypErrorCode:
                    return (int)value;
                case PropertyType.PtypCurrency: // The actual amount is supposed to be multipled by 10,000 - The client is supposed to handle that multiplication
                case PropertyType.PtypInteger64:
                    return (long)value;
                case PropertyType.PtypFloating32:
                    // Float types convert the cell's integer value numerically.
                    return Convert.ToSingle(value);
                case PropertyType.PtypFloating64: // double
                case PropertyType.PtypFloatingTime:
                    return Convert.ToDouble(value);
                case PropertyType.PtypBoolean:
                    return value != 0;
                default: // Convert to a variable length value
                    // A table identifier is present but points to a null structure so no data
                    if (value == 0)
                        return null;

                    // Non-zero cells are heap ids or subnode nids, resolved the same way
                    // GetEmailPropertyFromPc resolves PC values.
                    var valueHnidNid = new Nid(value, FileType);

                    // Check to make sure the data isn't fragmented. If it is the Nid2 lookup will fail
                    try
                    {
                        // Data is actually accessed from the subnode in which the record is stored if it's a shared message else it comes from the BBT
                        byte[] reference = valueHnidNid.NidType == NidType.Ltp
                            ? BlockReader(tableBid, bidSub, valueHnidNid, parentNid, subPointer, null, false)
                            : allocationSets[valueHnidNid.BlockIndex].Allocations[valueHnidNid.ZeroIndex];

                        switch (coldesc.TagType)
                        {
                            case PropertyType.PtypString8:
                                return reference.Length == 0 ? string.Empty : Encoding.UTF8.GetString(reference);
                            case PropertyType.PtypString:
                                return reference.Length == 0 ? string.Empty : Encoding.Unicode.GetString(reference);
                            case PropertyType.PtypTime:
                                var fromTime = new DateTime(1601, 1, 1);
                                fromTime = fromTime.AddTicks(BitConverter.ToInt64(reference, 0));
                                return fromTime;
                            case PropertyType.PtypObject:
                            case PropertyType.PtypBinary:
                            case PropertyType.PtypMultipleString:
                            case PropertyType.PtypMultipleBinary:
                                return reference;
                            default:
                                return null;
                        }
                    }
                    catch (Exception)
                    {
                        // Report the fragmented data found for the reference
                        List<byte[]> fragment = FindTableContextData(tableBid, tableNid, valueHnidNid, isRoot);
                        // Any failure while resolving turns into an exception: if the subnode
                        // search returns one block, its UTF-16 text is quoted in the message,
                        // otherwise the reference is described. No value is returned from this
                        // path.
                        throw new Exception(fragment.Count == 1 ? "'" + Encoding.Unicode.GetString(fragment[0]) + "'" : "ERROR: Invalid reference: " + valueHnidNid.ToString("columnValue"));
                    }
            }
        }

        //=====
        // OST
        //=====
        /// <summary>
        ///     This will get the general file header data and setup certain BBT parsing behaviors
        /// </summary>
        private void GetHeaderInfo()
        {
            // Reads 564 bytes, enough for every supported header layout; the version word is at
            // byte 10.
            byte[] headerBytes = _buffer.CopyBytes(0, 564);
            var wVer = BitConverter.ToInt16(headerBytes, 10);
            byte bCryptMethod = headerBytes[513];
            // Crypt-method values not defined in EncryptionType fall back to 0.
            int bCryptMethodResult = Enum.IsDefined(typeof(EncryptionType), (int)bCryptMethod) ? bCryptMethod : 0;
            EncryptionType = (EncryptionType)bCryptMethodResult;

            // Set page size. We don't know it's OST2013 yet
            _pageSize = 512;

            // An unlisted version leaves FileType at Unknown, which Initialize rejects with an
            // exception.
            switch (wVer)
            {
                case 14: // ANSI
                case 15:
                    FileType = FileType.Ansi;
                    // ANSI headers keep the crypt method at byte 461 instead of 513, and the node
                    // and block tree roots at 0xB8 and 0xC0.
                    bCryptMethod = headerBytes[461];
                    bCryptMethodResult = Enum.IsDefined(typeof(EncryptionType), (int)bCryptMethod) ? bCryptMethod : 0;
                    EncryptionType = (EncryptionType)bCryptMethodResult;
                    _brefNbt = GetBrefData(headerBytes, 0xB8);
                    _brefBbt = GetBrefData(headerBytes, 0xC0);
                    break;
                case 23: // Unicode
                    FileType = FileType.Unicode;
                    // Unicode and OST 2013 share their root offsets; OST 2013 also switches to
                    // 4096-byte pages.
                    _brefNbt = GetBrefData(headerBytes, 0xD8);
                    _brefBbt = GetBrefData(headerBytes, 0xE8);
                    break;
                case 36: // OST 2013
                    FileType = FileType.Ost2013;
                    _pageSize = 4096;
                    _brefNbt = GetBrefData(headerBytes, 0xD8);
                    _brefBbt = GetBrefData(headerBytes, 0xE8);
                    break;
            }
        }

        /// <summary>
        ///     If the property is predefined return the known property type, otherwise handle it as a named property
        /// </summary>
        /// <param name="wPropId"> 2 byte identifier specifying a property </param>
        /// <returns> Type of property </returns>
        private NamedProperty GetNamedProperty(ushort wPropId)
        {
            // This needs an explanation: ALL Named Properties start at 0x8000 and count up. As such they are hashed here to avoid any conflicts
            // Provided as such: 0x8000, 0x8001, 0x8002

            if (wPropId >= 0x8000 && _namedProperties.ContainsKey(wPropId))
                return _namedProperties[wPropId];
            // Ids below 0x8000, or with no map entry, give NamedProperty.Null, which callers
            // detect with IsNull.
            return NamedProperty.Null;
        }

        /// <summary>
        ///     Start gathering all the block information that we're going to use for the actual collection
        /// </summary>
        private void GetPointersAndCommonProperties()
        {
            // Read through all the block information
            CollectBlockPointers(_brefBbt);

            // Now actually walk the PST data
            WalkTheBlocks(_brefNbt);
        }

        /// <summary>
        ///     If the property is predefined return the known property type, otherwise handle it as a named property
        /// </summary>
        /// <param name="wPropId"> 2 byte identifier specifying a property </param>
        /// <returns> Type of property </returns>
        private PropertyIdentifier GetPropertyIdentifier(ushort wPropId)
        {
            // This needs an explanation: ALL Named Properties start at 0x8000 and count up. As such they are hashed here to avoid any conflicts
            // Provided as such: 0x8000, 0x8001, 0x8002
            if (wPropId >= 0x8000 && _namedProperties.ContainsKey(wPropId))
                return PropertyIdentifier.PidTagNull;
            // Mapped named ids and undefined ids both give PidTagNull; other ids map to their enum
            // member.
            return !Enum.IsDefined(typeof(PropertyIdentifier), wPropId) ? PropertyIdentifier.PidTagNull : (PropertyIdentifier)wPropId;
        }

        /// <summary>
        ///     Perform the load common to both PST and P2O types
        /// </summary>
        private void Initialize()
        {
            // Make data structures
            Folders = new Dictionary<string, Folder>();
            _messages = new Dictionary<uint, Email>();
            _messageDataList = new List<MessageData>();
            // Size is taken from the buffer before any header parsing.
            Size = _buffer.Size;
            _messageStoreInfo = new Dictionary<PropertyIdentifier, object>();
            _messageCount = 0;
            // Reset so an unrecognised header version leaves it Unknown for the check below.
            FileType = FileType.Unknown;
            _blockPointers = new Dictionary<ulong, BlockPointer>();
            // Construction walks in GetCommonProperties mode: non-message nodes are processed, and
            // a leaf page's scan ends at its first message node.
            _currentActivity = Activity.GetCommonProperties;
            _namedProperties = new Dictionary<ushort, NamedProperty>();

            // Setup reader
            GetHeaderInfo();

            // Block pointers are collected before the node walk, since every node's data lookup
            // goes through _blockPointers.
            switch (FileType)
            {
                case FileType.Ansi:
                case FileType.Unicode:
                case FileType.Ost2013:
                    GetPointersAndCommonProperties();
                    break;
                default:
                    throw new Exception("Unsupported file type");
            }
        }

        /// <summary>
        ///     Here is where the object used to actually read the file is setup
        /// </summary>
        private void InitializeForBuffer(Buffer buffer)
        {
            // Setup the file reader
            _buffer = buffer;
            // Initialize needs _buffer set first, as the header and all pages are read through it.
            Initialize();
        }

        /// <summary>
        ///     Here is where the object used to actually read the file is setup
        /// </summary>
        private void InitializeForFile(string inputPath)
        {
            // Setup the file reader
            _buffer = new Buffer(inputPath);
            // Initialize needs _buffer set first, as the header and all pages are read through it.
            Initialize();
        }

        /// <summary>
        ///     Decompress the data from the block, break it into its records, and each record into its columns
        /// </summary>
        private void ObjectWriter_TableContext(IReadOnlyDictionary<int, BlockData> allocationSets, IReadOnlyList<byte[]> rowMatrix, byte[] tcInfo, BlockPointer subPointer, Nid nid, Nid parentNid, ulong bidData, ulong bidSub, int blockSize, int recordCount, ushort tciBm, ushort tci1B, bool isRoot, int index = -1)
        {
            //          In MS-PST 2.3.4.4 and 2.3.4.4.1 the fields are labled wrong in each - The headers are right
            // Get the number of records in each HN block
            int rowsInBlock = (int)Math.Floor((double)blockSize/tciBm);
            // Column descriptors are 8 bytes each after a 22-byte header, so an 86-byte header
            // holds 8 columns; rows per block is block size divided by row width, rounded down, so
            // 8176 / 40 gives 204.
            int colDescCount = (tcInfo.Length - 22)/8;

            // Go through the records and map them to the columns for the sub record
            for (var i = 0; i < recordCount; i++)
            {
                // Each row builds both a recipient and an attachment; only the one matching the
                // table type is used.
                var emailAttachment = new EmailAttachment();
                var tableRecipient = new Recipient();

                uint attachmentNid = 0;
                for (var j = 0; j < colDescCount; j++)
                {
                    var colDescBytes = new byte[8];
                    Array.Copy(tcInfo, 22 + j*8, colDescBytes, 0, 8);
                    var colDesc = new ColDesc(colDescBytes, j);

                    // Row i lies in block i / rowsInBlock at position i % rowsInBlock: with 204
                    // rows per block, row 210 is row 6 of block 1. An index other than -1 pins
                    // every row to that one block.
                    int hidIndex = i/rowsInBlock;
                    byte[] rows = index == -1 ? rowMatrix[hidIndex] : rowMatrix[index]; // Data set not split across HID cuts

                    int rowPos = i%rowsInBlock;
                    // The cell-existence bitmap spans from tci1B to tciBm within each row.
                    int reducedBm = tciBm - tci1B;
                    var existBytes = new byte[reducedBm];
                    Array.Copy(rows, rowPos*tciBm + tci1B, existBytes, 0, reducedBm);

                    // Bits are tested most-significant first: iBit 10 checks byte 1 with mask
                    // 0x20. Columns whose bit is clear are skipped for this row.
                    if ((existBytes[colDesc.IBit/8] & (1 << (7 - colDesc.IBit%8))) <= 0)
                        continue;

                    object recordValue = null;
                    // Cell width picks the decoding: 1 byte as bool, 2 bytes as ushort, 4 bytes
                    // through GetEmailPropertyFromTc, 8 bytes as ulong; other widths leave null.
                    switch (colDesc.CbData)
                    {
                        case 1:
                            recordValue = (rows[rowPos*tciBm + colDesc.IbData] != 0);
                            break;
                        case 2:
                            recordValue = BitConverter.ToUInt16(rows, rowPos*tciBm + colDesc.IbData);
                            break;
                        case 4:
                            uint cHNID = BitConverter.ToUInt32(rows, rowPos*tciBm + colDesc.IbData);
                            recordValue = GetEmailPropertyFromTc(colDesc, allocationSets, subPointer, cHNID, bidData, bidSub, nid, parentNid, isRoot);
                            break;
                        case 8:
                            recordValue = BitConverter.ToUInt64(rows, rowPos*tciBm + colDesc.IbData);
                            break;
                    }

                    PropertyIdentifier wPropId = GetPropertyIdentifier(colDesc.PropertyId);
                    // Empty cells and tags without a branch here are ignored.
                    if (wPropId != 0 && recordValue != null)
                        switch (wPropId)
                        {
                            case PropertyIdentifier.PidTagAddrType:
                                tableRecipient.AddressType = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagDisplayName:
                                tableRecipient.DisplayName = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagDisplayType:
                                tableRecipient.DisplayType = (int)recordValue;
                                break;
                            case PropertyIdentifier.PidTagEntryId:
                                tableRecipient.EntryId = GetByteStringProperty(PropertyType.PtypBinary, recordValue);
                                break;
                            case PropertyIdentifier.PidTagEmailAddress:
                                tableRecipient.EmailAddress = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagLtpRowId:
                                // The row id is the key the attachment's table data is stored
                                // under, later matched against the attachment node's nid.
                                if (nid.NidType == NidType.AttachmentTable)
                                    attachmentNid = (uint)(int)recordValue;
                                break;
                            case PropertyIdentifier.PidTagObjectType:
                                tableRecipient.ObjectType = (int)recordValue;
                                break;
                            case PropertyIdentifier.PidTagResponsibility:
                                tableRecipient.Responsibility = (bool)recordValue;
                                break;
                            case PropertyIdentifier.PidTagRecipientType:
                                tableRecipient.Type = (RecipientType)((uint)(int)recordValue);
                                break;
                            case PropertyIdentifier.PidTagSearchKey:
                                tableRecipient.SearchKey = GetByteStringProperty(PropertyType.PtypBinary, recordValue);
                                break;
                            case PropertyIdentifier.PidTagSendRichInfo:
                                tableRecipient.SendRichInfo = (bool)recordValue;
                                break;
                            case PropertyIdentifier.PidTag7BitDisplayName:
                                tableRecipient.SevenBitDisplayName = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagSmtpAddress:
                                tableRecipient.SmtpAddress = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagAttachSize:
                                emailAttachment.Size = (int)recordValue;
                                break;
                            case PropertyIdentifier.PidTagAttachFilename:
                                emailAttachment.Filename = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagAttachFlags:
                                emailAttachment.SetAttachmentFlags((uint)(int)recordValue);
                                break;
                            case PropertyIdentifier.PidTagAttachMethod:
                                emailAttachment.AttachmentMethod = (AttachmentMethod)((uint)(int)recordValue);
                                break;
                            case PropertyIdentifier.PidTagAttachPathname:
                                emailAttachment.Pathname = recordValue != null ? recordValue.ToString() : null ?? string.Empty;
                                break;
                            case PropertyIdentifier.PidTagRenderingPosition:
                                emailAttachment.RenderingPosition = (uint)(int)recordValue;
                                break;
                        }
                }

                if (nid.NidType == NidType.RecipientTable)
                // The object to confirm in the recipient table is fully populated and represented - MS-PST 2.4.4.1
                {
                    // Appointments file To, Cc and Bcc recipients as required, optional and
                    // resource attendees; other messages use To, Cc and Bcc. Other recipient types
                    // are dropped.
                    MessageClassMappings type = Email.GetMessageClassMapping(CurrentMessage.MessageClass);
                    switch (tableRecipient.Type)
                    {
                        case RecipientType.To:
                            if (type == MessageClassMappings.Appointment)
                                CurrentMessage.AppointmentData.Required.Add(tableRecipient);
                            else
                                CurrentMessage.To.Add(tableRecipient);
                            break;
                        case RecipientType.Cc:
                            if (type == MessageClassMappings.Appointment)
                                CurrentMessage.AppointmentData.Optional.Add(tableRecipient);
                            else
                                CurrentMessage.Cc.Add(tableRecipient);
                            break;
                        case RecipientType.Bcc:
                            if (type == MessageClassMappings.Appointment)
                                CurrentMessage.AppointmentData.Resources.Add(tableRecipient);
                            else
                                CurrentMessage.Bcc.Add(tableRecipient);
                            break;
                    }
                }

                // Figure Attachment table data
                if (nid.NidType == NidType.AttachmentTable && emailAttachment.Size != 0)
                    _attachmentTableData.Add(attachmentNid, emailAttachment);
            }
        }

        /// <summary>
        /// Walks the node B-tree depth-first from bref and acts on each leaf entry by
        /// _currentActivity. Intermediate pages recurse into each child; after a child returns, the
        /// loop ends when a search has matched or the activity is GetMessageStore, and the method
        /// returns once the name-to-id map is complete. In leaf pages, each entry with a known data
        /// bid is counted, matched, recorded or passed to BlockProcessor with a chain starting at
        /// Page.
        /// </summary>
        private void WalkTheBlocks(Bref bref)
        {
            // Get the next page and start itrating
            byte[] pageBytes = _buffer.CopyBytes(bref.Ib, _pageSize);
            uint cEnt;
            uint cbEnt;
            uint cLevel;
            ushort pType;
            if (!GetTrailerValues(pageBytes, FileType, out cEnt, out cbEnt, out cLevel, out pType))
                throw new Exception("Unable to get trailer data for page data: /r/n" + Support.StringifyBytes(pageBytes, 0, _pageSize));

            // Go through all the entries and handle those NODE entry types
            uint i = 0;
            for (var ulCount = 0; ulCount < cEnt; ulCount++)
            {
                // Non-leaf BTPAGES
                if (cLevel > 0)
                {
                    // An intermediate entry is a key followed by a BREF, so the BREF begins 4
                    // bytes in for ANSI and 8 otherwise.
                    uint offset = (uint)(FileType == FileType.Ansi ? 4 : 8);
                    bref = GetBrefData(pageBytes, i + offset);
                    WalkTheBlocks(bref);
                    // GetMessageStore ends after the first child page; a matched search ends every
                    // level on the way up.
                    if (_currentActivity == Activity.GetMessageStore || (_currentActivity == Activity.Search && _foundMatchingMessage))
                        break;
                    if (_currentActivity == Activity.GetNameToIdMapping && _nameToIdMappingComplete)
                        return;
                }
                else // Our working leaf BTPAGES
                {
                    if (pType == (byte)PageType.NodeBTree)
                    {
                        Nid nid;
                        ulong bidData;
                        ulong bidSub;
                        Nid parentNid;
                        // ANSI entries are 4-byte nid, data bid, subnode bid and parent nid;
                        // Unicode reads an 8-byte nid and bids at 0, 8 and 16 and a 4-byte parent
                        // at 24.
                        if (FileType == FileType.Ansi)
                        {
                            nid = new Nid(BitConverter.ToUInt32(pageBytes, (int)i), FileType);
                            bidData = BitConverter.ToUInt32(pageBytes, (int)i + 4);
                            bidSub = BitConverter.ToUInt32(pageBytes, (int)i + 8);
                            parentNid = new Nid(BitConverter.ToUInt32(pageBytes, (int)i + 12), FileType);
                        }
                        else
                        {
                            nid = new Nid((uint)BitConverter.ToUInt64(pageBytes, (int)i), FileType);
                            bidData = BitConverter.ToUInt64(pageBytes, (int)i + 8);
                            bidSub = BitConverter.ToUInt64(pageBytes, (int)i + 16);
                            parentNid = new Nid(BitConverter.ToUInt32(pageBytes, (int)i + 24), FileType);
                        }

                        // These have to be fixed if they are odd - They get padded to even if they are odd when they are stored MS-PST 2.2.2.7.7.4.4
                        if (bidData % 2 == 1)
                            bidData--;
                        if (bidSub % 2 == 1)
                            bidSub--;

                        BlockPointer dataPointer = null;
                        BlockPointer subPointer = null;

                        // Nodes whose data bid is not in _blockPointers are passed over in every
                        // activity, counting included.
                        if (bidData != 0 && _blockPointers.ContainsKey(bidData))
                            dataPointer = _blockPointers[bidData];
                        if (bidSub != 0 && _blockPointers.ContainsKey(bidSub))
                            subPointer = _blockPointers[bidSub];

                        if (dataPointer != null)
                        {
                            if (_currentActivity == Activity.CountMessages)
                            {
                                if (nid.NidType == NidType.NormalMessage)
                                    _messageCount++;
                            }
                            else
                            {
                                // See BlockProcessor - Necessary to populate the starting type
                                var offsetNode = new List<ParentType> { ParentType.Page };

                                // Match the searched message or collect the message references
                                if ((_currentActivity == Activity.Search || _currentActivity == Activity.GetMessageIds) && nid.NidType == NidType.NormalMessage)
                                {
                                    // Entry ids are built only for message nodes in Search and
                                    // GetMessageIds, and they depend on the store's record key.
                                    string entryId = CreateEntryId(nid);
                                    if (_currentActivity == Activity.Search && entryId == _searchId)
                                    {
                                        _foundMatchingMessage = true;
                                        _searchNidValue = nid.Value;
                                    }
                                    else if (_currentActivity == Activity.GetMessageIds)
                                    {
                                        // The chain captured here holds only Page, which
                                        // FindSpecificMessage later copies before processing.
                                        var messageData = new MessageData(entryId, bidData, bidSub, nid, parentNid, dataPointer, subPointer, offsetNode.ToArray());
                                        _messageDataList.Add(messageData);
                                    }
                                }

                                // Get the messages for the NID record defined here
                                bool doProcessData = false;
                                // Which nodes are processed: all for GetMessageStore and
                                // GetMessages, until done for the name map, non-messages for the
                                // folder and common passes, folders only while collecting ids, and
                                // in a search only the match.
                                switch (_currentActivity)
                                {
                                    case Activity.GetMessageStore:
                                    case Activity.GetMessages:
                                        doProcessData = true;
                                        break;
                                    case Activity.GetNameToIdMapping:
                                        doProcessData = !_nameToIdMappingComplete;
                                        break;
                                    case Activity.GetFolders:
                                    case Activity.GetCommonProperties:
                                        doProcessData = nid.NidType != NidType.NormalMessage;
                                        break;
                                    case Activity.GetMessageIds:
                                        doProcessData = nid.NidType == NidType.NormalFolder;
                                        break;
                                    case Activity.Search:
                                        doProcessData = _foundMatchingMessage;
                                        break;
                                }
                                if (doProcessData)
                                    BlockProcessor(offsetNode, bidData, bidSub, nid, parentNid, dataPointer, subPointer, true);

                                // doStop ends only this leaf page's loop; the intermediate level
                                // above decides separately whether to continue.
                                bool doStop = false;
                                switch (_currentActivity)
                                {
                                    case Activity.GetMessageStore:
                                        doStop = true;
                                        break;
                                    case Activity.GetNameToIdMapping:
                                        doStop = _nameToIdMappingComplete;
                                        break;
                                    case Activity.GetFolders:
                                    case Activity.GetCommonProperties:
                                        doStop = nid.NidType == NidType.NormalMessage;
                                        break;
                                    case Activity.Search:
                                        doStop = _foundMatchingMessage;
                                        break;
                                }
                                if (doStop)
                                    break;
                            }
                        }
                    }
                }
                // Entries are cbEnt bytes apart, whatever the page level.
                i = i + cbEnt;
            }
        }
    }
}
