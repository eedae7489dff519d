/*
 * Reads a message stored in the compound file format from a byte buffer and builds an Email from
 * it. ReadMsg builds the sector allocation tables, reads every 128-byte directory entry, and
 * groups the entries into storages, each with its own streams. The storages are the top-level
 * message, recipients, attachments, embedded messages and the named-property map. It then decodes
 * the stream contents into properties. Most state lives in instance fields shared by these phases,
 * so the steps in ReadMsg must run in their set order: the directory needs the FAT, stream reads
 * need the mini stream and mini FAT, and named-property lookups need the GUID, entry and string
 * streams collected before any property is saved. Decoded values are routed by identifier into
 * typed Email, Recipient and EmailAttachment fields, unrecognised ones are kept in generic
 * property maps, and embedded messages are saved by recursion that temporarily swaps the Email
 * being filled.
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
    /// Holds all parse state for one buffer in instance fields, which the phases of ReadMsg fill in
    /// turn. The CurrentMessage and CurrentAttachment members it assigns are inherited. Directory
    /// entries are identified by their position in the directory chain, and uint.MaxValue is used
    /// throughout as the "no entry" id for parent, child and sibling links.
    /// </summary>
    public class CustomMsgReaderEngine : MailObjectReader, IDisposable
    {
        /// <summary>
        /// Returned by GetNamedProperty when a mapping record's WGuid is 1; PsPublicStrings below
        /// is returned for 2, and higher values index _guids.
        /// </summary>
        private static readonly Guid PsMapi = new Guid("00020328-0000-0000-C000-000000000046");
        private static readonly Guid PsPublicStrings = new Guid("00020329-0000-0000-C000-000000000046");
        /// <summary>
        /// Header bytes skipped before the 16-byte records of a __properties_version1.0 stream: 8
        /// in recipient and attachment storages, 24 in embedded messages and 32 in the top-level
        /// message. For example, a 96-byte top-level stream holds (96 - 32) / 16 = 4 records.
        /// </summary>
        private const int DefaultHeaderSize = 8;
        private const int EmbeddedMessageHeaderSize = 24;
        /// <summary>
        /// Name of the stream of 8-byte NameId records; the k-th record read becomes _nameIds[k]
        /// and describes named property id 0x8000 + k.
        /// </summary>
        private const string EntryStreamName = "__substg1.0_00030102";
        /// <summary>
        /// Name of the stream whose consecutive 16-byte GUIDs fill _guids; a mapping record with
        /// WGuid 3 or more resolves to _guids[WGuid - 3].
        /// </summary>
        private const string GuidStreamName = "__substg1.0_00020102";
        /// <summary>
        /// Storage that holds the GUID, entry and string streams, plus the mapping streams that go
        /// into _nameIdData; AdjustRecipientEntries keeps it second in the storage list.
        /// </summary>
        private const string NameIdStorage = "__nameid_version1.0";
        /// <summary>
        /// Prefix of per-property stream names. The four hex characters after it give the property
        /// id and the next four give the property type, and a 29-character name marks one element
        /// of a multi-valued property.
        /// </summary>
        private const string PropertyNamePrefix = "__substg1.0_";
        /// <summary>
        /// Name of the stream of fixed-length property records decoded by ProcessPropertyStream.
        /// </summary>
        private const string PropertyStreamName = "__properties_version1.0";
        /// <summary>
        /// Name of the stream whose bytes GetNamedProperty reads as a 4-byte length followed by
        /// UTF-16 text, addressed by the offset held in a NameId record.
        /// </summary>
        private const string StringStreamName = "__substg1.0_00040102";
        private const int TopLevelHeaderSize = 32;
        /// <summary>
        /// Entire input; every sector offset computed below indexes into it.
        /// </summary>
        private readonly byte[] _buffer;
        /// <summary>
        /// Maps each storage id to a list that starts with the storage entry and continues with the
        /// streams WalkForStreams collected for it; ProcessAllStorageLists strips the first item
        /// before walking the rest.
        /// </summary>
        private Dictionary<uint, List<DirectoryEntry>> _allEntries;
        /// <summary>
        /// Recipient being filled by SaveStorageObjectData and GetRecipientProperty, then filed
        /// into a recipient list by AddRecipient.
        /// </summary>
        private Recipient _currentRecipient;
        /// <summary>
        /// File allocation table: the value at index n is the sector that follows sector n in its
        /// chain, or SectorName.EndOfChain.
        /// </summary>
        private List<uint> _fatEntries;
        private List<Guid> _guids;
        /// <summary>
        /// Parsed from the first 512 bytes; supplies the sector sizes, the mini stream cutoff and
        /// the start sectors of the directory, mini FAT and DIFAT chains.
        /// </summary>
        private MsgHeader _header;
        /// <summary>
        /// Every directory entry keyed by id; SetParent writes parent ids back here, and the
        /// ancestor walks read from it.
        /// </summary>
        private Dictionary<uint, DirectoryEntry> _mainList;
        /// <summary>
        /// Email currently receiving property values. It is CurrentMessage for the outer message
        /// and is swapped for a new Email while an embedded message is saved.
        /// </summary>
        private Email _message;
        /// <summary>
        /// Top-level and embedded message structures in the order ProcessAllStorageLists finished
        /// them; ReadMsg starts saving from index 0.
        /// </summary>
        private List<MessageStructure> _messages;
        /// <summary>
        /// Mini FAT: next-mini-sector links used for streams smaller than the header's cutoff size.
        /// </summary>
        private List<uint> _miniFatEntries;
        /// <summary>
        /// Contents of the root entry's stream, which holds the mini sectors; GetStreamData reads
        /// small streams from here.
        /// </summary>
        private byte[] _miniStream;
        /// <summary>
        /// Element bytes of multi-valued binary properties, keyed by the 8-character tag from the
        /// element stream name and ordered by element index.
        /// </summary>
        private Dictionary<string, List<byte[]>> _multipleBinaryEntries;
        /// <summary>
        /// Same layout for multi-valued string properties; GetPublicStringProperty reads keywords
        /// from it.
        /// </summary>
        private Dictionary<string, List<string>> _multipleStringEntries;
        /// <summary>
        /// Streams of the named-property storage, keyed by the part of their name after the
        /// 12-character prefix; GetNamedProperty looks for mapping records here.
        /// </summary>
        private Dictionary<string, byte[]> _nameIdData;
        private List<NameId> _nameIds;
        /// <summary>
        /// Directory entries not yet assigned to a storage list. The walks remove each entry they
        /// claim, so a later walk cannot collect it a second time.
        /// </summary>
        private Dictionary<uint, DirectoryEntry> _otherEntries;
        /// <summary>
        /// Number of 4-byte entries per FAT or DIFAT sector: 128 for major version 3 and 1024
        /// otherwise, matching 512-byte and 4096-byte sectors.
        /// </summary>
        private int _sectorCount;
        /// <summary>
        /// Bytes of the string stream, used by GetNamedProperty for string-named properties.
        /// </summary>
        private byte[] _stringStream;

        /// <summary>
        /// Reads the whole file into _buffer through Support.BufferInputFile; nothing is parsed
        /// until ReadMsg runs.
        /// </summary>
        private CustomMsgReaderEngine(string inputPath)
        {
            _buffer = Support.BufferInputFile(inputPath);
        }

        /// <summary>
        /// Keeps a reference to the caller's array rather than a copy, so the array must stay
        /// unchanged until ReadMsg has finished.
        /// </summary>
        private CustomMsgReaderEngine(byte[] buffer)
        {
            _buffer = buffer;
        }

        /// <summary>
        /// Returns CurrentMessage, which is the outer Email once ReadMsg has run.
        /// </summary>
        public Email Message
        {
            get { return CurrentMessage; }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns an engine that has only loaded the file; the caller must call ReadMsg to get the
        /// Email.
        /// </summary>
        public static CustomMsgReaderEngine CreateReader(string inputPath)
        {
            return new CustomMsgReaderEngine(inputPath);
        }

        public static CustomMsgReaderEngine CreateReader(byte[] buffer)
        {
            return new CustomMsgReaderEngine(buffer);
        }

        /// <summary>
        /// Parses the buffer in one step, the same as CreateReader followed by ReadMsg.
        /// </summary>
        public static Email FromBuffer(byte[] buffer)
        {
            var engine = new CustomMsgReaderEngine(buffer);
            return engine.ReadMsg();
        }

        public static Email FromFile(string inputPath)
        {
            var engine = new CustomMsgReaderEngine(inputPath);
            return engine.ReadMsg();
        }

        /// <summary>
        /// Runs the parsing phases in dependency order. The FAT must exist before the directory
        /// chain and mini stream are followed. The directory must be grouped before mini-FAT-backed
        /// streams are read in ProcessAllStorageLists. All streams, including the named-property
        /// tables, must be read before SaveAllMessageData decodes any property.
        /// </summary>
        public Email ReadMsg()
        {
            Initialize();
            GetHeaderAndFatSectorData();
            CreateAllDirectoryEntries();
            GetMiniFatSectorData();
            ProcessAllStorageLists();
            // Replaces the Email created by Initialize so the result starts empty, and points
            // _message at it so top-level properties land in the returned object.
            CurrentMessage = new Email();
            _message = CurrentMessage;
            // Saves from the first collected message structure; this recurses into embedded
            // messages through their attachments.
            SaveAllMessageData(_messages[0]);
            return CurrentMessage;
        }

        /// <summary>
        /// Reorders the storage list in place until a full pass makes no change. The named-property
        /// storage is moved to index 1. A recipient sitting between an attachment and that
        /// attachment's embedded message is moved in front of the attachment.
        /// </summary>
        private static void AdjustRecipientEntries(IList<DirectoryEntry> entryList)
        {
            bool finished;
            do
            {
                finished = true;

                for (var i = 0; i < entryList.Count; i++)
                {
                    if (entryList[i].Name == NameIdStorage && i != 1)
                    {
                        // Fact: The "__nameid_version1.0" storage is always an immediate child of the root entry.
                        // Fact: The "__nameid_version1.0" storage is always the second entry in our list.
                        //       (The first entry is the root entry itself.)
                        // Action: Move it into the second spot in our list.
                        DirectoryEntry nameIdEntry = entryList[i];
                        entryList.RemoveAt(i);
                        entryList.Insert(1, nameIdEntry);
                        finished = false;
                        break;
                    }
                    // Example: [root, nameid, attachment, recipient, embedded] matches at i = 4.
                    // The recipient at 3 is removed and reinserted at 2, giving [root, nameid,
                    // recipient, attachment, embedded], and the pass restarts.
                    if (entryList[i].IsEmbeddedMessage && entryList[i - 1].IsRecipient && entryList[i - 2].IsAttachment)
                    {
                        // Left siblings are not visited when assigning parents, so we have to rearrange things 
                        // so we have a chance to process the Attachment first
                        DirectoryEntry recipientEntry = entryList[i - 1];
                        entryList.RemoveAt(i - 1);
                        entryList.Insert(i - 2, recipientEntry);
                        finished = false;
                        break;
                    }
                }
            } while (!finished);
        }

        /// <summary>
        /// Decodes raw property bytes by type and returns null for null input. Fixed-size values
        /// are read from offset 0 with BitConverter, so an 8-byte slot from a property stream
        /// yields an Int32 from its first four bytes. Unlisted types return the bytes unchanged.
        /// </summary>
        private static object GetPropertyValue(byte[] data, PropertyType propertyType)
        {
            if (data == null)
                return null;
            DateTime zeroTime;
            switch (propertyType)
            {
                case PropertyType.PtypInteger16:
                    return BitConverter.ToInt16(data, 0);

                case PropertyType.PtypInteger32:
                    return BitConverter.ToInt32(data, 0);

                case PropertyType.PtypCurrency:
                case PropertyType.PtypInteger64:
                    return BitConverter.ToInt64(data, 0);

                case PropertyType.PtypFloating32:
                    return BitConverter.ToSingle(data, 0);

                case PropertyType.PtypFloating64:
                    return BitConverter.ToDouble(data, 0);

                case PropertyType.PtypBoolean:
                    // True only when the first byte is exactly 1; any other value, including 2,
                    // gives false.
                    return (data[0] == 1);

                // 8-bit strings are decoded as UTF-8 regardless of the message code page.
                case PropertyType.PtypString8:
                    return Encoding.UTF8.GetString(data);

                case PropertyType.PtypString:
                    return Encoding.Unicode.GetString(data);

                case PropertyType.PtypFloatingTime:
                case PropertyType.PtypTime:
                    // PtypTime counts 100-nanosecond ticks from 1601-01-01, the same unit as
                    // DateTime ticks. PtypFloatingTime counts days from 1899-12-30, so 1.5 decodes
                    // to 1899-12-31 12:00. Both results have DateTimeKind.Unspecified.
                    zeroTime = (propertyType == PropertyType.PtypTime) ? new DateTime(1601, 1, 1) : new DateTime(1899, 12, 30);
                    return (propertyType == PropertyType.PtypTime)
                               ? zeroTime.AddTicks(BitConverter.ToInt64(data, 0))
                               : zeroTime.AddDays(BitConverter.ToDouble(data, 0));

                case PropertyType.PtypGuid:
                    return new Guid(data);

                case PropertyType.PtypObject:
                case PropertyType.PtypBinary:
                    return data;

                case PropertyType.PtypMultipleInteger16:
                    {
                        // The element count is the byte length divided by the element size, and a
                        // trailing partial element is ignored; for example, 5 bytes give two Int16
                        // values.
                        var arrayLength = data.Length / 2;
                        var returnArray = new short[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToInt16(data, i * 2);
                        return returnArray;
                    }

                case PropertyType.PtypMultipleInteger32:
                    {
                        var arrayLength = data.Length / 4;
                        var returnArray = new int[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToInt32(data, i * 4);
                        return returnArray;
                    }

                case PropertyType.PtypMultipleInteger64:
                case PropertyType.PtypMultipleCurrency:
                    {
                        var arrayLength = data.Length / 8;
                        var returnArray = new long[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToInt64(data, i * 8);
                        return returnArray;
                    }

                case PropertyType.PtypMultipleFloating32:
                    {
                        var arrayLength = data.Length / 4;
                        var returnArray = new float[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToSingle(data, i * 4);
                        return returnArray;
                    }

                case PropertyType.PtypMultipleFloating64:
                    {
                        var arrayLength = data.Length / 8;
                        var returnArray = new double[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToDouble(data, i * 8);
                        return returnArray;
                    }

                case PropertyType.PtypMultipleFloatingTime:
                case PropertyType.PtypMultipleTime:
                    {
                        var arrayLength = data.Length / 8;
                        var returnArray = new DateTime[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                        {
                            zeroTime = (propertyType == PropertyType.PtypMultipleTime) ? new DateTime(1601, 1, 1) : new DateTime(1899, 12, 30);
                            returnArray[i] = (propertyType == PropertyType.PtypMultipleTime)
                                                 ? zeroTime.AddTicks(BitConverter.ToInt64(data, i * 8))
                                                 : zeroTime.AddDays(BitConverter.ToDouble(data, i * 8));
                        }
                        return returnArray;
                    }

                case PropertyType.PtypMultipleGuid:
                    {
                        var arrayLength = data.Length / 16;
                        var returnArray = new Guid[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                        {
                            var tempGuid = new byte[16];
                            Array.Copy(data, i * 16, tempGuid, 0, 16);
                            returnArray[i] = new Guid(tempGuid);
                        }
                        return returnArray;
                    }

                case PropertyType.PtypMultipleString:
                case PropertyType.PtypMultipleString8:
                    {
                        // For multi-valued strings the returned values are Int32s read every 4
                        // bytes, not the text. The strings themselves are gathered into
                        // _multipleStringEntries from the per-element streams.
                        var arrayLength = data.Length / 4;
                        var returnArray = new int[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToInt32(data, i * 4);
                        return returnArray;
                    }

                case PropertyType.PtypMultipleBinary:
                    {
                        // Reads an Int32 from the first 4 bytes of each 8-byte item; the element
                        // bytes themselves are gathered separately into _multipleBinaryEntries.
                        var arrayLength = data.Length / 8;
                        var returnArray = new int[arrayLength];
                        for (var i = 0; i < arrayLength; i++)
                            returnArray[i] = BitConverter.ToInt32(data, i * 8);
                        return returnArray;
                    }

                default:
                    return data;
            }
        }

        /// <summary>
        /// Copies the root, attachment and named-property entries into a new list. Right after each
        /// attachment it inserts the embedded-message storage found below it, if there is one, and
        /// removes that entry from _otherEntries.
        /// </summary>
        private List<DirectoryEntry> AddEmbeddedEmails(List<DirectoryEntry> storageObjects)
        {
            var objectList = new List<DirectoryEntry>();
            foreach (var entry in storageObjects)
            {
                objectList.Add(entry);

                if (!entry.IsAttachment) continue;
                // Note that we can always progress down the right siblings because we have an undocumented rule that says
                // if an attachment has an embedded message, then the embedded message is the only sibling 
                // of the attachment that will appear.
                WalkToEmbedOrEnd(entry.Id, entry, objectList);
            }
            return objectList;
        }

        /// <summary>
        /// Files _currentRecipient by its type. When the message class maps to an appointment, To,
        /// Cc and Bcc become required attendees, optional attendees and resources. Recipients of
        /// any other type are not added anywhere.
        /// </summary>
        private void AddRecipient()
        {
            // The class is read from CurrentMessage, which stays on the outermost message even
            // while _message points at an embedded one. It is known at this point only because
            // message properties are saved before recipients.
            var classType = Email.GetMessageClassMapping(CurrentMessage.MessageClass);
            switch (_currentRecipient.Type)
            {
                case RecipientType.To:
                    {
                        if (classType == MessageClassMappings.Appointment)
                            _message.AppointmentData.Required.Add(_currentRecipient);
                        else
                            _message.To.Add(_currentRecipient);
                        break;
                    }

                case RecipientType.Cc:
                    {
                        if (classType == MessageClassMappings.Appointment)
                            _message.AppointmentData.Optional.Add(_currentRecipient);
                        else
                            _message.Cc.Add(_currentRecipient);
                        break;
                    }

                case RecipientType.Bcc:
                    {
                        if (classType == MessageClassMappings.Appointment)
                            _message.AppointmentData.Resources.Add(_currentRecipient);
                        else
                            _message.Bcc.Add(_currentRecipient);
                        break;
                    }
            }
            return;
        }

        /// <summary>
        /// Builds a new list in which the recipient storages found under each entry follow that
        /// entry, then fixes the order and the parent ids. Each recipient is taken out of
        /// _otherEntries when found, so it is listed once, under the first entry whose walk reaches
        /// it.
        /// </summary>
        private List<DirectoryEntry> AddRecipients(List<DirectoryEntry> objectsWithEmails)
        {
            var objectList = new List<DirectoryEntry>();

            var offset = -1;
            foreach (var entry in objectsWithEmails)
            {
                offset++;
                objectList.Add(entry);
                if (entry.IsNameId)
                    continue;
                // Named-property storages are skipped, and attachments are walked only when the
                // next entry is an embedded message; the offset check keeps the lookahead inside
                // the list. For [root, attachment, embedded], the root, the attachment and the
                // embedded message are all walked.
                if (!entry.IsAttachment || ((offset + 1 != objectsWithEmails.Count) && objectsWithEmails[offset + 1].IsEmbeddedMessage))
                    WalkForRecipients(entry, objectList);
            }

            // Reordering must come before SetParentIds, which then gives each recipient and
            // attachment the id of its owning message storage.
            AdjustRecipientEntries(objectList);
            SetParentIds(objectList);
            return objectList;
        }

        /// <summary>
        /// Creates _allEntries with one list per storage, in storage-list order, holding the
        /// storage followed by the streams reached from it. WalkForStreams removes each stream from
        /// _otherEntries, so a stream reachable from two storages goes to the earlier one;
        /// AdjustPropertiesEntries then moves misplaced properties streams.
        /// </summary>
        private void AddStreamEntries(List<DirectoryEntry> allStorageObjects)
        {
            _allEntries = new Dictionary<uint, List<DirectoryEntry>>();
            for (var i = 0; i < allStorageObjects.Count; i++)
            {
                var entry = allStorageObjects[i];
                var entryList = new List<DirectoryEntry> { entry };
                if ((entry.IsAttachment) && (i < (allStorageObjects.Count - 1)))
                {
                    var nextEntry = allStorageObjects[i + 1];
                    // The sibling transfer applies only when the attachment is followed by its
                    // embedded message and each of the attachment's own sibling links is either
                    // absent or points at a storage. This means no stream links of the attachment
                    // are overwritten.
                    if ((nextEntry.IsEmbeddedMessage) && ((entry.LeftSiblingId == uint.MaxValue) || _mainList[entry.LeftSiblingId].IsStorage) &&
                        ((entry.RightSiblingId == uint.MaxValue) || _mainList[entry.RightSiblingId].IsStorage))
                    {
                        // one attachment with a embedded message, transfer the messages siblings to the embedded message
                        // as only one can be traversed. Ignore any streams attached to this particular attachment
                        // (there should not be any according from the documentation), as we would loose sibling entries.
                        if (nextEntry.LeftSiblingId != uint.MaxValue && nextEntry.RightSiblingId != uint.MaxValue)
                        {
                            entry.LeftSiblingId = nextEntry.LeftSiblingId;
                            entry.RightSiblingId = nextEntry.RightSiblingId;
                            nextEntry.LeftSiblingId = uint.MaxValue;
                            nextEntry.RightSiblingId = uint.MaxValue;

                            allStorageObjects[i + 1] = nextEntry;
                        }
                    }
                }
                // Starting from the storage entry itself, collects every stream still in
                // _otherEntries that is reachable through child and sibling links.
                WalkForStreams(entry, entryList);
                _allEntries.Add(entry.Id, entryList);
            }

            // Runs only after all lists exist, because it moves properties streams between lists.
            AdjustPropertiesEntries();
        }

        /// <summary>
        /// Repeats passes until no properties stream moves. Each pass scans the lists in key order
        /// and remembers the most recent storage with no properties stream of its own, ignoring the
        /// named-property storage. When a list holds two properties streams and such a storage has
        /// been seen, the one not reached through a Child link moves to that storage's list and the
        /// pass restarts.
        /// </summary>
        private void AdjustPropertiesEntries()
        {
            bool finished;
            do
            {
                // Reset on each pass. Despite its name, it holds the key of a storage lacking a
                // properties stream, or uint.MaxValue when none has been seen yet in this pass.
                var parentIdWithPropertiesStorage = uint.MaxValue;
                finished = true;
                foreach (var key in _allEntries.Keys)
                {
                    var hasProperties = false;
                    var foundProperties = -1;
                    var entryList = _allEntries[key];

                    for (var i = 0; i < entryList.Count; i++)
                    {
                        if (entryList[i].Name != PropertyStreamName) continue;
                        if (foundProperties == -1)
                        {
                            foundProperties = i;
                            hasProperties = true;
                            continue;
                        }
                        // A second properties stream stays in place when no earlier storage in
                        // this pass is missing one.
                        if (parentIdWithPropertiesStorage == uint.MaxValue)
                            continue;

                        var propertyPositionToMove = -1;
                        // The stream whose run of stream ancestors hangs off its storage as a
                        // Child belongs to this list, and the other one is moved. If the first
                        // copy is reached by Child, the copy at i moves; if neither is, nothing
                        // moves.
                        var entry1Dir = GetParentStorageDirection(_mainList[entryList[foundProperties].Id]);
                        var entry2Dir = GetParentStorageDirection(_mainList[entryList[i].Id]);
                        if (entry1Dir == ParentDirection.Child)
                            propertyPositionToMove = i;
                        else if (entry2Dir == ParentDirection.Child)
                            propertyPositionToMove = foundProperties;
                        if (propertyPositionToMove == -1)  // no adjusting needed
                            continue;

                        var propertyEntry = entryList[propertyPositionToMove];
                        entryList.RemoveAt(propertyPositionToMove);
                        // Appends the moved stream to the remembered storage's list, then breaks
                        // because entryList has changed; clearing finished forces another full
                        // pass.
                        _allEntries[parentIdWithPropertiesStorage].Add(propertyEntry);
                        finished = false;
                        break;
                    }
                    // Checked after the scan, so a storage can only receive streams from lists
                    // that come later in the same pass; entryList[0] is still the storage entry
                    // here.
                    if (hasProperties || entryList[0].Name == NameIdStorage)
                        continue;
                    parentIdWithPropertiesStorage = key;
                }
            } while (!finished);
        }

        /// <summary>
        /// Builds the ordered storage list in three stages, each taking entries out of
        /// _otherEntries, then groups the streams under each storage.
        /// </summary>
        private void CreateAllDirectoryEntries()
        {
            var allSummaryEntries = CreateRootAndAttachmentObjects();
            allSummaryEntries = AddEmbeddedEmails(allSummaryEntries);
            allSummaryEntries = AddRecipients(allSummaryEntries);
            AddStreamEntries(allSummaryEntries);
        }

        /// <summary>
        /// Copies the root entry's sector chain into _miniStream, which GetStreamData later
        /// addresses by mini sector. Example with 512-byte sectors and a 1300-byte stream: chunks
        /// of 512, 512 and 276 bytes are copied from three chained sectors.
        /// </summary>
        private void CreateMiniStream(uint startingSectorLocation, ulong streamSize)
        {
            // Rejects a declared size larger than the whole file before allocating.
            if (streamSize > (ulong)_buffer.Length)
                throw new System.IO.InvalidDataException("Mini stream size exceeds the file size.");
            _miniStream = new byte[streamSize];

            var nextInChain = startingSectorLocation;
            uint i = 0;
            var sectorsRead = 0;
            do
            {
                // A chain that visits more sectors than the FAT has entries must revisit a sector,
                // so the loop throws instead of cycling forever.
                if (++sectorsRead > _fatEntries.Count)
                    throw new System.IO.InvalidDataException("Sector chain does not terminate.");
                // Sector n starts at (n + 1) * SectorSize because the first sector-sized block of
                // the file holds the header; with 512-byte sectors, sector 3 starts at byte 2048.
                var miniStreamLocation = (nextInChain + 1) * _header.SectorSize;

                var size = (streamSize >= _header.SectorSize) ? _header.SectorSize : (uint)streamSize;
                Array.Copy(_buffer, miniStreamLocation, _miniStream, i, size);
                i += size;
                streamSize -= size;
                // Always do at least one iteration of do-while
                nextInChain = _fatEntries[(int)nextInChain];

            } while (nextInChain != (uint)SectorName.EndOfChain);
        }

        /// <summary>
        /// Reads every 128-byte directory entry along the directory sector chain and numbers them
        /// from 0 in chain order. Root, attachment and named-property storages go into the returned
        /// list, everything else goes into _otherEntries, and every entry also goes into _mainList.
        /// Parent links are then assigned by walking the tree from entry 0.
        /// </summary>
        private List<DirectoryEntry> CreateRootAndAttachmentObjects()
        {
            // Need to get the attachment information first, since any recipients in the attachment should come first in the list
            var summaryList = new List<DirectoryEntry>();
            _otherEntries = new Dictionary<uint, DirectoryEntry>();
            _mainList = new Dictionary<uint, DirectoryEntry>();
            // With 512-byte sectors each directory sector holds 4 entries, so ids 0-3 come from
            // the first directory sector, 4-7 from the next one in the chain, and so on.
            var directoryPerSector = _header.SectorSize / 128;
            var entryData = new byte[128];
            var nextInChain = _header.DirectorySectorStart;
            uint id = 0;
            var sectorsRead = 0;
            do
            {
                if (++sectorsRead > _fatEntries.Count)
                    throw new System.IO.InvalidDataException("Sector chain does not terminate.");
                uint offset = 0;
                for (var i = 0; i < directoryPerSector; i++)
                {
                    var sectorNumber = (nextInChain + 1) * _header.SectorSize;
                    Array.Copy(_buffer, sectorNumber + offset, entryData, 0, 128);
                    var entry = DirectoryEntry.CreateDirectoryEntry(entryData, id);
                    // Only the root, attachments and the named-property storage start groups;
                    // recipients and embedded messages are picked up later from _otherEntries by
                    // the walks.
                    if (entry.ObjectType == DirectoryObjectType.RootStorageObject ||
                        (entry.ObjectType == DirectoryObjectType.StorageObject && (entry.IsAttachment || entry.IsNameId)))
                    {
                        // Root entry or an attachment entry
                        summaryList.Add(entry);
                        if (entry.ObjectType == DirectoryObjectType.RootStorageObject)
                            CreateMiniStream(entry.StartingSectorLocation, entry.StreamSize);
                    }
                    else
                        _otherEntries.Add(id, entry);
                    _mainList.Add(id, entry);
                    offset += 128;
                    id++;
                }
                // Always do at least one iteration of do-while
                nextInChain = _fatEntries[(int)nextInChain];

            } while (nextInChain != (uint)SectorName.EndOfChain);

            // Entry 0 is taken as the root and given no parent; the recursion then reaches every
            // entry linked from it.
            SetParent(_mainList[0], ParentDirection.None, uint.MaxValue);
            return summaryList;
        }

        /// <summary>
        /// Maps a named property from the address property set onto contact fields. Ids outside
        /// AddressPropertyIdentifier are kept unnamed in NamedProperties, and defined ids without a
        /// case keep their enum member name. In both cases the property is added only if
        /// NamedProperties.Contains reports it absent.
        /// </summary>
        private void GetAddressProperty(NamedProperty namedProp, object propertyValue)
        {
            if (!Enum.IsDefined(typeof(AddressPropertyIdentifier), namedProp.Lid))
            {
                if (!_message.NamedProperties.Contains(namedProp))
                    _message.NamedProperties.Add(namedProp);
                return;
            }
            var propLid = (AddressPropertyIdentifier)namedProp.Lid;
            switch (propLid)
            {
                case AddressPropertyIdentifier.PidLidEmail1DisplayName:
                    _message.ContactData.ContactEmailDisplayAs = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidEmail1EmailAddress:
                    _message.ContactData.ContactEmail = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidEmail2DisplayName:
                    _message.ContactData.ContactEmail2DisplayAs = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidEmail2EmailAddress:
                    _message.ContactData.ContactEmail2 = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidEmail3DisplayName:
                    _message.ContactData.ContactEmail3DisplayAs = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidEmail3EmailAddress:
                    _message.ContactData.ContactEmail3 = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidHomeAddress:
                    _message.ContactData.HomeAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidInstantMessagingAddress:
                    _message.ContactData.InstantMessengerAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidOtherAddress:
                    _message.ContactData.OtherAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AddressPropertyIdentifier.PidLidWorkAddress:
                    _message.ContactData.BusinessAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                default:
                    namedProp.Name = propLid.ToString();
                    if (!_message.NamedProperties.Contains(namedProp))
                        _message.NamedProperties.Add(namedProp);
                    return;
            }
        }

        /// <summary>
        /// Maps appointment named properties onto AppointmentData and the label. The casts unbox,
        /// so each value must have been decoded as the matching type (Int32, Boolean, DateTime or
        /// byte array), otherwise an InvalidCastException is thrown. Times go through ToLocalTime,
        /// which treats the Unspecified values from GetPropertyValue as UTC.
        /// </summary>
        private void GetAppointmentProperty(NamedProperty namedProp, object propertyValue)
        {
            if (!Enum.IsDefined(typeof(AppointmentPropertyIdentifier), namedProp.Lid))
            {
                if (!_message.NamedProperties.Contains(namedProp))
                    _message.NamedProperties.Add(namedProp);
                return;
            }
            var propLid = (AppointmentPropertyIdentifier)namedProp.Lid;
            switch (propLid)
            {
                case AppointmentPropertyIdentifier.PidLidAppointmentColor:
                    _message.Label = (int)propertyValue;
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentDuration:
                    _message.AppointmentData.Duration = (int)propertyValue;
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentEndWhole:
                    _message.AppointmentData.EndTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentStartWhole:
                    _message.AppointmentData.StartTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentStateFlags:
                    _message.AppointmentData.MeetingStatus = (int)propertyValue;
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentSubType:
                    _message.AppointmentData.IsAllDayEvent = (bool)propertyValue;
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentTimeZoneDefinitionStartDisplay:
                    _message.AppointmentData.StartTimeZone = Support.GetTimeZoneDefinition((byte[])propertyValue);
                    return;

                case AppointmentPropertyIdentifier.PidLidAppointmentTimeZoneDefinitionEndDisplay:
                    _message.AppointmentData.EndTimeZone = Support.GetTimeZoneDefinition((byte[])propertyValue);
                    return;

                case AppointmentPropertyIdentifier.PidLidLocation:
                    _message.AppointmentData.Location = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AppointmentPropertyIdentifier.PidLidRecurrencePattern:
                    _message.AppointmentData.RecurrencePattern = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case AppointmentPropertyIdentifier.PidLidRecurrenceType:
                    _message.AppointmentData.RecurrenceType = (RecurrenceType)((int)propertyValue);
                    return;

                case AppointmentPropertyIdentifier.PidLidRecurring:
                    _message.AppointmentData.IsRecurring = (bool)propertyValue;
                    return;

                default:
                    namedProp.Name = propLid.ToString();
                    if (!_message.NamedProperties.Contains(namedProp))
                        _message.NamedProperties.Add(namedProp);
                    return;
            }
        }

        /// <summary>
        /// Decodes the streams of a recipient or attachment into _currentRecipient or
        /// CurrentAttachment. Single-property streams with ids of 0x8000 or more are resolved into
        /// named properties and stored on the recipient or attachment itself rather than on the
        /// message. Other ids go to the type-specific mapper.
        /// </summary>
        private void GetAttachmentOrRecipientProperties(List<DirectoryEntry> entries, MessageStorageType storageType)
        {
            foreach (var entry in entries)
            {
                if (entry.Name.StartsWith(PropertyNamePrefix))
                {
                    // Only add a value if we have a value to add
                    var propertyValue = GetPropertyValue(entry.Data, entry.PropertyType);
                    if (propertyValue == null) continue;
                    // Named Properties have an offset of 0x8000
                    if (entry.PropertyValue >= 0x8000)
                    {
                        // GetNamedProperty returns NamedProperty.Null when no mapping matches, and
                        // that result is stored like any other.
                        var namedProp = GetNamedProperty(entry.PropertyValue);
                        namedProp.Type = (ushort)entry.PropertyType;
                        namedProp.Value = propertyValue;
                        if (storageType == MessageStorageType.Recipient)
                        {
                            if (!_currentRecipient.NamedProperties.Contains(namedProp))
                                _currentRecipient.NamedProperties.Add(namedProp);
                        }
                        else
                        {
                            if (!CurrentAttachment.NamedProperties.Contains(namedProp))
                                CurrentAttachment.NamedProperties.Add(namedProp);
                        }
                        continue;
                    }

                    if (storageType == MessageStorageType.Recipient)
                        GetRecipientProperty(entry.PropertyValue, propertyValue, entry.PropertyType);
                    else
                        GetAttachmentProperty(entry.PropertyValue, propertyValue, entry.PropertyType);
                }
                else if (entry.Name == PropertyStreamName)
                {
                    // Recipient and attachment property streams have an 8-byte header; 24 is used
                    // only when the caller passes EmbeddedMessage.
                    var offsetSize = (storageType == MessageStorageType.EmbeddedMessage) ? EmbeddedMessageHeaderSize : DefaultHeaderSize;
                    ProcessPropertyStream(entry.Data, offsetSize, storageType);
                }
            }
        }

        /// <summary>
        /// Maps attachment property ids onto CurrentAttachment fields. The integer fields unbox the
        /// value as Int32, so they expect PtypInteger32 data. Unknown ids are kept in Properties
        /// under a 32-bit tag made from the id and type, and the first value for a tag wins.
        /// </summary>
        private void GetAttachmentProperty(ushort propertyIdValue, object propertyValue, PropertyType propertyType)
        {
            var propertyId = (PropertyIdentifier)propertyIdValue;
            switch (propertyId)
            {
                case PropertyIdentifier.PidTagAttachSize:
                    CurrentAttachment.Size = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagAttachFilename:
                    CurrentAttachment.Filename = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAttachFlags:
                    CurrentAttachment.SetAttachmentFlags((uint)(int)propertyValue);
                    return;

                case PropertyIdentifier.PidTagAttachMethod:
                    CurrentAttachment.AttachmentMethod = (AttachmentMethod)(int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagAttachPathname:
                    CurrentAttachment.Pathname = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagRenderingPosition:
                    CurrentAttachment.RenderingPosition = (uint)(int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagAttachDataBinary:
                    // Get this in AttachPayload storage so just ignore it, mostly (check that output is byte array)
                    if (propertyType != PropertyType.PtypObject)
                        CurrentAttachment.Attachment = (byte[])propertyValue;
                    return;

                case PropertyIdentifier.PidTagAttachContentId:
                    CurrentAttachment.ContentId = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAttachContentLocation:
                    CurrentAttachment.ContentLocation = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAttachLongFilename:
                    CurrentAttachment.LongFilename = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAttachLongPathname:
                    CurrentAttachment.LongPathname = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAttachMimeTag:
                    CurrentAttachment.MimeTag = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAttachTag:
                    CurrentAttachment.SetAttachmentTag((byte[])propertyValue);
                    return;

                default:
                {
                    // Example: id 0x1234 with type 0x0003 gives tag 0x12340003.
                    var tag = (uint)((propertyIdValue << 16) + (ushort)propertyType);
                    if (!CurrentAttachment.Properties.ContainsKey(tag))
                        CurrentAttachment.Properties.Add(tag, propertyValue);
                    return;
                }
            }
        }

        /// <summary>
        /// Maps common-set named properties onto task data, privacy and the flag due time.
        /// Companies go through GetByteArrayPropertyAsMultipleStrings together with the property
        /// type, and all times are shifted with ToLocalTime.
        /// </summary>
        private void GetCommonProperty(NamedProperty namedProp, object propertyValue, PropertyType propertyType)
        {
            if (!Enum.IsDefined(typeof(CommonPropertyIdentifier), namedProp.Lid))
            {
                if (!_message.NamedProperties.Contains(namedProp))
                    _message.NamedProperties.Add(namedProp);
                return;
            }
            var propLid = (CommonPropertyIdentifier)namedProp.Lid;
            switch (propLid)
            {
                case CommonPropertyIdentifier.PidLidCommonEnd:
                    _message.TaskData.CommonEndTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case CommonPropertyIdentifier.PidLidCommonStart:
                    _message.TaskData.CommonStartTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case CommonPropertyIdentifier.PidLidCompanies:
                    _message.TaskData.Companies = GetByteArrayPropertyAsMultipleStrings(propertyType, propertyValue);
                    return;

                case CommonPropertyIdentifier.PidLidPrivate:
                    _message.IsPrivate = (bool)propertyValue;
                    return;

                case CommonPropertyIdentifier.PidLidReminderSignalTime:
                    _message.FlagDueBy = ((DateTime)propertyValue).ToLocalTime();
                    return;

                default:
                    namedProp.Name = propLid.ToString();
                    if (!_message.NamedProperties.Contains(namedProp))
                        _message.NamedProperties.Add(namedProp);
                    return;
            }
        }

        /// <summary>
        /// Loads the header from the first 512 bytes and expands the whole FAT into _fatEntries.
        /// FAT sector numbers come from the header's list, followed by those held in each DIFAT
        /// sector. Each listed sector is then read as _sectorCount 4-byte entries appended in
        /// order, so _fatEntries[n] is the link for sector n.
        /// </summary>
        private void GetHeaderAndFatSectorData()
        {
            var headerBuffer = new byte[512];
            Array.Copy(_buffer, headerBuffer, 512);
            _header = MsgHeader.CreateMsgHeader(headerBuffer);

            _sectorCount = (_header.MajorVersion == 3) ? 128 : 1024;
            _fatEntries = new List<uint>();

            // The header lists the first 109 FAT sectors; DIFAT sectors list the rest, each one
            // ending with the number of the next DIFAT sector.
            var fatSectorNumbers = new List<uint>(_header.FatSectorLocations);
            var difatSector = _header.DiFatSectorStart;
            for (var i = 0; i < _header.DiFatSectorCount; i++)
            {
                // Each DIFAT sector holds _sectorCount - 1 FAT sector numbers and then, in its
                // last 4 bytes, the next DIFAT sector. With 512-byte sectors that is 127 numbers,
                // with the link at byte 508.
                var difatLocation = (int)((difatSector + 1) * _header.SectorSize);
                for (var j = 0; j < _sectorCount - 1; j++)
                    fatSectorNumbers.Add(BitConverter.ToUInt32(_buffer, difatLocation + j * 4));
                difatSector = BitConverter.ToUInt32(_buffer, difatLocation + (_sectorCount - 1) * 4);
            }

            foreach (var nextSectorNumber in fatSectorNumbers)
            {
                // The list of FAT sector numbers is taken to end at its first uint.MaxValue slot;
                // later slots are not read.
                if (nextSectorNumber == uint.MaxValue)
                    break;
                var byteLocation = (nextSectorNumber + 1) * _header.SectorSize;
                for (var j = 0; j < _sectorCount; j++)
                {
                    var sectorNumber = BitConverter.ToUInt32(_buffer, (int)byteLocation);
                    _fatEntries.Add(sectorNumber);
                    byteLocation += 4;
                }
            }
        }

        /// <summary>
        /// Maps journal named properties onto JournalData; start and end times go through
        /// ToLocalTime, and the two type fields become strings.
        /// </summary>
        private void GetLogProperty(NamedProperty namedProp, object propertyValue)
        {
            if (!Enum.IsDefined(typeof(LogPropertyIdentifier), namedProp.Lid))
            {
                if (!_message.NamedProperties.Contains(namedProp))
                    _message.NamedProperties.Add(namedProp);
                return;
            }
            var propLid = (LogPropertyIdentifier)namedProp.Lid;
            switch (propLid)
            {
                case LogPropertyIdentifier.PidLidLogEnd:
                    _message.JournalData.EndTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case LogPropertyIdentifier.PidLidLogStart:
                    _message.JournalData.StartTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case LogPropertyIdentifier.PidLidLogType:
                    _message.JournalData.JournalType = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case LogPropertyIdentifier.PidLidLogTypeDesc:
                    _message.JournalData.JournalTypeDescription = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                default:
                    namedProp.Name = propLid.ToString();
                    if (!_message.NamedProperties.Contains(namedProp))
                        _message.NamedProperties.Add(namedProp);
                    return;
            }
        }

        /// <summary>
        /// Follows the mini FAT sector chain through the FAT and appends each 4-byte link to
        /// _miniFatEntries, so _miniFatEntries[n] is the mini sector after mini sector n.
        /// </summary>
        private void GetMiniFatSectorData()
        {
            var miniFatBufferBuffer = new byte[_header.SectorSize];
            // With 512-byte sectors, a mini FAT sector supplies up to 128 links.
            var miniFatCount = _header.SectorSize / 4;
            var nextInChain = _header.MiniFatSectorStart;
            _miniFatEntries = new List<uint>();
            var sectorsRead = 0;
            do
            {
                if (++sectorsRead > _fatEntries.Count)
                    throw new System.IO.InvalidDataException("Sector chain does not terminate.");
                var dataLocation = (nextInChain + 1) * _header.SectorSize;
                Array.Copy(_buffer, dataLocation, miniFatBufferBuffer, 0, _header.SectorSize);
                for (var i = 0; i < miniFatCount; i++)
                {
                    var sectorNumber = BitConverter.ToUInt32(_buffer, (int)dataLocation);
                    _miniFatEntries.Add(sectorNumber);
                    dataLocation += 4;
                    // The uint.MaxValue entry itself is kept, but the rest of that sector is
                    // skipped; the chain still moves on to the next mini FAT sector.
                    if (sectorNumber == uint.MaxValue)
                        break;
                }
                nextInChain = _fatEntries[(int)nextInChain];
            } while (nextInChain != (uint)SectorName.EndOfChain);
        }

        /// <summary>
        /// Resolves a named property id (0x8000 or more) to its property-set GUID and either a
        /// numeric id or a string name. The NameId record at index id - 0x8000 supplies the id or
        /// string offset and a GUID index. From these a mapping stream key is computed, and that
        /// stream's 8-byte records are searched for the same id. NamedProperty.Null is returned
        /// when the mapping stream or a matching record is missing.
        /// </summary>
        private NamedProperty GetNamedProperty(ushort propertyValue)
        {
            // Guid is either:
            //   1 for PS_MAPI
            //   2 for PS_PUBLIC_STRINGS
            //   any other value is mapped to the real Guid in the Guid Stream by subtracting 3 and using that as an index
            uint propertyId;
            long lid;
            string stringId = string.Empty;

            // Example: property id 0x8005 selects _nameIds[5]; an id past the end of _nameIds
            // throws ArgumentOutOfRangeException.
            var index = propertyValue - 0x8000;
            var nameIdRecord = _nameIds[index];
            if (nameIdRecord.N)
            {
                // For string names, DwPropertyId is the byte offset of a 4-byte length, and the
                // UTF-16 text starts 4 bytes later; the length is checked against the end of the
                // stream.
                var stringOffset = (int)nameIdRecord.DwPropertyId + 4;
                var stringSize = BitConverter.ToInt32(_stringStream, (int)nameIdRecord.DwPropertyId);
                if (stringSize < 0 || stringSize > _stringStream.Length - stringOffset)
                    throw new System.IO.InvalidDataException("String entry exceeds the string stream.");
                var stringBuffer = new byte[stringSize];
                Array.Copy(_stringStream, stringOffset, stringBuffer, 0, stringSize);
                stringId = Encoding.Unicode.GetString(stringBuffer);
                // The id used for matching is a CRC over the name's bytes in the string stream,
                // computed by Calculations.ComputeCrc.
                propertyId = Calculations.ComputeCrc(_stringStream, stringOffset, stringSize);
                lid = 0x1000 + ((propertyId ^ ((nameIdRecord.WGuid << 1) | 1)) % 0x1F);
            }
            else
            {
                propertyId = nameIdRecord.DwPropertyId;
                // Worked example for a numeric id: DwPropertyId 0x8501 and WGuid 4 give 0x8501 ^ 8
                // = 0x8509 = 34057, and 34057 % 0x1F = 19, so lid = 0x1013. String names use
                // (WGuid << 1) | 1 instead.
                lid = 0x1000 + ((propertyId ^ (nameIdRecord.WGuid << 1)) % 0x1F);
            }

            // Shifts lid into the high 16 bits above 0x0102, so 0x1013 becomes 0x10130102. The
            // result is formatted with Bytes.HexInt to match the stream-name suffixes stored in
            // _nameIdData.
            var registryKey = Bytes.HexInt((uint)((lid << 16) | 0x0102), false);

            if (!_nameIdData.ContainsKey(registryKey))
                return NamedProperty.Null;
            var data = _nameIdData[registryKey];

            index = 0;
            // Scans the mapping stream in 8-byte records and returns on the first record whose id
            // matches.
            while (index < data.Length)
            {
                var entry = new byte[8];
                Array.Copy(data, index, entry, 0, 8);
                var record = new NameId(entry);
                index += 8;
                if (record.DwPropertyId != propertyId) continue;
                Guid guid;
                switch (record.WGuid)
                {
                    case 1:
                        guid = PsMapi;
                        break;
                    case 2:
                        guid = PsPublicStrings;
                        break;
                    default:
                        // GUID indices 3 and up select from the GUID stream: WGuid 3 is _guids[0]
                        // and WGuid 4 is _guids[1].
                        guid = _guids[record.WGuid - 3];
                        break;
                }
                // String-named properties keep the text read above, and numeric ones keep the
                // record's id. In both cases propertyValue, the stream-level id, is the first
                // argument.
                return nameIdRecord.N
                           ? new NamedProperty(propertyValue, stringId, guid)
                           : new NamedProperty(propertyValue, record.DwPropertyId, guid);
            }
            return NamedProperty.Null;
        }

        /// <summary>
        /// Climbs from an entry through consecutive stream ancestors and returns the
        /// ParentDirection of the last stream passed, which is how that run of streams hangs off
        /// the first non-stream ancestor. A storage or root entry returns None at once.
        /// AdjustPropertiesEntries treats a Child result as proof that a properties stream belongs
        /// directly to its storage.
        /// </summary>
        private ParentDirection GetParentStorageDirection(DirectoryEntry child)
        {
            var parentDirection = ParentDirection.None;
            var parent = child;
            while ((parent.ParentId != uint.MaxValue) && (parent.ObjectType == DirectoryObjectType.StreamObject))
            {
                parentDirection = parent.ParentDirection;
                if (_mainList.ContainsKey(parent.ParentId))
                    parent = _mainList[parent.ParentId];
            }
            return parentDirection;
        }

        /// <summary>
        /// Returns the id of the first non-stream entry above child in the tree built by SetParent,
        /// or uint.MaxValue for the root. That tree links siblings to siblings, so the result can
        /// be a sibling storage rather than the containing one; this is why SetParentIds repeats
        /// the climb for recipients and attachments. Example: a recipient whose parent is a stream
        /// whose parent is storage 7 yields 7.
        /// </summary>
        private uint GetParentStorageId(DirectoryEntry child)
        {
            var id = uint.MaxValue;
            if (child.ObjectType == DirectoryObjectType.RootStorageObject)
                return id;

            var parent = _mainList[child.ParentId];
            id = parent.Id;
            while ((parent.ParentId != uint.MaxValue) && (parent.ObjectType == DirectoryObjectType.StreamObject))
            {
                id = parent.ParentId;
                if (_mainList.ContainsKey(parent.ParentId))
                    parent = _mainList[parent.ParentId];
            }
            return id;
        }

        /// <summary>
        /// Handles the public-strings set, keyed on the property's Id rather than its Lid. Only
        /// Keywords is mapped, taking the list collected for its tag from the element streams; the
        /// dictionary indexer throws KeyNotFoundException when no element stream used that tag.
        /// </summary>
        private void GetPublicStringProperty(NamedProperty namedProp)
        {
            if (!Enum.IsDefined(typeof(PublicStringsPropertyIdentifier), (uint)namedProp.Id))
            {
                if (!_message.NamedProperties.Contains(namedProp))
                    _message.NamedProperties.Add(namedProp);
                return;
            }
            var propLid = (PublicStringsPropertyIdentifier)namedProp.Id;
            switch (propLid)
            {
                case PublicStringsPropertyIdentifier.Keywords:
                    // Get the entries from the multiple byte lists
                    var tag = Bytes.HexLong(namedProp.Tag, false);
                    _message.Keywords = _multipleStringEntries[tag];
                    break;

                default:
                    namedProp.Name = propLid.ToString();
                    if (!_message.NamedProperties.Contains(namedProp))
                        _message.NamedProperties.Add(namedProp);
                    return;
            }
        }

        /// <summary>
        /// Maps recipient property ids onto _currentRecipient. Entry ids and search keys are
        /// converted by GetByteStringProperty as binary. Unknown ids go to Properties under the
        /// id-and-type tag, and the first value wins.
        /// </summary>
        private void GetRecipientProperty(ushort propertyIdValue, object propertyValue, PropertyType propertyType)
        {
            var propertyId = (PropertyIdentifier)propertyIdValue;
            switch (propertyId)
            {
                case PropertyIdentifier.PidTagAddrType:
                    _currentRecipient.AddressType = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDisplayName:
                    _currentRecipient.DisplayName = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDisplayType:
                    _currentRecipient.DisplayType = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagEntryId:
                    _currentRecipient.EntryId = GetByteStringProperty(PropertyType.PtypBinary, propertyValue);
                    return;

                case PropertyIdentifier.PidTagEmailAddress:
                    _currentRecipient.EmailAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagObjectType:
                    _currentRecipient.ObjectType = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagResponsibility:
                    _currentRecipient.Responsibility = (bool)propertyValue;
                    return;

                case PropertyIdentifier.PidTagRecipientType:
                    _currentRecipient.Type = (RecipientType)((int)propertyValue);
                    return;

                case PropertyIdentifier.PidTagSearchKey:
                    _currentRecipient.SearchKey = GetByteStringProperty(PropertyType.PtypBinary, propertyValue);
                    return;

                case PropertyIdentifier.PidTagSendRichInfo:
                    _currentRecipient.SendRichInfo = (bool)propertyValue;
                    return;

                case PropertyIdentifier.PidTag7BitDisplayName:
                    _currentRecipient.SevenBitDisplayName = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSmtpAddress:
                    _currentRecipient.SmtpAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                default:
                    {
                        var tag = (uint)((propertyIdValue << 16) + (ushort)propertyType);
                        if (!_currentRecipient.Properties.ContainsKey(tag))
                            _currentRecipient.Properties.Add(tag, propertyValue);
                        return;
                    }
            }
        }

        /// <summary>
        /// Reads a whole stream into a new array by following its chain. Streams below the header's
        /// mini stream cutoff come from _miniStream through the mini FAT, and larger ones come from
        /// _buffer through the FAT. A stream that starts at EndOfChain has no sectors and yields
        /// null.
        /// </summary>
        private byte[] GetStreamData(uint startingSectorLocation, ulong streamSize)
        {
            if (startingSectorLocation == (uint)SectorName.EndOfChain)
                return null;

            // The choice uses only the declared size. With a cutoff of 4096, a 4095-byte stream is
            // read from mini sectors and a 4096-byte one from regular sectors.
            var isMiniStream = streamSize < _header.MiniStreamCutoffSize;
            var sourceLength = isMiniStream ? (_miniStream != null ? _miniStream.Length : 0) : _buffer.Length;
            if (streamSize > (ulong)sourceLength)
                throw new System.IO.InvalidDataException("Stream size exceeds the available data.");
            var streamData = new byte[streamSize];
            var nextInChain = startingSectorLocation;
            var checkSize = isMiniStream ? _header.MiniSectorSize : _header.SectorSize;
            var chainCapacity = isMiniStream ? _miniFatEntries.Count : _fatEntries.Count;

            uint i = 0;
            var sectorsRead = 0;
            do
            {
                if (++sectorsRead > chainCapacity)
                    throw new System.IO.InvalidDataException("Sector chain does not terminate.");
                // Mini sector n starts at n * MiniSectorSize inside _miniStream with no header
                // offset, while regular sector n starts at (n + 1) * SectorSize in the file. With
                // 64-byte mini sectors, mini sector 5 starts at byte 320.
                var streamLocation = isMiniStream ? nextInChain * checkSize : (nextInChain + 1) * checkSize;

                var dataStream = isMiniStream ? _miniStream : _buffer;

                // Copies a full sector while at least a sector remains, then only the remainder;
                // the chain is expected to end after the sector holding the last byte.
                var size = (streamSize >= checkSize) ? checkSize : (uint)streamSize;
                Array.Copy(dataStream, (int)streamLocation, streamData, (int)i, (int)size);
                i += size;
                streamSize -= size;
                // Always do at least one iteration of do-while
                nextInChain = isMiniStream ? _miniFatEntries[(int)nextInChain] : _fatEntries[(int)nextInChain];

            } while (nextInChain != (uint)SectorName.EndOfChain);
            return streamData;
        }

        /// <summary>
        /// Maps task named properties onto TaskData. The percentage is a double rounded to 15
        /// decimal places, and dates are shifted with ToLocalTime. Integer codes are cast directly
        /// to TaskOwnership, TaskState and TaskStatus, so undefined codes pass through as unnamed
        /// enum values.
        /// </summary>
        private void GetTaskProperty(NamedProperty namedProp, object propertyValue)
        {
            if (!Enum.IsDefined(typeof(TaskPropertyIdentifier), namedProp.Lid))
            {
                if (!_message.NamedProperties.Contains(namedProp))
                    _message.NamedProperties.Add(namedProp);
                return;
            }
            var propLid = (TaskPropertyIdentifier)namedProp.Lid;
            switch (propLid)
            {
                case TaskPropertyIdentifier.PidLidPercentComplete:
                    _message.TaskData.PercentComplete = Math.Round((double)propertyValue, 15);
                    return;

                case TaskPropertyIdentifier.PidLidTaskActualEffort:
                    _message.TaskData.ActualWork = (int)propertyValue;
                    return;

                case TaskPropertyIdentifier.PidLidTaskComplete:
                    _message.TaskData.IsTaskCompleted = (bool)propertyValue;
                    return;

                case TaskPropertyIdentifier.PidLidTaskDateCompleted:
                    _message.TaskData.CompletedDate = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case TaskPropertyIdentifier.PidLidTaskDueDate:
                    _message.TaskData.DueDate = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case TaskPropertyIdentifier.PidLidTaskEstimatedEffort:
                    _message.TaskData.TotalWork = (int)propertyValue;
                    return;

                case TaskPropertyIdentifier.PidLidTaskLastDelegate:
                    _message.TaskData.Delegator = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case TaskPropertyIdentifier.PidLidTaskOwner:
                    _message.TaskData.Owner = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case TaskPropertyIdentifier.PidLidTaskOwnership:
                    _message.TaskData.Ownership = (TaskOwnership)((int)propertyValue);
                    return;

                case TaskPropertyIdentifier.PidLidTaskStartDate:
                    _message.TaskData.StartDate = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case TaskPropertyIdentifier.PidLidTaskState:
                    _message.TaskData.DelegationState = (TaskState)((int)propertyValue);
                    return;

                case TaskPropertyIdentifier.PidLidTaskStatus:
                    _message.TaskData.Status = (TaskStatus)((int)propertyValue);
                    return;

                case TaskPropertyIdentifier.PidLidTeamTask:
                    _message.TaskData.IsTeamTask = (bool)propertyValue;
                    return;

                default:
                    namedProp.Name = propLid.ToString();
                    if (!_message.NamedProperties.Contains(namedProp))
                        _message.NamedProperties.Add(namedProp);
                    return;
            }
        }

        /// <summary>
        /// Decodes the streams of a top-level or embedded message storage; null values are filtered
        /// out later, in GetTopLevelProperty.
        /// </summary>
        private void GetTopLevelProperties(List<DirectoryEntry> entries, MessageStorageType storageType)
        {
            foreach (var entry in entries)
            {
                if (entry.Name.StartsWith(PropertyNamePrefix))
                {
                    var propertyValue = GetPropertyValue(entry.Data, entry.PropertyType);
                    GetTopLevelProperty(entry.PropertyValue, propertyValue, entry.PropertyType);
                }
                else if (entry.Name == PropertyStreamName)
                {
                    // The header is 32 bytes for the outer message and 24 for an embedded one.
                    var offsetSize = (storageType == MessageStorageType.TopLevel) ? TopLevelHeaderSize : EmbeddedMessageHeaderSize;
                    ProcessPropertyStream(entry.Data, offsetSize, storageType);
                }
            }
        }

        /// <summary>
        /// Routes one decoded message property. Named ids go to a property-set mapper chosen by
        /// PropertySets.GetNameForGuid, and unknown sets are kept in NamedProperties. Ordinary ids
        /// defined in PropertyIdentifier go to GetTopLevelStandardProperty, and the rest are stored
        /// in Properties.
        /// </summary>
        private void GetTopLevelProperty(ushort propertyId, object propertyValue, PropertyType propertyType)
        {
            if (propertyValue == null)
                return;
            // Named Properties have an offset of 0x8000
            if (propertyId >= 0x8000)
            {
                var namedProp = GetNamedProperty(propertyId);
                namedProp.Type = (ushort)propertyType;
                namedProp.Value = propertyValue;
                switch (PropertySets.GetNameForGuid(namedProp.Guid))
                {
                    case "PSETID_Address":
                        GetAddressProperty(namedProp, propertyValue);
                        return;

                    case "PSETID_Appointment":
                        GetAppointmentProperty(namedProp, propertyValue);
                        return;

                    case "PSETID_Common":
                        GetCommonProperty(namedProp, propertyValue, propertyType);
                        return;

                    case "PSETID_Log":
                        GetLogProperty(namedProp, propertyValue);
                        return;

                    case "PSETID_Task":
                        GetTaskProperty(namedProp, propertyValue);
                        return;

                    case "PS_PUBLIC_STRINGS":
                        GetPublicStringProperty(namedProp);
                        return;

                    default:
                        if (!_message.NamedProperties.Contains(namedProp))
                            _message.NamedProperties.Add(namedProp);
                        return;
                }
            }

            if (Enum.IsDefined(typeof(PropertyIdentifier), propertyId))
            {
                GetTopLevelStandardProperty(propertyId, propertyValue, propertyType);
            }
            else
            {
                // Example: id 0x1234 with type 0x0003 gives tag 0x12340003; a later value with the
                // same tag is ignored.
                var tag = (uint)((propertyId << 16) + (ushort)propertyType);
                if (!_message.Properties.ContainsKey(tag))
                    _message.Properties.Add(tag, propertyValue);
            }
        }

        /// <summary>
        /// Copies standard message properties into _message, its sender fields and its contact
        /// data. Times use ToLocalTime, which treats the DateTimeKind.Unspecified values from
        /// GetPropertyValue as UTC. Integer and boolean fields unbox and throw InvalidCastException
        /// if the stored type differs.
        /// </summary>
        private void GetTopLevelStandardProperty(ushort propertyIdValue, object propertyValue, PropertyType propertyType)
        {
            var propertyId = (PropertyIdentifier)propertyIdValue;
            switch (propertyId)
            {
                case PropertyIdentifier.PidTagBody:
                    _message.Content = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagBodyHtml:
                    _message.HtmlContent = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagClientSubmitTime:
                    _message.Sent = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case PropertyIdentifier.PidTagConversationIndex:
                    _message.ConversationIndex = GetByteStringProperty(propertyType, propertyValue);
                    return;

                case PropertyIdentifier.PidTagConversationTopic:
                    _message.ConversationTopic = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagCreationTime:
                    _message.Created = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case PropertyIdentifier.PidTagCreatorName:
                // Both names write Author, so whichever stream or record is processed later wins.
                case PropertyIdentifier.PidTagLastModifierName:
                    _message.Author = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDisplayTo:
                    _message.DisplayTo = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDisplayCc:
                    _message.DisplayCc = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDisplayBcc:
                    _message.DisplayBcc = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagFlagStatus:
                    var status = (int)propertyValue;
                    // Status 2 becomes Marked, 1 becomes Complete, and any other value becomes an
                    // empty string.
                    _message.FlagStatus = (status == 2) ? "Marked" : (status == 1) ? "Complete" : string.Empty;
                    return;

                case PropertyIdentifier.PidTagIconIndex:
                    _message.IconIndex = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagInReplyToId:
                    _message.InReplyToId = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagImportance:
                    _message.Importance = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagInternetMessageId:
                    _message.InternetMessageId = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagLastModificationTime:
                    _message.LastModified = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case PropertyIdentifier.PidTagLastVerbExecuted:
                    _message.LastVerbExecuted = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagLastVerbExecutionTime:
                    _message.LastVerbExecutionTime = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case PropertyIdentifier.PidTagMessageClass:
                    _message.MessageClass = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagMessageCodepage:
                    _message.MessageCodePage = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagMessageDeliveryTime:
                    _message.Received = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case PropertyIdentifier.PidTagMessageFlags:
                    _message.MessageFlags = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagMessageSize:
                    _message.Size = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagNativeBody:
                    _message.BodyType = (NativeBodyType)((int)propertyValue);
                    return;

                case PropertyIdentifier.PidTagOriginatorDeliveryReportRequested:
                    _message.DeliveryReceipt = (bool)propertyValue;
                    return;

                case PropertyIdentifier.PidTagReadReceiptRequested:
                    _message.ReadReceipt = (bool)propertyValue;
                    return;

                case PropertyIdentifier.PidTagRtfCompressed:
                    var compressed = (byte[])propertyValue;
                    byte[] uncompressed;
                    // DecompressRtf returns the RTF text and passes out the decompressed bytes,
                    // and both are kept.
                    _message.RtfContent = Decompresser.DecompressRtf(compressed, out uncompressed);
                    _message.RtfBytes = uncompressed;
                    return;

                case PropertyIdentifier.PidTagSenderAddrType:
                    _message.From.AddressType = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSenderEmailAddress:
                    _message.From.EmailAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSenderEntryId:
                    _message.From.EntryId = GetByteStringProperty(propertyType, propertyValue);
                    return;

                case PropertyIdentifier.PidTagSenderName:
                    _message.From.Name = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSenderSearchKey:
                    _message.From.SearchKey = GetByteStringProperty(propertyType, propertyValue);
                    return;

                case PropertyIdentifier.PidTagSenderSmtpAddress:
                    _message.From.SmtpAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSensitivity:
                    _message.Sensitivity = (int)propertyValue;
                    return;

                case PropertyIdentifier.PidTagSentRepresentingAddrType:
                    _message.From.SentRepresentingAddressType = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSentRepresentingEmailAddress:
                    _message.From.SentRepresentingEmailAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSentMailEntryId:
                case PropertyIdentifier.PidTagSentRepresentingEntryId:
                    _message.From.SentRepresentingEntryId = GetByteStringProperty(propertyType, propertyValue);
                    return;

                case PropertyIdentifier.PidTagSentRepresentingName:
                    _message.From.SentRepresentingName = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSentRepresentingSearchKey:
                    _message.From.SentRepresentingSearchKey = GetByteStringProperty(propertyType, propertyValue);
                    return;

                case PropertyIdentifier.PidTagSentRepresentingSmtpAddress:
                    _message.From.SentRepresentingSmtpAddress = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSubject:
                    var subject = propertyValue != null ? Support.CleanString(propertyValue.ToString()) : string.Empty;
                    _message.Subject = subject;
                    // The subject is cleaned once and then used for both Subject and the derived
                    // Filename.
                    _message.Filename = Support.FileTitleFromSubject(subject, "msg");
                    return;

                case PropertyIdentifier.PidTagSubjectPrefix:
                    _message.SubjectPrefix = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagTransportMessageHeaders:
                    _message.MessageHeaders = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                // Contact Specific properties
                case PropertyIdentifier.PidTagAssistant:
                    _message.ContactData.AssistantName = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagAssistantTelephoneNumber:
                    _message.ContactData.AssistantPhone = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagBirthday:
                    _message.ContactData.Birthday = ((DateTime)propertyValue).ToLocalTime();
                    return;

                case PropertyIdentifier.PidTagBusinessFaxNumber:
                    _message.ContactData.BusinessFax = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagBusinessHomePage:
                    _message.ContactData.BusinessHomePage = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagBusinessTelephoneNumber:
                    _message.ContactData.BusinessPhone = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagBusiness2TelephoneNumber:
                    _message.ContactData.BusinessPhone2 = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagCellularTelephoneNumber:
                    _message.ContactData.CellularPhone = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagCompanyMainPhoneNumber:
                    _message.ContactData.CompanyMainPhone = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagCompanyName:
                    _message.ContactData.Company = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagCustomerId:
                    _message.ContactData.CustomerId = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDepartmentName:
                    _message.ContactData.DepartmentName = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagDisplayName:
                    // The display name goes into contact data only; recipients have their own
                    // display-name mapping in GetRecipientProperty.
                    var name = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    _message.ContactData.DisplayName = name;
                    return;

                case PropertyIdentifier.PidTagDisplayNamePrefix:
                    _message.ContactData.DisplayNamePrefix = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagGovernmentIdNumber:
                    _message.ContactData.GovernmentId = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagHomeFaxNumber:
                    _message.ContactData.HomeFax = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagHomeTelephoneNumber:
                    _message.ContactData.HomePhone = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagHome2TelephoneNumber:
                    _message.ContactData.HomePhone2 = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagManagerName:
                    _message.ContactData.ManagerName = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagOfficeLocation:
                    _message.ContactData.OfficeLocation = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagPersonalHomePage:
                    _message.ContactData.PersonalHomePage = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagSpouseName:
                    _message.ContactData.Spouse = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagTitle:
                    _message.ContactData.JobTitle = propertyValue != null ? propertyValue.ToString() : string.Empty;
                    return;

                case PropertyIdentifier.PidTagWeddingAnniversary:
                    _message.ContactData.WeddingAnniversary = ((DateTime)propertyValue).ToLocalTime();
                    return;

                default:
                    {
                        var tag = (uint)((propertyIdValue << 16) + (ushort)propertyType);
                        if (!_message.Properties.ContainsKey(tag))
                            _message.Properties.Add(tag, propertyValue);
                        return;
                    }
            }
        }

        /// <summary>
        /// Resets the per-parse collections; _stringStream and the directory tables are replaced by
        /// later phases instead.
        /// </summary>
        private void Initialize()
        {
            CurrentMessage = new Email();
            _guids = new List<Guid>();
            _nameIds = new List<NameId>();
            _nameIdData = new Dictionary<string, byte[]>();
            _messages = new List<MessageStructure>();
            _multipleBinaryEntries = new Dictionary<string, List<byte[]>>();
            _multipleStringEntries = new Dictionary<string, List<string>>();
        }

        /// <summary>
        /// Turns each storage list into message, recipient and attachment structures. The loop
        /// keeps a current message: a top-level or embedded message storage replaces it, and
        /// recipient and attachment storages are attached to it, so the list order built earlier
        /// decides ownership. After classifying a storage, WalkDirectoryEntries reads and sorts its
        /// streams.
        /// </summary>
        private void ProcessAllStorageLists()
        {
            MessageStructure message = null;
            foreach (var directoryEntries in _allEntries.Values.ToList())
            {
                var firstEntry = directoryEntries[0];
                // Removes the storage entry itself, leaving only its streams for
                // WalkDirectoryEntries.
                directoryEntries.RemoveAt(0);
                var index = -1;

                var messageStorageType = Support.GetMessageStorageType(firstEntry.Name);
                switch (messageStorageType)
                {
                    case MessageStorageType.TopLevel:
                        message = new MessageStructure(firstEntry.Name) { Id = firstEntry.Id };
                        break;

                    case MessageStorageType.Recipient:
                        var newRecipient = new RecipientStructure(firstEntry.Name) { Id = firstEntry.Id };
                        // The element number is read as hexadecimal from position 21 of the
                        // storage name. If it is past the current count the recipient is appended,
                        // otherwise it is inserted there, so storages numbered 1 then 0 end up in
                        // order 0, 1. This step relies on a message storage having been processed
                        // earlier in the loop.
                        var indexInMessage = int.Parse(firstEntry.Name.Substring(21), System.Globalization.NumberStyles.HexNumber);
                        if (indexInMessage >= message.Recipients.Count)
                        {
                            index = message.Recipients.Count;
                            message.Recipients.Add(newRecipient);
                        }
                        else
                        {
                            index = indexInMessage;
                            message.Recipients.Insert(indexInMessage, newRecipient);
                        }
                        break;

                    case MessageStorageType.Attachment:
                        var newAttachment = new AttachmentStructure(firstEntry.Name) { Id = firstEntry.Id, ParentId = firstEntry.ParentId };
                        var index2 = int.Parse(firstEntry.Name.Substring(21), System.Globalization.NumberStyles.HexNumber);
                        // Once an embedded message has been collected, the current message may be
                        // that embedded one, so the owner is looked up by the ParentId that
                        // SetParentIds assigned. If no message matches, the current one is kept.
                        if (_messages.Count > 1)
                        {
                            // following line is safeguard against empty attachment streams, which are possible to describe within the msg-file format
                            foreach (var argMessage in _messages.Where(argMessage => argMessage.Id == newAttachment.ParentId))
                            {
                                message = argMessage;
                                break;
                            }
                        }
                        if (index2 >= message.Attachments.Count)
                        {
                            index = message.Attachments.Count;
                            message.Attachments.Add(newAttachment);
                        }
                        else
                        {
                            index = index2;
                            message.Attachments.Insert(index2, newAttachment);
                        }
                        break;

                    case MessageStorageType.EmbeddedMessage:
                        var newMessage = new MessageStructure(firstEntry.Name) { Id = firstEntry.Id };
                        // Links the new message to the first attachment of the current message
                        // whose id equals the entry's ParentId. Without a match it stays unlinked,
                        // but it still becomes the current message.
                        foreach (var attachment in message.Attachments.Where(attachment => attachment.Id == firstEntry.ParentId))
                        {
                            newMessage.ParentId = firstEntry.ParentId;
                            attachment.EmbeddedMessage = newMessage;
                            break;
                        }
                        message = newMessage;
                        break;
                }

                // For any other storage type, such as the named-property storage, message and
                // index stay unchanged, but its streams are still walked so the named-property
                // tables get filled.
                WalkDirectoryEntries(message, directoryEntries, messageStorageType, index);
                // Only message storages are recorded, and only after their streams are walked;
                // ReadMsg treats the first one recorded as the top-level message.
                if (firstEntry.IsTopLevel || firstEntry.IsEmbeddedMessage)
                    _messages.Add(message);
            }
        }

        /// <summary>
        /// Decodes the fixed-length records of a __properties stream. Each 16-byte record has the
        /// type in bytes 0-1, the id in bytes 2-3 and the value in bytes 8-15. Variable-length
        /// types are skipped because their values live in their own streams. Example: a 72-byte
        /// stream with an 8-byte header holds four records.
        /// </summary>
        private void ProcessPropertyStream(byte[] data, int headerSize, MessageStorageType storageType)
        {
            // Get the property stream, no header information, 16 byte chunks
            var propertyEntries = (data.Length - headerSize) / 16;
            var offset = headerSize;

            for (var i = 0; i < propertyEntries; i++)
            {
                var propertyEntry = new byte[16];
                Array.Copy(data, offset, propertyEntry, 0, 16);
                offset += 16;

                var propertyType = (PropertyType)BitConverter.ToUInt16(propertyEntry, 0);
                if (Support.GetPropertyTypeCategory(propertyType) != PropertyTypeCategory.FixedLength)
                    continue;

                var propertyIdValue = BitConverter.ToUInt16(propertyEntry, 2);
                var data2 = new byte[8];
                // Only the 8-byte value slot is decoded, so GetPropertyValue reads, for example,
                // an Int16 from its first two bytes.
                Array.Copy(propertyEntry, 8, data2, 0, 8);
                var propertyValue = GetPropertyValue(data2, propertyType);

                switch (storageType)
                {
                    case MessageStorageType.TopLevel:
                    case MessageStorageType.EmbeddedMessage:
                        GetTopLevelProperty(propertyIdValue, propertyValue, propertyType);
                        break;

                    case MessageStorageType.Recipient:
                        GetRecipientProperty(propertyIdValue, propertyValue, propertyType);
                        break;

                    case MessageStorageType.Attachment:
                        GetAttachmentProperty(propertyIdValue, propertyValue, propertyType);
                        break;
                }
            }
        }

        /// <summary>
        /// Saves a message's own properties first, so its class is known when recipients are filed,
        /// then its recipients, then its attachments. An embedded message is saved into a fresh
        /// Email while _message is swapped. It is then attached to the parent's most recently added
        /// attachment, the one SaveStorageObjectData just added. Recursion handles any depth of
        /// nesting.
        /// </summary>
        private void SaveAllMessageData(MessageStructure message)
        {
            SaveStorageObjectData(message.DirectoryEntries, message.Name);

            foreach (var recipient in message.Recipients)
                SaveStorageObjectData(recipient.DirectoryEntries, recipient.Name);

            foreach (var attachment in message.Attachments)
            {
                SaveStorageObjectData(attachment.DirectoryEntries, attachment.Name);
                if (attachment.EmbeddedMessage == null) continue;
                // Recursive call for embedded email
                var parentMessage = _message;
                _message = new Email();
                SaveAllMessageData(attachment.EmbeddedMessage);
                parentMessage.Attachments.Last().EmbeddedMessage = _message;
                _message = parentMessage;
            }
        }

        /// <summary>
        /// Chooses the decoder from the storage name. Message storages feed _message. Recipient and
        /// attachment storages first get a fresh object, which is filled and then added to the
        /// current message.
        /// </summary>
        private void SaveStorageObjectData(List<DirectoryEntry> entries, string objectName)
        {
            var storageType = Support.GetMessageStorageType(objectName);
            switch (storageType)
            {
                case MessageStorageType.TopLevel:
                case MessageStorageType.EmbeddedMessage:
                    GetTopLevelProperties(entries, storageType);
                    break;

                case MessageStorageType.Recipient:
                    // Get a new recipient, process the recipients, add the new recipient
                    _currentRecipient = new Recipient();
                    GetAttachmentOrRecipientProperties(entries, storageType);
                    AddRecipient();
                    break;

                case MessageStorageType.Attachment:
                    CurrentAttachment = new EmailAttachment();
                    GetAttachmentOrRecipientProperties(entries, storageType);
                    _message.Attachments.Add(CurrentAttachment);
                    break;
            }
        }

        /// <summary>
        /// Recursively records, for every entry reachable from entry through child, left and right
        /// links, the id of the entry it was reached from and which link was followed. The root
        /// keeps no parent, and siblings receive a sibling as parent rather than the containing
        /// storage.
        /// </summary>
        private void SetParent(DirectoryEntry entry, ParentDirection parentDirection, uint parentId)
        {
            // If there is no parent, then this is the root entry, we don't set a parent
            if (parentId != uint.MaxValue)
            {
                entry.ParentDirection = parentDirection;
                entry.ParentId = parentId;
                // Reset the dictionary entry
                _mainList[entry.Id] = entry;
            }

            if (entry.ChildId != uint.MaxValue && _mainList.ContainsKey(entry.ChildId))
                SetParent(_mainList[entry.ChildId], ParentDirection.Child, entry.Id);
            if (entry.LeftSiblingId != uint.MaxValue && _mainList.ContainsKey(entry.LeftSiblingId))
                SetParent(_mainList[entry.LeftSiblingId], ParentDirection.LeftSibling, entry.Id);
            if (entry.RightSiblingId != uint.MaxValue && _mainList.ContainsKey(entry.RightSiblingId))
                SetParent(_mainList[entry.RightSiblingId], ParentDirection.RightSibling, entry.Id);
        }

        /// <summary>
        /// Assigns parent ids in the storage list. Named-property and embedded-message storages
        /// take their nearest storage ancestor. Recipients and attachments keep climbing storage
        /// ancestors until a top-level or embedded-message storage is found, and that storage
        /// becomes their owner. Other entries keep their existing ParentId.
        /// </summary>
        private void SetParentIds(IList<DirectoryEntry> entryList)
        {
            for (var i = 0; i < entryList.Count; i++)
            {
                var entry = entryList[i];
                var thisOne = _mainList[entry.Id];
                if (entry.IsNameId || entry.IsEmbeddedMessage)
                {
                    entry.ParentId = GetParentStorageId(thisOne);
                }
                else if (entry.IsRecipient || entry.IsAttachment)
                {
                    DirectoryEntry found;
                    uint parentId;
                    var tempOne = thisOne;
                    // Example: if the first storage above an attachment is a sibling attachment,
                    // the climb continues from that attachment until the root or an embedded
                    // message is reached.
                    do
                    {
                        parentId = GetParentStorageId(tempOne);
                        found = _mainList[parentId];
                        if (!found.IsTopLevel && !found.IsEmbeddedMessage)
                            tempOne = found;
                    } while (!found.IsTopLevel && !found.IsEmbeddedMessage);

                    entry.ParentId = parentId;
                }
                entryList[i] = entry;
            }
        }

        /// <summary>
        /// Reads each stream's data and sorts it. The GUID, entry and string streams feed the
        /// named-property tables, and other streams of the named-property storage go to
        /// _nameIdData. Elements of multi-valued properties go to the multi-value dictionaries.
        /// Everything else is added to the owning message, recipient or attachment at the given
        /// index.
        /// </summary>
        private void WalkDirectoryEntries(MessageStructure message, IEnumerable<DirectoryEntry> entries, MessageStorageType storageType, int index)
        {
            foreach (var entry in entries)
            {
                var entryName = entry.Name;
                if (entry.IsPropertyEntry)
                {
                    // Example: __substg1.0_8005001E gives id 0x8005 and type 0x001E.
                    entry.PropertyValue = ushort.Parse(entryName.Substring(12, 4), System.Globalization.NumberStyles.HexNumber);
                    entry.PropertyType = (PropertyType)uint.Parse(entryName.Substring(16, 4), System.Globalization.NumberStyles.HexNumber);
                }

                var data = GetStreamData(entry.StartingSectorLocation, entry.StreamSize);
                entry.AddData(data);

                if (entryName == GuidStreamName && data != null && data.Length >= 16)
                {
                    for (var i = 0; i < data.Length; i += 16)
                    {
                        var guidBuffer = new byte[16];
                        Array.Copy(data, i, guidBuffer, 0, 16);
                        _guids.Add(new Guid(guidBuffer));
                    }
                }
                else if (entryName == EntryStreamName && data != null && data.Length >= 8)
                {
                    for (var i = 0; i < data.Length; i += 8)
                    {
                        var entryBuffer = new byte[8];
                        Array.Copy(data, i, entryBuffer, 0, 8);
                        var nameId = new NameId(entryBuffer);
                        _nameIds.Add(nameId);
                    }
                }
                else if (entryName == StringStreamName && data != null)
                {
                    _stringStream = data;
                }
                else if (storageType == MessageStorageType.NameId && data != null)
                {
                    // The key is the name after the 12-character prefix; for __substg1.0_10130102
                    // that is 10130102.
                    _nameIdData.Add(entryName.Substring(12), data);
                }
                else if (entryName.StartsWith(PropertyNamePrefix) && entryName.Length == 29 && data != null)
                {
                    var tag = entryName.Substring(12, 8);
                    var dataIndex = int.Parse(entryName.Substring(21), System.Globalization.NumberStyles.HexNumber);
                    string value;
                    switch (entry.PropertyType)
                    {
                        case PropertyType.PtypMultipleString8:
                        case PropertyType.PtypMultipleString:
                            value = entry.PropertyType == PropertyType.PtypMultipleString ? Encoding.Unicode.GetString(data) : Encoding.UTF8.GetString(data);
                            // The last decoded character is removed from each element, so every
                            // element must decode to at least one character.
                            value = value.Substring(0, value.Length - 1);
                            if (!_multipleStringEntries.ContainsKey(tag))
                                _multipleStringEntries.Add(tag, new List<string>());
                            // Same placement rule as for recipients: an index past the end
                            // appends, otherwise the element is inserted at that position.
                            if (dataIndex >= _multipleStringEntries[tag].Count)
                                _multipleStringEntries[tag].Add(value);
                            else
                                _multipleStringEntries[tag].Insert(dataIndex, value);
                            break;

                        case PropertyType.PtypMultipleBinary:
                            if (!_multipleBinaryEntries.ContainsKey(tag))
                                _multipleBinaryEntries.Add(tag, new List<byte[]>());
                            if (dataIndex >= _multipleBinaryEntries[tag].Count)
                                _multipleBinaryEntries[tag].Add(data);
                            else
                                _multipleBinaryEntries[tag].Insert(dataIndex, data);
                            break;
                    }
                }
                else
                {
                    // Any other stream stays with its storage for SaveStorageObjectData; index was
                    // set when ProcessAllStorageLists placed the recipient or attachment.
                    switch (storageType)
                    {
                        case MessageStorageType.TopLevel:
                        case MessageStorageType.EmbeddedMessage:
                            message.DirectoryEntries.Add(entry);
                            break;

                        case MessageStorageType.Recipient:
                            message.Recipients[index].DirectoryEntries.Add(entry);
                            break;

                        case MessageStorageType.Attachment:
                            message.Attachments[index].DirectoryEntries.Add(entry);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks depth-first over child, left and right links through entries still in
        /// _otherEntries and collects recipient storages. Removing each one keeps a later walk from
        /// collecting it again.
        /// </summary>
        private void WalkForRecipients(DirectoryEntry entry, ICollection<DirectoryEntry> entryList)
        {
            if (entry.ObjectType == DirectoryObjectType.StorageObject && entry.IsRecipient)
            {
                entryList.Add(entry);
                _otherEntries.Remove(entry.Id);
            }

            if (entry.ChildId != uint.MaxValue && _otherEntries.ContainsKey(entry.ChildId))
                WalkForRecipients(_otherEntries[entry.ChildId], entryList);
            if (entry.LeftSiblingId != uint.MaxValue && _otherEntries.ContainsKey(entry.LeftSiblingId))
                WalkForRecipients(_otherEntries[entry.LeftSiblingId], entryList);
            if (entry.RightSiblingId != uint.MaxValue && _otherEntries.ContainsKey(entry.RightSiblingId))
                WalkForRecipients(_otherEntries[entry.RightSiblingId], entryList);
        }

        /// <summary>
        /// Same traversal, but it collects stream entries; storages still in _otherEntries are
        /// passed through without being collected.
        /// </summary>
        private void WalkForStreams(DirectoryEntry entry, ICollection<DirectoryEntry> entryList)
        {
            if (entry.ObjectType == DirectoryObjectType.StreamObject)
            {
                entryList.Add(entry);
                _otherEntries.Remove(entry.Id);
            }

            if (entry.ChildId != uint.MaxValue && _otherEntries.ContainsKey(entry.ChildId))
                WalkForStreams(_otherEntries[entry.ChildId], entryList);
            if (entry.LeftSiblingId != uint.MaxValue && _otherEntries.ContainsKey(entry.LeftSiblingId))
                WalkForStreams(_otherEntries[entry.LeftSiblingId], entryList);
            if (entry.RightSiblingId != uint.MaxValue && _otherEntries.ContainsKey(entry.RightSiblingId))
                WalkForStreams(_otherEntries[entry.RightSiblingId], entryList);
        }

        /// <summary>
        /// Searches below the attachment for an embedded-message storage, visiting child, then
        /// left, then right, and stops at the first one found. The starting attachment itself is
        /// never tested. Any other storage ends that branch without its links being explored, so
        /// the search stays out of other attachments.
        /// </summary>
        private bool WalkToEmbedOrEnd(uint originalId, DirectoryEntry entry, ICollection<DirectoryEntry> entryList)
        {
            if (entry.Id != originalId)
            {
                if (entry.IsEmbeddedMessage)
                {
                    entryList.Add(entry);
                    _otherEntries.Remove(entry.Id);
                    return true;
                }
                if (entry.ObjectType == DirectoryObjectType.StorageObject)
                {
                    // Don't go down another attachment
                    return false;
                }
            }
            if ((entry.ChildId != uint.MaxValue) && _otherEntries.ContainsKey(entry.ChildId) && WalkToEmbedOrEnd(originalId, _otherEntries[entry.ChildId], entryList))
                return true;
            if ((entry.LeftSiblingId != uint.MaxValue) && _otherEntries.ContainsKey(entry.LeftSiblingId) && WalkToEmbedOrEnd(originalId, _otherEntries[entry.LeftSiblingId], entryList))
                return true;
            return ((entry.RightSiblingId != uint.MaxValue) && _otherEntries.ContainsKey(entry.RightSiblingId) && WalkToEmbedOrEnd(originalId, _otherEntries[entry.RightSiblingId], entryList));
        }
    }
}
