/*
 * Turns an Email, with its recipients, attachments and embedded messages at any depth, into the
 * bytes of a .msg compound file, which it stores in MessageBytes. WriteMsg runs five steps in a
 * fixed order, and every step reads or extends instance fields set by the steps before it. The
 * first step walks the e-mail into a tree of message, recipient and attachment structures that
 * collect directory entries and 16-byte property records. During that walk, named properties fill
 * the GUID, entry, string and bucket tables, and each non-empty stream of at most 4096 bytes is
 * appended to one mini stream. Next, every entry is numbered depth first and each storage's
 * members are linked into a balanced tree, and sector numbers are assigned to every region. The
 * last step copies each region into one buffer in the same order.
 */
using IXVARO.PstMsgProcessor.Output;
using IXVARO.PstMsgProcessor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    ///     A utility class for writing <see cref="Email" /> objects to .msg files.
    /// </summary>
    public class CustomMsgWriterEngine
    {
        /// <summary>
        /// Attachment storages are named with this prefix followed by the attachment's position
        /// within the message that owns it, formatted by Bytes.HexInt.
        /// </summary>
        private const string AttachmentEntryPrefix = "__attach_version1.0_#";
        /// <summary>
        /// Prefix for property storages and streams; the named-property stream names below append a
        /// property id and the type digits 0102, the same form SaveNameIdStreamData builds for hash
        /// bucket streams.
        /// </summary>
        private const string DirectoryEntryNamePrefix = "__substg1.0_";
        /// <summary>
        /// Streams of at most this many bytes go into the mini stream through AddDataToMiniStream;
        /// longer ones get FatDataLength set and are later laid out in whole sectors of their own.
        /// </summary>
        private const int MiniStreamCutoffSize = 4096;
        /// <summary>
        /// Name of the single storage that holds the named-property streams; CreateMessageStructure
        /// creates it as NameIdEntries[0] of the root.
        /// </summary>
        private const string NameIdStreamName = "__nameid_version1.0";
        /// <summary>
        /// Every message, recipient and attachment storage gets one stream with this name, packing
        /// its fixed-length property records after a header of 32 bytes for the root, 24 for
        /// embedded messages and 8 for recipients and attachments.
        /// </summary>
        private const string PropertiesStreamName = "__properties_version1.0";
        /// <summary>
        /// Property set names passed to SaveNumericalNamedPropertyData; PS_MAPI and
        /// PS_PUBLIC_STRINGS map to the fixed GUID indexes 1 and 2, and the other sets are looked
        /// up through PropertySets and stored in the GUID stream.
        /// </summary>
        private const string PsAddress = "PSETID_Address";
        private const string PsAppointment = "PSETID_Appointment";
        private const string PsCommon = "PSETID_Common";
        private const string PsLog = "PSETID_Log";
        private const string PsMapi = "PS_MAPI";
        private const string PsPublicStrings = "PS_PUBLIC_STRINGS";
        private const string PsTask = "PSETID_Task";
        /// <summary>
        /// Recipient storages use this prefix plus a running index that
        /// CreateAttachmentAndRecipientEntries keeps across all recipient lists of one message.
        /// </summary>
        private const string RecipientEntryPrefix = "__recip_version1.0_#";

        /// <summary>
        /// Names of the three named-property tables, the GUID stream, the entry stream and the
        /// string stream, which CreateNameIdDirectoryEntries writes when at least one named
        /// property exists.
        /// </summary>
        private static readonly string GuidStreamEntryName = DirectoryEntryNamePrefix + "00020102";
        private static readonly string NameIdStreamEntryName = DirectoryEntryNamePrefix + "00030102";
        private static readonly string StringStreamEntryName = DirectoryEntryNamePrefix + "00040102";
        /// <summary>
        /// The e-mail being written; CreateMessageStructure reads it, while nested embedded
        /// messages reach the walkers as parameters.
        /// </summary>
        private readonly Email _email;

        /// <summary>
        /// Bytes of each large stream, filled in CreateFatEntriesAndSaveData in the same order as
        /// _dataSectors and copied after the directory by AssembleTheDocument.
        /// </summary>
        private List<byte[]> _data;
        /// <summary>
        /// Sector count of each large stream, in the key order of _fatDataIndexes; index i here
        /// matches index i in _data.
        /// </summary>
        private List<int> _dataSectors;
        /// <summary>
        /// DIFAT sectors, needed only when there are more FAT sectors than the header's 109 slots
        /// can list.
        /// </summary>
        private List<byte[]> _difatSectors;
        /// <summary>
        /// Every directory entry keyed by its id; the sorted key order is the order in which
        /// AssembleTheDocument writes the directory, so an entry's slot equals its id.
        /// </summary>
        private SortedDictionary<uint, DirectoryEntry> _directoryEntriesById;
        /// <summary>
        /// Whole sectors the directory needs, rounded up in CreateFatEntriesAndSaveData.
        /// </summary>
        private int _directoryEntrySectorCount;
        /// <summary>
        /// Directory entry id mapped to byte length, only for streams longer than
        /// MiniStreamCutoffSize; SetIdAndFatDataIndex fills it, and CreateFatEntriesAndSaveData
        /// enumerates it twice with no change in between, so both passes see the same key order.
        /// </summary>
        private Dictionary<uint, int> _fatDataIndexes;
        /// <summary>
        /// FAT sectors, each holding 128 four-byte entries, one entry per sector of the file after
        /// the header.
        /// </summary>
        private List<byte[]> _fatSectors;
        /// <summary>
        /// GUIDs of named-property sets other than PS_MAPI and PS_PUBLIC_STRINGS; each key is the
        /// count at insertion time, so key order is insertion order and a GUID's list position plus
        /// 3 is its GUID index.
        /// </summary>
        private SortedList<int, Guid> _guids;
        /// <summary>
        /// Header of the compound file; CreateFatEntriesAndSaveData fills its sector counts and
        /// starting sectors before AssembleTheDocument writes it.
        /// </summary>
        private MsgHeader _header;
        /// <summary>
        /// Mini FAT sectors that chain the 64-byte mini sectors; AddMiniFatSectorLocations writes
        /// into the last one and opens another every 128 entries.
        /// </summary>
        private List<byte[]> _miniFatSectors;
        /// <summary>
        /// All small streams back to back, each starting on a 64-byte boundary; null until the
        /// first small stream is added.
        /// </summary>
        private byte[] _miniStreamData;
        /// <summary>
        /// Whole sectors occupied by the mini stream, counted in CreateFatEntriesAndSaveData.
        /// </summary>
        private int _miniStreamSectorCount;
        /// <summary>
        /// One NameId per distinct named property; a property's position here is its
        /// wPropertyIndex, and 0x8000 plus that position is the property id used in its tags.
        /// </summary>
        private List<NameId> _nameIds;
        /// <summary>
        /// Hash bucket streams of the named-property storage, keyed by the hex form of their stream
        /// tag, each a run of 8-byte NameId records.
        /// </summary>
        private Dictionary<string, byte[]> _nameIdStreams;
        /// <summary>
        /// Tree of storages built for the e-mail: the root with its property records, streams,
        /// recipients and attachments, where an attachment can hold an embedded message of the same
        /// shape.
        /// </summary>
        private MessageStructure _rootMessageStructure;
        /// <summary>
        /// String stream for named properties: each name is stored as a 4-byte byte length followed
        /// by UTF-16 text, padded to a multiple of 4 bytes.
        /// </summary>
        private byte[] _stringStream;

        /// <summary>
        /// Private, so a writer is only obtained through CreateWriter for one e-mail; MessageBytes
        /// stays null until the last step of WriteMsg assigns it.
        /// </summary>
        private CustomMsgWriterEngine(Email email)
        {
            _email = email;
            MessageBytes = null;
        }

        /// <summary>
        ///     Returns the .msg file (as a byte array) created by this instance.
        /// </summary>
        public byte[] MessageBytes { get; private set; }

        /// <summary>
        ///     Gets a writer instance for the passed in e-mail.
        /// </summary>
        public static CustomMsgWriterEngine CreateWriter(Email email)
        {
            // Use engine instance instead of static to avoid concurrent access problem
            // (particularly dictionaries).
            return new CustomMsgWriterEngine(email);
        }

        /// <summary>
        ///     Writes a .msg file according to the stored e-mail's properties, recipients, and attachments.
        /// </summary>
        public void WriteMsg()
        {
            // Initialize must run first, because every later step adds to the collections it
            // creates.
            Initialize();
            // Walks the e-mail into _rootMessageStructure and builds all stream data; the mini
            // stream is complete once this returns, which the next step relies on for the root
            // entry's size.
            CreateMessageStructure();
            // Ids must exist before linking, since child and sibling links store ids, and before
            // sector layout, which looks entries up by id.
            NumberAndLinkDirectoryEntries();
            // Computes sector numbers and FAT chains; AssembleTheDocument then copies the regions
            // in exactly that order.
            CreateFatEntriesAndSaveData();
            AssembleTheDocument();
        }

        /// <summary>
        /// Links each storage's members into one binary search tree ordered by IsSmaller (MS-CFB
        /// 2.6.4): the storage's ChildId is the tree's root. The members are sorted and the middle
        /// one is made the root of each range, so the tree stays balanced; every node is black,
        /// which the red-black rules allow. Recipient, attachment, named-property and embedded
        /// message storages are members of the storage that holds them.
        /// </summary>
        private static void LinkStorageObjectEntries(MessageStructure messageStructure)
        {
            // Index 0 of each structure's DirectoryEntries is the storage entry itself, so its
            // members are all the entries after it.
            List<DirectoryEntry> members = messageStructure.DirectoryEntries.Skip(1).ToList();

            // Only the root holds the named-property storage; that storage's streams form their
            // own tree under NameIdEntries[0].
            if (messageStructure.IsRootStructure)
            {
                members.Add(messageStructure.NameIdEntries[0]);
                LinkMembers(messageStructure.NameIdEntries[0], messageStructure.NameIdEntries.Skip(1).ToList());
            }

            foreach (RecipientStructure recipientStructure in messageStructure.Recipients)
            {
                // Each recipient storage is a member of this message and also the parent of its
                // own streams.
                members.Add(recipientStructure.DirectoryEntries[0]);
                LinkMembers(recipientStructure.DirectoryEntries[0], recipientStructure.DirectoryEntries.Skip(1).ToList());
            }

            foreach (AttachmentStructure attachmentStructure in messageStructure.Attachments)
            {
                // An attachment's members are its streams plus, when it carries an embedded
                // message, that message's storage entry, whose own subtree the recursive call
                // links.
                List<DirectoryEntry> attachmentMembers = attachmentStructure.DirectoryEntries.Skip(1).ToList();

                if (attachmentStructure.EmbeddedMessage != null)
                {
                    attachmentMembers.Add(attachmentStructure.EmbeddedMessage.DirectoryEntries[0]);
                    LinkStorageObjectEntries(attachmentStructure.EmbeddedMessage);
                }

                members.Add(attachmentStructure.DirectoryEntries[0]);
                LinkMembers(attachmentStructure.DirectoryEntries[0], attachmentMembers);
            }

            // The message storage is linked last, after every child storage entry has been added
            // to members.
            LinkMembers(messageStructure.DirectoryEntries[0], members);
        }

        private static void LinkMembers(DirectoryEntry storage, List<DirectoryEntry> members)
        {
            // IsSmaller is turned into -1, 1 or 0 so List.Sort can order the members by the
            // directory's name order.
            members.Sort((a, b) => a.IsSmaller(b) ? -1 : b.IsSmaller(a) ? 1 : 0);
            // An empty member list yields uint.MaxValue, so a storage with no members gets no
            // child.
            storage.ChildId = LinkRange(members, 0, members.Count - 1);
        }

        /// <summary>
        /// Makes the middle entry of sorted[low..high] the root of that range and returns its id,
        /// or uint.MaxValue (no entry) for an empty range.
        /// </summary>
        private static uint LinkRange(List<DirectoryEntry> sorted, int low, int high)
        {
            if (low > high) return uint.MaxValue;

            // For five members at 0..4, entry 2 becomes the root, entries 0 and 3 the roots of the
            // ranges 0..1 and 3..4, and entries 1 and 4 their right children, giving a depth of
            // three.
            int middle = (low + high) / 2;
            sorted[middle].LeftSiblingId = LinkRange(sorted, low, middle - 1);
            sorted[middle].RightSiblingId = LinkRange(sorted, middle + 1, high);
            sorted[middle].ColorFlag = ColorFlag.Black;
            return sorted[middle].Id;
        }

        private void AddAllEntriesToList()
        {
            // Adds the root and all nested entries to _directoryEntriesById, which orders them by
            // the ids NumberDirectoryEntries assigned.
            AddMessageAndChildEntriesToList(_rootMessageStructure);
        }

        /// <summary>
        /// Appends a small stream to the mini stream and returns its first mini sector number,
        /// which the caller stores as the entry's starting sector.
        /// </summary>
        private uint AddDataToMiniStream(byte[] data)
        {
            // The first small stream becomes the mini stream as it is and starts at mini sector 0.
            if (_miniStreamData == null)
            {
                _miniStreamData = data;
                AddMiniFatSectorLocations(0, data.Length);
                return 0;
            }

            // The new stream starts at mini sector Length / 64 + 1: with 100 bytes already stored
            // that is 2, so the new data begins at byte 128, past the 64-byte sector the earlier
            // data ends in.
            uint oldLength = (uint)(_miniStreamData.Length / 64 + 1);

            // The bytes between the old end and the new start stay zero.
            byte[] combinedArray = new byte[(int)oldLength * 64 + data.Length];
            Array.Copy(_miniStreamData, combinedArray, _miniStreamData.Length);
            Array.Copy(data, 0, combinedArray, oldLength * 64, data.Length);

            _miniStreamData = combinedArray;

            // Chains the new stream's mini sectors in the mini FAT, starting at the returned
            // sector.
            AddMiniFatSectorLocations(oldLength, data.Length);


            return oldLength;
        }

        private void AddEntriesToList(IEnumerable<DirectoryEntry> entryList)
        {
            // SortedDictionary.Add throws on a repeated id, so every entry must have been numbered
            // exactly once beforehand.
            foreach (DirectoryEntry entry in entryList)
                _directoryEntriesById.Add(entry.Id, entry);
        }

        /// <summary>
        /// Recursive, so entries of embedded messages at any depth reach the dictionary; the order
        /// of adding does not matter because the dictionary sorts by id.
        /// </summary>
        private void AddMessageAndChildEntriesToList(MessageStructure structure)
        {
            AddEntriesToList(structure.DirectoryEntries);
            AddEntriesToList(structure.NameIdEntries);

            foreach (RecipientStructure recipientStructure in structure.Recipients)
                AddEntriesToList(recipientStructure.DirectoryEntries);

            foreach (AttachmentStructure attachment in structure.Attachments)
            {
                AddEntriesToList(attachment.DirectoryEntries);
                if (attachment.EmbeddedMessage != null) AddMessageAndChildEntriesToList(attachment.EmbeddedMessage);
            }
        }

        /// <summary>
        /// Writes the mini FAT chain for a stream starting at mini sector offset: each entry holds
        /// the number of the next mini sector and the last holds 0xfffffffe as the end of the
        /// chain.
        /// </summary>
        private void AddMiniFatSectorLocations(uint offset, int dataLength)
        {
            // Position of the entry inside the current mini FAT sector of 128 four-byte entries;
            // streams are appended in rising order, so offset falls in the last sector of the
            // list.
            uint vicinityOffset = offset % 128;

            if (!_miniFatSectors.Any()) CreateMiniFatSector();

            // For 100 bytes at offset 2 this is 2 mini sectors: entry 2 gets 3 and entry 3 gets
            // the end mark.
            int miniSectorsCount = dataLength / 64 + 1;

            for (int i = 1; i <= miniSectorsCount; i++)
            {
                byte[] value = BitConverter.GetBytes(i == miniSectorsCount ? 0xfffffffe : offset + 1);
                Array.Copy(value, 0, _miniFatSectors.Last(), vicinityOffset * 4, 4);
                offset++;
                vicinityOffset++;

                // A filled sector starts a fresh one of free entries, so mini sector 128, for
                // example, lands at position 0 of the second mini FAT sector.
                if (vicinityOffset == 128)
                {
                    CreateMiniFatSector();
                    vicinityOffset = 0;
                }
            }
        }

        /// <summary>
        /// Lays out the file: header sector, FAT, DIFAT, mini FAT, mini stream, directory, then each
        /// large stream. This order must match the sector numbers assigned in
        /// CreateFatEntriesAndSaveData.
        /// </summary>
        private void AssembleTheDocument()
        {
            // The buffer size is one sector for the header plus every region in whole sectors,
            // matching the sector count used for the FAT.
            int length = Sizes.SectorSize;
            length += _fatSectors.Count * Sizes.SectorSize;
            length += _difatSectors.Count * Sizes.SectorSize;
            length += _miniFatSectors.Count * Sizes.SectorSize;
            length += _directoryEntrySectorCount * Sizes.SectorSize;
            length += _miniStreamSectorCount * Sizes.SectorSize;

            // Each large stream adds its own rounded-up sector count.
            foreach (int sector in _dataSectors) length += sector * Sizes.SectorSize;

            MessageBytes = new byte[length];

            // Exactly one sector of header bytes is copied, so GetHeaderBytes must return at least
            // that many.
            Array.Copy(_header.GetHeaderBytes(), MessageBytes, Sizes.SectorSize);

            // FAT Sectors:
            int position = Sizes.SectorSize;
            foreach (byte[] sector in _fatSectors)
            {
                Array.Copy(sector, 0, MessageBytes, position, Sizes.SectorSize);
                position += Sizes.SectorSize;
            }

            // DIFAT sectors:
            foreach (byte[] sector in _difatSectors)
            {
                Array.Copy(sector, 0, MessageBytes, position, Sizes.SectorSize);
                position += Sizes.SectorSize;
            }

            // Mini FAT sectors:
            foreach (byte[] sector in _miniFatSectors)
            {
                Array.Copy(sector, 0, MessageBytes, position, Sizes.SectorSize);
                position += Sizes.SectorSize;
            }

            // Mini stream sectors:
            Array.Copy(_miniStreamData, 0, MessageBytes, position, _miniStreamData.Length);
            // The mini stream is copied at its exact length, but position moves by whole sectors,
            // so the tail of its last sector stays zero.
            position += _miniStreamSectorCount * Sizes.SectorSize;

            // Directory entry sectors:
            foreach (uint id in _directoryEntriesById.Keys)
            {
                // Entries go out in ascending id order, so the entry with id n sits in directory
                // slot n, which is what child and sibling ids refer to.
                Array.Copy(_directoryEntriesById[id].GetDirectoryEntryBytes(), 0, MessageBytes, position,
                    Sizes.DirectoryEntrySize);
                position += Sizes.DirectoryEntrySize;
            }

            // padding:
            while (position % Sizes.SectorSize != 0)
            {
                // Fills the rest of the last directory sector with unallocated entries until
                // position reaches a sector boundary; when the entries already fill whole sectors
                // nothing is added.
                Array.Copy(DirectoryEntry.CreateUnallocatedObjectEntry().GetDirectoryEntryBytes(), 0, MessageBytes,
                    position, Sizes.DirectoryEntrySize);
                position += Sizes.DirectoryEntrySize;
            }

            // individual data:
            for (int i = 0; i < _data.Count; i++)
            {
                // Each large stream starts on a sector boundary and the unused end of its last
                // sector stays zero; _data and _dataSectors share the order of the FAT chains.
                Array.Copy(_data[i], 0, MessageBytes, position, _data[i].Length);
                position += _dataSectors[i] * Sizes.SectorSize;
            }
        }

        /// <summary>
        /// Recipients of all six lists share one running recipIndex, so two To and one Cc recipient
        /// get indexes 0, 1 and 2. indexes is the path of attachment positions that leads to the
        /// embedded message being filled, and is empty for the root.
        /// </summary>
        private void CreateAttachmentAndRecipientEntries(Email email, params int[] indexes)
        {
            int recipIndex = 0;
            if (!email.To.IsEmpty) CreateRecipientEntries(email.To, ref recipIndex, indexes);
            if (!email.Cc.IsEmpty) CreateRecipientEntries(email.Cc, ref recipIndex, indexes);
            if (!email.Bcc.IsEmpty) CreateRecipientEntries(email.Bcc, ref recipIndex, indexes);
            if (!email.AppointmentData.Required.IsEmpty) CreateRecipientEntries(email.AppointmentData.Required, ref recipIndex, indexes);
            if (!email.AppointmentData.Optional.IsEmpty) CreateRecipientEntries(email.AppointmentData.Optional, ref recipIndex, indexes);
            if (!email.AppointmentData.Resources.IsEmpty) CreateRecipientEntries(email.AppointmentData.Resources, ref recipIndex, indexes);

            // Attachments are created after all recipients of the same message.
            if (email.Attachments.Any()) CreateAttachmentEntries(email.Attachments, indexes);
        }

        /// <summary>
        /// indexes lead to the message that owns these attachments: each element selects an
        /// attachment of the message reached so far and steps into its embedded message.
        /// </summary>
        private void CreateAttachmentEntries(IEnumerable<EmailAttachment> attachments, params int[] indexes)
        {
            // attachIndex names the storage and is also its position in Attachments, which holds
            // because the list is empty when this message's attachments are created.
            int attachIndex = 0;

            MessageStructure currentStructure = _rootMessageStructure;

            foreach (int index in indexes)
                currentStructure = currentStructure.Attachments[index].EmbeddedMessage;

            foreach (EmailAttachment attachment in attachments)
            {
                string attachDirectoryEntryName = AttachmentEntryPrefix + Bytes.HexInt(attachIndex, false);

                AttachmentStructure attachmentStructure = new AttachmentStructure(attachDirectoryEntryName);

                DirectoryEntry dirEntry = DirectoryEntry.CreateStorageObjectEntry(attachDirectoryEntryName);
                attachmentStructure.DirectoryEntries.Add(dirEntry);

                // The storage must be in Attachments before the walk, since CreatePropertyEntry
                // and CreateStreamEntry find it as Attachments[itemPos].
                currentStructure.Attachments.Add(attachmentStructure);

                WalkAllAttachmentProperties(attachment, attachIndex, indexes);

                if (attachment.EmbeddedMessage != null)
                {
                    // Extends the path by this attachment's position: from the root, attachment 1
                    // gives {1}; inside that embedded message, attachment 0 gives {1, 0}.
                    int oldLength = indexes.Length;
                    int[] newIndexes = new int[oldLength + 1];
                    for (int i = 0; i < oldLength; i++) newIndexes[i] = indexes[i];
                    newIndexes[oldLength] = attachIndex;

                    CreateEmbeddedMessageEntries(attachment.EmbeddedMessage, newIndexes);
                }

                attachIndex++;
            }
        }

        /// <summary>
        /// Builds each attachment's property stream: an 8-byte zero header, then each 16-byte
        /// record in the order it was added, so three records make 8 + 48 = 56 bytes.
        /// </summary>
        private void CreateAttachmentPropertyEntries(IEnumerable<AttachmentStructure> attachments)
        {
            foreach (AttachmentStructure structure in attachments)
            {
                List<byte[]> propEntryValues = structure.PropertiesData;
                byte[] propertyBytes = new byte[propEntryValues.Count * 16 + 8];

                for (int i = 0; i < propEntryValues.Count; i++)
                    Array.Copy(propEntryValues[i], 0, propertyBytes, 8 + i * 16, 16);

                DirectoryEntry dir = DirectoryEntry.CreateStreamObjectEntry(PropertiesStreamName);
                dir.AddData(propertyBytes);

                // Placement used by every stream here: empty data gets 0xfffffffe as its start,
                // data up to the cutoff goes into the mini stream, and larger data is left for
                // CreateFatEntriesAndSaveData through FatDataLength.
                if (propertyBytes.Length == 0) dir.StartingSectorLocation = 0xfffffffe;
                else if (propertyBytes.Length <= MiniStreamCutoffSize)
                    dir.StartingSectorLocation = AddDataToMiniStream(propertyBytes);
                else dir.FatDataLength = propertyBytes.Length;

                structure.DirectoryEntries.Add(dir);

                // The embedded message's own property stream, and those of its recipients and
                // attachments, are built recursively from here.
                if (structure.EmbeddedMessage != null)
                    CreateEmbeddedMessagePropertyEntries(structure.EmbeddedMessage);
            }
        }

        /// <summary>
        /// Creates the storage for an embedded message and fills it; the last index is the position
        /// of the attachment that holds the message, and the earlier ones lead to that attachment's
        /// owner.
        /// </summary>
        private void CreateEmbeddedMessageEntries(Email embeddedMessage, params int[] indexes)
        {
            MessageStructure currentStructure = _rootMessageStructure;
            // Stops one element short, because the last index picks the attachment inside the
            // message reached here.
            for (int i = 0; i < indexes.Length - 1; i++)
                currentStructure = currentStructure.Attachments[indexes[i]].EmbeddedMessage;

            // The embedded message's storage is named from the prefix plus 3701000D and is also
            // tagged with PidTagAttachDataBinary and PtypObject.
            DirectoryEntry objectEntry = DirectoryEntry.CreateStorageObjectEntry(DirectoryEntryNamePrefix + "3701000D");

            MessageStructure newStructure = new MessageStructure(string.Empty);
            newStructure.DirectoryEntries.Add(objectEntry);
            objectEntry.PropertyValue = (int)PropertyIdentifier.PidTagAttachDataBinary;
            objectEntry.PropertyType = PropertyType.PtypObject;

            // Hanging the new structure on its attachment first lets the walkers below reach it by
            // following all of indexes.
            currentStructure.Attachments[indexes.Last()].EmbeddedMessage = newStructure;

            // itemPos 0 plays no part for EntryType.EmbeddedMessage, since its records go straight
            // to the message reached through indexes.
            WalkAllEmailProperties(embeddedMessage, true, 0, indexes);

            CreateAttachmentAndRecipientEntries(embeddedMessage, indexes);
        }

        /// <summary>
        /// Packs an embedded message's records after a 24-byte header and then recurses into its
        /// recipients and attachments.
        /// </summary>
        private void CreateEmbeddedMessagePropertyEntries(MessageStructure embedded)
        {
            List<byte[]> propEntryValues = embedded.PropertiesData;
            byte[] propertyBytes = new byte[propEntryValues.Count * 16 + 24];
            bool hasRecipients = embedded.Recipients.Any();
            bool hasAttachment = embedded.Attachments.Any();

            // The recipient count goes to offsets 8 and 16 and the attachment count to 12 and 20;
            // with 2 recipients and 1 attachment these four ints read 2, 1, 2, 1, and an absent
            // list leaves its fields at 0.
            if (hasRecipients)
            {
                byte[] recipBytes = BitConverter.GetBytes(embedded.Recipients.Count);
                Array.Copy(recipBytes, 0, propertyBytes, 8, 4);
                Array.Copy(recipBytes, 0, propertyBytes, 16, 4);
            }

            if (hasAttachment)
            {
                byte[] attachBytes = BitConverter.GetBytes(embedded.Attachments.Count);
                Array.Copy(attachBytes, 0, propertyBytes, 12, 4);
                Array.Copy(attachBytes, 0, propertyBytes, 20, 4);
            }

            // Record i starts at 24 + 16 * i, right after the header.
            for (int i = 0; i < propEntryValues.Count; i++)
                Array.Copy(propEntryValues[i], 0, propertyBytes, 24 + i * 16, 16);

            DirectoryEntry dir = DirectoryEntry.CreateStreamObjectEntry(PropertiesStreamName);
            dir.AddData(propertyBytes);

            if (propertyBytes.Length == 0) dir.StartingSectorLocation = 0xfffffffe;
            else if (propertyBytes.Length <= MiniStreamCutoffSize)
                dir.StartingSectorLocation = AddDataToMiniStream(propertyBytes);
            else dir.FatDataLength = propertyBytes.Length;

            embedded.DirectoryEntries.Add(dir);

            // Child property streams are built after this one, so their mini stream data follows
            // it.
            if (hasRecipients) CreateRecipientPropertyEntries(embedded.Recipients);
            if (hasAttachment) CreateAttachmentPropertyEntries(embedded.Attachments);
        }

        /// <summary>
        /// Gives every sector after the header a number, in this order: FAT sectors, DIFAT sectors,
        /// mini FAT, mini stream, directory, then each large stream. It writes their chains into the
        /// FAT and records starting sectors in the header and the directory.
        /// </summary>
        private void CreateFatEntriesAndSaveData()
        {
            // Counts every sector except the header and the FAT and DIFAT sectors, which are added
            // once their own number is known.
            int totalSectors = 0;

            foreach (uint id in _fatDataIndexes.Keys)
            {
                // Rounds up to whole sectors: with 512-byte sectors, a 5000-byte stream takes 10
                // sectors.
                int sectorsUsed = _fatDataIndexes[id] / Sizes.SectorSize;
                if (_fatDataIndexes[id] % Sizes.SectorSize != 0) sectorsUsed++;

                totalSectors += sectorsUsed;

                _dataSectors.Add(sectorsUsed);
            }

            // Every mini FAT sector is used, and the header records how many there are.
            int miniFatSectorUsed = _miniFatSectors.Count;
            _header.MiniFatSectorCount = (uint)miniFatSectorUsed;
            totalSectors += miniFatSectorUsed;

            _miniStreamSectorCount = _miniStreamData.Length / Sizes.SectorSize;
            if (_miniStreamData.Length % Sizes.SectorSize != 0) _miniStreamSectorCount++;
            totalSectors += _miniStreamSectorCount;

            // Rounded up as well: with 128-byte entries, ten entries fill 1280 bytes and take
            // three 512-byte sectors.
            _directoryEntrySectorCount = _directoryEntriesById.Count * Sizes.DirectoryEntrySize / Sizes.SectorSize;
            if (_directoryEntriesById.Count * Sizes.DirectoryEntrySize % Sizes.SectorSize != 0)
                _directoryEntrySectorCount++;
            totalSectors += _directoryEntrySectorCount;

            // One FAT sector maps 128 sectors, itself among them, so it covers 127 others. For
            // example, 200 sectors need 2 FAT sectors, giving 202 in all.
            int fatSectors = totalSectors / 127;
            if (totalSectors % 127 != 0) fatSectors++;

            // The header lists 109 FAT sectors. Each DIFAT sector lists 127 more and is itself
            // mapped by the FAT.
            int difatSectors = 0;
            // For 15000 sectors, 119 FAT sectors exceed 109, so one DIFAT sector is added and the
            // count is recomputed as (15000 + 1 + 126) / 127 = 119, which the header and that
            // DIFAT sector can list.
            while (fatSectors > 109 + difatSectors * 127)
            {
                difatSectors++;
                fatSectors = (totalSectors + difatSectors + 126) / 127;
            }

            // From here totalSectors counts every sector after the header.
            totalSectors += fatSectors + difatSectors;

            // Allocates one FAT sector for each 128 sectors of the total, every entry starting as
            // FreeSect; 202 sectors give two FAT sectors.
            while (totalSectors > 0)
            {
                byte[] newFatSector = new byte[Sizes.SectorSize];

                for (int i = 0; i < 128; i++) Array.Copy(BitConverter.GetBytes((uint)SectorName.FreeSect), 0, newFatSector, i * 4, 4);

                _fatSectors.Add(newFatSector);
                totalSectors -= 128;
            }

            // DIFAT sectors follow the FAT sectors. The last entry of each is the number of the
            // next one.
            for (int i = 0; i < difatSectors; i++)
            {
                byte[] newDifatSector = new byte[Sizes.SectorSize];

                for (int j = 0; j < 127; j++) Array.Copy(BitConverter.GetBytes((uint)SectorName.FreeSect), 0, newDifatSector, j * 4, 4);
                // With 120 FAT sectors and two DIFAT sectors, sector 120 ends with 121 and sector
                // 121 ends with EndOfChain.
                Array.Copy(BitConverter.GetBytes(i == difatSectors - 1 ? (uint)SectorName.EndOfChain : (uint)(fatSectors + i + 1)), 0, newDifatSector, 127 * 4, 4);

                _difatSectors.Add(newDifatSector);
                // DIFAT sector i has sector number fatSectors + i, and its own FAT entry is marked
                // DifSect.
                Array.Copy(BitConverter.GetBytes((uint)SectorName.DifSect), 0, _fatSectors[(fatSectors + i) / 128], (fatSectors + i) % 128 * 4, 4);
            }

            // The first DIFAT sector directly follows the last FAT sector; the count is written
            // even when it is zero.
            if (difatSectors > 0) _header.DiFatSectorStart = (uint)fatSectors;
            _header.DiFatSectorCount = (uint)difatSectors;

            int fatStart = 0;

            int fatEnd = fatSectors - 1;

            // FAT sectors are numbered first, from 0. Each is marked as a FAT sector in the table
            // and listed in the header, or past its first 109 in a DIFAT sector.
            for (int i = fatStart; i <= fatEnd; i++)
            {
                // FAT entry i lives in FAT sector i / 128 at slot i % 128; sector 130 is slot 2 of
                // FAT sector 1.
                int sectorIndex = i / 128;
                int sectorPosition = i % 128;

                byte[] sectors = _fatSectors[sectorIndex];

                Array.Copy(
                    BitConverter.GetBytes((uint)SectorName.FatSect),
                    0,
                    sectors,
                    sectorPosition * 4,
                    4);

                _header.AddFatSectorLocation((uint)i);
                // DIFAT slots start with FAT sector 109 and hold 127 numbers each, so FAT sector
                // 120 goes to DIFAT sector 0, slot 11.
                if (i >= 109) Array.Copy(BitConverter.GetBytes(i), 0, _difatSectors[(i - 109) / 127], (i - 109) % 127 * 4, 4);
            }

            // The mini FAT chain starts right after the FAT and DIFAT sectors. fatEnd is inclusive,
            // so each range runs from fatStart to fatEnd.
            fatStart += fatSectors + difatSectors;
            _header.MiniFatSectorStart = (uint)fatStart;
            // fatEnd now marks the last mini FAT sector: with 2 FAT, 0 DIFAT and 1 mini FAT
            // sector, fatStart and fatEnd are both 2 and sector 2 gets EndOfChain.
            fatEnd += difatSectors + miniFatSectorUsed;

            for (int i = fatStart; i <= fatEnd; i++)
            {
                int sectorIndex = i / 128;
                int sectorPosition = i % 128;

                byte[] sectors = _fatSectors[sectorIndex];

                // Each sector of a run holds the next sector number and the last holds EndOfChain,
                // forming one contiguous chain.
                Array.Copy(
                    i == fatEnd ? BitConverter.GetBytes((uint)SectorName.EndOfChain) : BitConverter.GetBytes(i + 1),
                    0,
                    sectors,
                    sectorPosition * 4,
                    4);
            }

            fatStart += miniFatSectorUsed;
            // The root entry's starting sector is the mini stream's first sector; continuing the
            // example, that is sector 3.
            _directoryEntriesById[0].StartingSectorLocation = (uint)fatStart;
            fatEnd += _miniStreamSectorCount;

            for (int i = fatStart; i <= fatEnd; i++)
            {
                int sectorIndex = i / 128;
                int sectorPosition = i % 128;

                byte[] sectors = _fatSectors[sectorIndex];

                Array.Copy(
                    i == fatEnd ? BitConverter.GetBytes((uint)SectorName.EndOfChain) : BitConverter.GetBytes(i + 1),
                    0,
                    sectors,
                    sectorPosition * 4,
                    4);
            }

            fatStart += _miniStreamSectorCount;
            // The directory starts right after the mini stream, and the header records where.
            _header.DirectorySectorStart = (uint)fatStart;
            fatEnd += _directoryEntrySectorCount;

            for (int i = fatStart; i <= fatEnd; i++)
            {
                int sectorIndex = i / 128;
                int sectorPosition = i % 128;

                byte[] sectors = _fatSectors[sectorIndex];

                Array.Copy(
                    i == fatEnd ? BitConverter.GetBytes((uint)SectorName.EndOfChain) : BitConverter.GetBytes(i + 1),
                    0,
                    sectors,
                    sectorPosition * 4,
                    4);
            }

            // Large streams start right after the directory.
            fatStart += _directoryEntrySectorCount;

            // keyList and _dataSectors come from the same enumeration of _fatDataIndexes, so
            // keyList[i] is the entry whose stream spans _dataSectors[i] sectors.
            List<uint> keyList = _fatDataIndexes.Keys.ToList();

            for (int i = 0; i < _dataSectors.Count; i++)
            {
                _directoryEntriesById[keyList[i]].StartingSectorLocation = (uint)fatStart;

                // The entry's Data, stored by AddData earlier, is queued in _data in chain order,
                // which AssembleTheDocument follows when copying.
                byte[] enieBytes = _directoryEntriesById[keyList[i]].Data;

                _data.Add(enieBytes);

                int oldLength = _dataSectors[i];

                fatEnd += oldLength;

                for (int j = fatStart; j <= fatEnd; j++)
                {
                    int sectorIndex = j / 128;
                    int sectorPosition = j % 128;

                    byte[] sectors = _fatSectors[sectorIndex];

                    Array.Copy(
                        j == fatEnd ? BitConverter.GetBytes((uint)SectorName.EndOfChain) : BitConverter.GetBytes(j + 1),
                        0,
                        sectors,
                        sectorPosition * 4,
                        4);
                }

                fatStart += oldLength;
            }
        }

        private void CreateMessageStructure()
        {
            // The root entry becomes DirectoryEntries[0] of the root structure and later receives
            // id 0.
            DirectoryEntry entry = DirectoryEntry.CreateRootStorageEntry();
            _rootMessageStructure = new MessageStructure("Root Entry");
            _rootMessageStructure.DirectoryEntries.Add(entry);

            // The named-property storage is created up front, so the walks can register named
            // properties while CreateNameIdDirectoryEntries adds its streams later.
            entry = DirectoryEntry.CreateStorageObjectEntry(NameIdStreamName);
            _rootMessageStructure.NameIdEntries.Add(entry);

            // This walk fills property records, streams and the named-property tables; recipients
            // and attachments follow, including every embedded message.
            WalkAllEmailProperties(_email, false, 0);

            CreateAttachmentAndRecipientEntries(_email);
            // Named-property streams are written only after all walks, because walks of
            // recipients, attachments and embedded messages also register named properties.
            CreateNameIdDirectoryEntries();
            // Property streams come last, once all records and the recipient and attachment counts
            // are known.
            CreatePropertyDirectoryEntries();
        }

        private void CreateMiniFatSector()
        {
            // A mini FAT sector starts with all 128 entries set to FreeSect;
            // AddMiniFatSectorLocations overwrites them as chains are written.
            byte[] endOfChains = new byte[Sizes.SectorSize];

            for (int i = 0; i < 128; i++)
                Array.Copy(BitConverter.GetBytes((uint)SectorName.FreeSect), 0, endOfChains, i * 4, 4);

            _miniFatSectors.Add(endOfChains);
        }

        /// <summary>
        /// Writes the named-property streams under the single named-property storage: the GUID
        /// stream, the entry stream, the string stream, and one stream per hashed id bucket. The
        /// first three are written, even empty, whenever there is a named property (MS-OXMSG).
        /// </summary>
        private void CreateNameIdDirectoryEntries()
        {
            byte[] guids;
            DirectoryEntry entry;
            // GUIDs are written in the SortedList's key order, which is the order they were added.
            // That position is the index used in SaveNumericalNamedPropertyData and
            // SaveStringNamedPropertyData.
            if (_nameIds.Any())
            {
                // Each GUID takes 16 bytes in Guid.ToByteArray layout, so two custom GUIDs make a
                // 32-byte stream and the first entry is GUID index 3.
                guids = new byte[_guids.Count * 16];
                for (int i = 0; i < _guids.Count; i++)
                {
                    int keyVal = _guids.Keys[i];
                    Array.Copy(_guids[keyVal].ToByteArray(), 0, guids, i * 16, 16);
                }

                entry = DirectoryEntry.CreateStreamObjectEntry(GuidStreamEntryName);
                entry.AddData(guids);

                _rootMessageStructure.NameIdEntries.Add(entry);

                if (guids.Length == 0) entry.StartingSectorLocation = 0xfffffffe;
                else if (guids.Length <= MiniStreamCutoffSize)
                    entry.StartingSectorLocation = AddDataToMiniStream(guids);
                else entry.FatDataLength = guids.Length;
            }

            if (_nameIds.Any())
            {
                // The entry stream reuses the guids variable: 8 bytes per NameId in _nameIds
                // order, so the record at position k describes property id 0x8000 + k.
                guids = new byte[_nameIds.Count * 8];
                for (int i = 0; i < _nameIds.Count; i++)
                {
                    byte[] nameIdBytes = _nameIds[i].GetBytes();
                    Array.Copy(nameIdBytes, 0, guids, i * 8, 8);
                }

                entry = DirectoryEntry.CreateStreamObjectEntry(NameIdStreamEntryName);
                entry.AddData(guids);

                _rootMessageStructure.NameIdEntries.Add(entry);

                if (guids.Length == 0) entry.StartingSectorLocation = 0xfffffffe;
                else if (guids.Length <= MiniStreamCutoffSize)
                    entry.StartingSectorLocation = AddDataToMiniStream(guids);
                else entry.FatDataLength = guids.Length;
            }

            if (_nameIds.Any())
            {
                entry = DirectoryEntry.CreateStreamObjectEntry(StringStreamEntryName);
                // The string stream holds the names of string-named properties; when all names are
                // numeric it is empty and gets 0xfffffffe as its start.
                entry.AddData(_stringStream);

                _rootMessageStructure.NameIdEntries.Add(entry);

                if (_stringStream.Length == 0) entry.StartingSectorLocation = 0xfffffffe;
                else if (_stringStream.Length <= MiniStreamCutoffSize)
                    entry.StartingSectorLocation = AddDataToMiniStream(_stringStream);
                else entry.FatDataLength = _stringStream.Length;
            }

            // One stream per hash bucket; the key already carries the bucket number and the 0102
            // digits, so the stream name is the prefix plus the key.
            if (_nameIdStreams.Any())
                foreach (string key in _nameIdStreams.Keys)
                {
                    entry = DirectoryEntry.CreateStreamObjectEntry(DirectoryEntryNamePrefix + key);
                    entry.AddData(_nameIdStreams[key]);

                    _rootMessageStructure.NameIdEntries.Add(entry);

                    if (_nameIdStreams[key].Length == 0) entry.StartingSectorLocation = 0xfffffffe;
                    else if (_nameIdStreams[key].Length <= MiniStreamCutoffSize)
                        entry.StartingSectorLocation = AddDataToMiniStream(_nameIdStreams[key]);
                    else entry.FatDataLength = _nameIdStreams[key].Length;
                }
        }

        private void CreatePropertyDirectoryEntries()
        {
            CreateRootPropertyEntry();
        }

        /// <summary>
        /// Overload for known property identifiers; named properties use the ushort overload with
        /// ids from 0x8000.
        /// </summary>
        private void CreatePropertyEntry(byte[] data, PropertyIdentifier propId, PropertyType propType, EntryType type,
            int itemPos, params int[] indexes)
        {
            CreatePropertyEntry(data, (ushort)propId, propType, type, itemPos, indexes);
        }

        private void CreatePropertyEntry(byte[] data, ushort propId, PropertyType propType, EntryType type,
            int itemPos, params int[] indexes)
        {
            // The tag puts the id in the high 16 bits and the type in the low 16, so id 0x8001
            // with type 0x0003 gives 0x80010003.
            uint tag = ((uint)propId << 16) + (uint)propType;
            CreatePropertyEntry(data, tag, type, itemPos, indexes);
        }

        /// <summary>
        /// Builds one 16-byte fixed-length record and queues it on the storage it belongs to; the
        /// property streams pack these records later.
        /// </summary>
        private void CreatePropertyEntry(byte[] data, uint tag, EntryType type, int itemPos, params int[] indexes)
        {
            byte[] tagBytes = BitConverter.GetBytes(tag);
            // Every record carries the flags value 6 right after its tag.
            byte[] flagBytes = BitConverter.GetBytes(6);
            byte[] newBytes = new byte[16];

            Array.Copy(tagBytes, newBytes, 4);
            Array.Copy(flagBytes, 0, newBytes, 4, 4);
            // The value fills bytes 8 onward and the rest stays zero: a bool from BitConverter is
            // 1 byte, an int 4, a double 8; data over 8 bytes makes Array.Copy throw.
            Array.Copy(data, 0, newBytes, 8, data.Length);

            MessageStructure currentMessageStructure = _rootMessageStructure;
            foreach (int index in indexes)
                currentMessageStructure = currentMessageStructure.Attachments[index].EmbeddedMessage;

            switch (type)
            {
                // Root and embedded messages keep records on the message itself, while recipients
                // and attachments are chosen by itemPos.
                case EntryType.Root:
                case EntryType.EmbeddedMessage:
                    currentMessageStructure.PropertiesData.Add(newBytes);
                    break;
                case EntryType.Recipient:
                    currentMessageStructure.Recipients[itemPos].PropertiesData.Add(newBytes);
                    break;
                case EntryType.Attachment:
                    currentMessageStructure.Attachments[itemPos].PropertiesData.Add(newBytes);
                    break;
            }
        }

        /// <summary>
        /// recipIndex is passed by ref so numbering continues across the calls for the different
        /// recipient lists.
        /// </summary>
        private void CreateRecipientEntries(IEnumerable<Recipient> recipients, ref int recipIndex, params int[] indexes)
        {
            MessageStructure currentStructure = _rootMessageStructure;
            foreach (int index in indexes)
                currentStructure = currentStructure.Attachments[index].EmbeddedMessage;

            foreach (Recipient recipient in recipients)
            {
                string recipDirectoryEntryName = RecipientEntryPrefix + Bytes.HexInt(recipIndex, false);

                RecipientStructure recipientStructure = new RecipientStructure(recipDirectoryEntryName);

                DirectoryEntry dirEntry = DirectoryEntry.CreateStorageObjectEntry(recipDirectoryEntryName);
                recipientStructure.DirectoryEntries.Add(dirEntry);

                // The storage is added before its properties are walked, and recipIndex equals its
                // position in Recipients, so the walk finds it as Recipients[itemPos].
                currentStructure.Recipients.Add(recipientStructure);

                WalkAllRecipientProperties(recipient, recipIndex, indexes);

                recipIndex += 1;
            }
        }

        /// <summary>
        /// Each recipient's property stream has an 8-byte zero header before its records.
        /// </summary>
        private void CreateRecipientPropertyEntries(List<RecipientStructure> recipients)
        {
            foreach (RecipientStructure structure in recipients)
            {
                List<byte[]> propEntryValues = structure.PropertiesData;
                byte[] propertyBytes = new byte[propEntryValues.Count * 16 + 8];

                for (int i = 0; i < propEntryValues.Count; i++)
                    Array.Copy(propEntryValues[i], 0, propertyBytes, 8 + i * 16, 16);

                DirectoryEntry dir = DirectoryEntry.CreateStreamObjectEntry(PropertiesStreamName);
                dir.AddData(propertyBytes);

                if (propertyBytes.Length == 0) dir.StartingSectorLocation = 0xfffffffe;
                else if (propertyBytes.Length <= MiniStreamCutoffSize)
                    dir.StartingSectorLocation = AddDataToMiniStream(propertyBytes);
                else dir.FatDataLength = propertyBytes.Length;

                structure.DirectoryEntries.Add(dir);
            }
        }

        /// <summary>
        /// The root property stream has a 32-byte header: offsets 8 to 23 hold the same counts as
        /// in CreateEmbeddedMessagePropertyEntries, offsets 24 to 31 stay zero, and record i starts
        /// at 32 + 16 * i.
        /// </summary>
        private void CreateRootPropertyEntry()
        {
            byte[] propertyBytes =
                new byte[_rootMessageStructure.PropertiesData.Count * 16 + 32];

            bool hasRecipients = _rootMessageStructure.Recipients.Any();
            bool hasAttachment = _rootMessageStructure.Attachments.Any();

            if (hasRecipients)
            {
                byte[] recipBytes = BitConverter.GetBytes(_rootMessageStructure.Recipients.Count);
                Array.Copy(recipBytes, 0, propertyBytes, 8, 4);
                Array.Copy(recipBytes, 0, propertyBytes, 16, 4);
            }

            if (hasAttachment)
            {
                byte[] attachBytes = BitConverter.GetBytes(_rootMessageStructure.Attachments.Count);
                Array.Copy(attachBytes, 0, propertyBytes, 12, 4);
                Array.Copy(attachBytes, 0, propertyBytes, 20, 4);
            }

            for (int i = 0; i < _rootMessageStructure.PropertiesData.Count; i++)
                Array.Copy(_rootMessageStructure.PropertiesData[i], 0, propertyBytes, 32 + i * 16, 16);

            DirectoryEntry dir = DirectoryEntry.CreateStreamObjectEntry(PropertiesStreamName);
            dir.AddData(propertyBytes);

            if (propertyBytes.Length == 0) dir.StartingSectorLocation = 0xfffffffe;
            else if (propertyBytes.Length <= MiniStreamCutoffSize)
                dir.StartingSectorLocation = AddDataToMiniStream(propertyBytes);
            else dir.FatDataLength = propertyBytes.Length;

            _rootMessageStructure.DirectoryEntries.Add(dir);

            // Recipient and attachment streams are built after the root's, and the attachment pass
            // recurses into embedded messages.
            if (hasRecipients) CreateRecipientPropertyEntries(_rootMessageStructure.Recipients);
            if (hasAttachment) CreateAttachmentPropertyEntries(_rootMessageStructure.Attachments);
        }

        private void CreateStreamEntry(byte[] data, PropertyIdentifier propId, PropertyType propType, EntryType type,
            int itemPos, params int[] indexes)
        {
            CreateStreamEntry(data, (ushort)propId, propType, type, itemPos, indexes);
        }

        /// <summary>
        /// Creates a variable-length property: a stream under the owning storage for the data, plus
        /// a fixed record whose value is the stream's size.
        /// </summary>
        private void CreateStreamEntry(byte[] data, ushort propId, PropertyType propType, EntryType type, int itemPos,
            params int[] indexes)
        {
            // The id and type go to CreateStreamObjectEntry and are also stored as PropertyValue
            // and PropertyType on the entry.
            DirectoryEntry fileEntry = DirectoryEntry.CreateStreamObjectEntry(propId, propType);
            fileEntry.PropertyValue = propId;
            fileEntry.PropertyType = propType;

            fileEntry.AddData(data);

            MessageStructure currentMessageStructure = _rootMessageStructure;
            foreach (int index in indexes)
                currentMessageStructure = currentMessageStructure.Attachments[index].EmbeddedMessage;

            switch (type)
            {
                case EntryType.Root:
                case EntryType.EmbeddedMessage:
                    currentMessageStructure.DirectoryEntries.Add(fileEntry);
                    break;
                case EntryType.Recipient:
                    currentMessageStructure.Recipients[itemPos].DirectoryEntries.Add(fileEntry);
                    break;
                case EntryType.Attachment:
                    currentMessageStructure.Attachments[itemPos].DirectoryEntries.Add(fileEntry);
                    break;
            }

            int sizeInt = data.Length;

            // String sizes count a 2-byte terminator that the stream itself does not hold: "Hi" is
            // 4 bytes in UTF-16 and is recorded as 6.
            if (propType == PropertyType.PtypString) sizeInt += 2;

            CreatePropertyEntry(BitConverter.GetBytes(sizeInt), propId, propType, type, itemPos, indexes);

            // Placement follows the same rule as the property streams: empty, mini stream, or
            // regular FAT.
            if (data.Length == 0) fileEntry.StartingSectorLocation = 0xfffffffe;
            else if (data.Length <= MiniStreamCutoffSize)
                fileEntry.StartingSectorLocation = AddDataToMiniStream(data);
            else fileEntry.FatDataLength = data.Length;
        }

        private void Initialize()
        {
            // Major version 3 is the compound file form with 512-byte sectors, which fits the
            // 128-entry FAT and mini FAT sectors built here.
            _header = new MsgHeader
            {
                MajorVersion = 0x0003
            };

            _guids = new SortedList<int, Guid>();
            _nameIds = new List<NameId>();
            _nameIdStreams = new Dictionary<string, byte[]>();
            // The string stream starts as an empty array, so its length can be read and appended
            // to from the first name on.
            _stringStream = new byte[0];
            _directoryEntriesById = new SortedDictionary<uint, DirectoryEntry>();
            _fatDataIndexes = new Dictionary<uint, int>();
            _fatSectors = new List<byte[]>();
            _miniFatSectors = new List<byte[]>();
            _data = new List<byte[]>();
            _dataSectors = new List<int>();
            _difatSectors = new List<byte[]>();
        }

        private void LinkDirectoryEntries()
        {
            LinkStorageObjectEntries(_rootMessageStructure);
        }

        private void NumberAndLinkDirectoryEntries()
        {
            // The root entry's stream size is the mini stream's length; _miniStreamData must be
            // non-null here.
            _rootMessageStructure.DirectoryEntries[0].SetStreamSize((ulong)_miniStreamData.Length);

            // Numbering comes first because linking stores ids and the dictionary is keyed by
            // them.
            NumberDirectoryEntries();
            LinkDirectoryEntries();
            AddAllEntriesToList();
        }

        /// <summary>
        /// Numbers each attachment's storage and streams, then its embedded message right after it,
        /// depth first, before moving to the next attachment.
        /// </summary>
        private void NumberAttachmentEntries(ref uint id, IEnumerable<AttachmentStructure> attachments)
        {
            foreach (AttachmentStructure attachmentStructure in attachments)
            {
                foreach (DirectoryEntry entry in attachmentStructure.DirectoryEntries)
                    SetIdAndFatDataIndex(ref id, entry);

                if (attachmentStructure.EmbeddedMessage != null)
                    NumberEmbeddedMessageEntries(ref id, attachmentStructure.EmbeddedMessage);
            }
        }

        private void NumberDirectoryEntries()
        {
            // Numbering starts at 1 because id 0 is the root entry, which
            // CreateFatEntriesAndSaveData reads back as _directoryEntriesById[0]; the loop below
            // skips the root for the same reason.
            uint id = 1;

            // The named-property storage and its streams get the lowest ids after the root.
            foreach (DirectoryEntry entry in _rootMessageStructure.NameIdEntries)
                SetIdAndFatDataIndex(ref id, entry);

            bool firstIteration = true;

            foreach (DirectoryEntry entry in _rootMessageStructure.DirectoryEntries)
                if (firstIteration) firstIteration = false;
                else SetIdAndFatDataIndex(ref id, entry);

            if (_rootMessageStructure.Recipients.Any())
                NumberRecipientEntries(ref id, _rootMessageStructure.Recipients);

            if (_rootMessageStructure.Attachments.Any())
                NumberAttachmentEntries(ref id, _rootMessageStructure.Attachments);
        }

        private void NumberEmbeddedMessageEntries(ref uint id, MessageStructure embedded)
        {
            // The embedded message's storage entry at index 0 is numbered too, unlike the root
            // entry.
            foreach (DirectoryEntry entry in embedded.DirectoryEntries) SetIdAndFatDataIndex(ref id, entry);

            if (embedded.Recipients.Any()) NumberRecipientEntries(ref id, embedded.Recipients);

            if (embedded.Attachments.Any()) NumberAttachmentEntries(ref id, embedded.Attachments);
        }

        private void NumberRecipientEntries(ref uint id, List<RecipientStructure> recipients)
        {
            foreach (RecipientStructure recipient in recipients)
                foreach (DirectoryEntry entry in recipient.DirectoryEntries)
                    SetIdAndFatDataIndex(ref id, entry);
        }

        /// <summary>
        /// Appends one 8-byte NameId record to the hash bucket stream streamId, with propId in
        /// place of the NameId's first value.
        /// </summary>
        private void SaveNameIdStreamData(NameId nameId, long streamId, uint propId)
        {
            // The bucket key has streamId in the high 16 bits and 0102 in the low: streamId 0x100B
            // gives the hex form of 0x100B0102.
            string key = Bytes.HexInt((uint)((streamId << 16) | 0x0102), false);

            NameId id = new NameId(propId, nameId.N, nameId.WGuid, nameId.WPropIdx);
            byte[] data = id.GetBytes();

            if (_nameIdStreams.ContainsKey(key))
            {
                byte[] streamData = _nameIdStreams[key];
                byte[] newData = new byte[streamData.Length + 8];
                Array.Copy(streamData, newData, streamData.Length);
                Array.Copy(data, 0, newData, streamData.Length, 8);
                _nameIdStreams[key] = newData;
            }
            else
            {
                _nameIdStreams.Add(key, data);
            }
        }

        /// <summary>
        /// A GUID is mapped to a property set name so that PS_MAPI and PS_PUBLIC_STRINGS still get
        /// their fixed indexes; for other sets the GUID is passed along.
        /// </summary>
        private ushort SaveNumericalNamedPropertyData(Guid guid, uint propId)
        {
            return SaveNumericalNamedPropertyData(PropertySets.GetNameForGuid(guid), propId, guid);
        }

        /// <summary>
        /// Registers a numeric named property and returns the property id to use in its tag.
        /// </summary>
        private ushort SaveNumericalNamedPropertyData(string propSetName, uint propId, Guid guid = default(Guid))
        {
            ushort guidIndex;

            switch (propSetName)
            {
                case PsMapi:
                    guidIndex = 0x0001;
                    break;
                case PsPublicStrings:
                    guidIndex = 0x0002;
                    break;
                default:
                    // When only a set name is given, its GUID is looked up through PropertySets.
                    if (guid == default(Guid)) guid = PropertySets.GetGuidForName(propSetName);

                    // A GUID is stored once and repeats reuse its index: the first custom GUID
                    // gets index 3, the second 4.
                    if (!_guids.ContainsValue(guid)) _guids.Add(_guids.Count, guid);

                    guidIndex = (ushort)(_guids.IndexOfValue(guid) + 3);

                    break;
            }

            // A new property takes the next position in _nameIds.
            ushort wPropertyIndex = (ushort)_nameIds.Count;

            NameId nameId = new NameId(propId, false, guidIndex, wPropertyIndex);

            int initalNIdCount;

            // An equal NameId, by NameId's own equality, reuses the stored index and adds no
            // bucket record.
            if ((initalNIdCount = _nameIds.IndexOf(nameId)) == -1)
            {
                _nameIds.Add(nameId);

                // Bucket number: propId XOR (guidIndex << 1), mod 31, plus 0x1000. For propId
                // 0x8080 and guidIndex 3, 0x8080 XOR 6 = 0x8086 = 32902, and 32902 mod 31 = 11,
                // giving bucket 0x100B.
                long streamId = 0x01000 + ((propId ^ (guidIndex << 1)) % 0x1f);
                SaveNameIdStreamData(nameId, streamId, propId);
            }
            else
            {
                wPropertyIndex = _nameIds[initalNIdCount].WPropIdx;
            }

            // The first named property returns 0x8000 and the third 0x8002.
            return (ushort)(0x8000 + wPropertyIndex);
        }

        /// <summary>
        /// String-named property: appends the name to the string stream, registers the property and
        /// returns its property id.
        /// </summary>
        private ushort SaveStringNamedPropertyData(Guid guid, string name)
        {
            ushort guidIndex;
            // Compares against the GUIDs of PS_MAPI and PS_PUBLIC_STRINGS to pick the fixed
            // indexes 1 and 2; any other GUID is added to _guids as in the numeric case.
            if (guid.Equals(PropertySets.GetGuidForName(PsMapi)))
            {
                guidIndex = 0x0001;
            }
            else if (guid.Equals(PropertySets.GetGuidForName(PsPublicStrings)))
            {
                guidIndex = 0x0002;
            }
            else
            {
                if (!_guids.ContainsValue(guid)) _guids.Add(_guids.Count, guid);

                guidIndex = (ushort)(_guids.IndexOfValue(guid) + 3);
            }

            // streamIndex becomes the offset of the name's characters, 4 bytes past the length
            // field of the new record.
            int streamIndex = 4;
            // The record's offset in the string stream is the value the entry stream stores for a
            // string name.
            uint stringNameId = (uint)(_stringStream?.Length ?? 0);
            // Length field plus UTF-16 text, rounded up to a multiple of 4: "Foo" is 6 bytes, 10
            // with the length, padded to 12.
            int sizeToAdd = name.Length * 2 + 4;

            while (sizeToAdd % 4 != 0) sizeToAdd++;

            byte[] streamDataToAdd = new byte[sizeToAdd];
            // The length field holds the byte count of the text, twice the character count.
            Array.Copy(BitConverter.GetBytes(name.Length * 2), streamDataToAdd, 4);
            Array.Copy(Encoding.Unicode.GetBytes(name), 0, streamDataToAdd, 4, name.Length * 2);

            if (_stringStream == null)
            {
                _stringStream = streamDataToAdd;
            }
            else
            {
                // With 12 bytes already in the stream, the new record starts at 12 and its text at
                // 16.
                streamIndex += _stringStream.Length;

                byte[] combinedStreamDatas = new byte[_stringStream.Length + sizeToAdd];
                Array.Copy(_stringStream, combinedStreamDatas, _stringStream.Length);
                Array.Copy(streamDataToAdd, 0, combinedStreamDatas, _stringStream.Length, sizeToAdd);

                _stringStream = combinedStreamDatas;
            }

            ushort wPropertyIndex = (ushort)_nameIds.Count;
            NameId nameId = new NameId(stringNameId, true, guidIndex, wPropertyIndex);

            int initalNIdCount;

            if ((initalNIdCount = _nameIds.IndexOf(nameId)) == -1)
            {
                _nameIds.Add(nameId);

                // For the bucket, the name is identified by a CRC of its UTF-16 bytes, read back
                // from the combined stream at streamIndex; the NameId above keeps the offset,
                // while the bucket record gets the CRC.
                stringNameId = Calculations.ComputeCrc(_stringStream, streamIndex, name.Length * 2);

                // Same bucket formula as for numeric names, but the GUID part has its low bit set:
                // (guidIndex << 1) | 1.
                long streamId = 0x01000 + (((stringNameId) ^ ((guidIndex << 1) | 1)) % 0x1f);

                SaveNameIdStreamData(nameId, streamId, stringNameId);
            }
            else
            {
                wPropertyIndex = _nameIds[initalNIdCount].WPropIdx;
            }

            return (ushort)(0x8000 + wPropertyIndex);
        }

        /// <summary>
        /// Gives an entry the next id and, for a stream bound for the regular FAT, records its byte
        /// length under that id; entries whose FatDataLength is -1 need no sectors of their own.
        /// </summary>
        private void SetIdAndFatDataIndex(ref uint id, DirectoryEntry entry)
        {
            entry.Id = id;
            if (entry.FatDataLength != -1) _fatDataIndexes.Add(id, entry.FatDataLength);
            id++;
        }

        /// <summary>
        /// Fixed attachment properties come first, then the attachment's extra properties, then its
        /// named ones.
        /// </summary>
        private void WalkAllAttachmentProperties(EmailAttachment attachment, int itemPos, params int[] indexes)
        {
            WalkAttachmentProperties(attachment, itemPos, indexes);
            WalkUnassociatedProperties(attachment.Properties, EntryType.Attachment, itemPos, indexes);
            WalkUnassociatedNamedProperties(attachment.NamedProperties, EntryType.Attachment, itemPos, indexes);
        }

        /// <summary>
        /// For the root, indexes is empty and the type is Root; for an embedded message the path
        /// leads to its structure.
        /// </summary>
        private void WalkAllEmailProperties(Email email, bool isEmbeddedMessage, int itemPos, params int[] indexes)
        {
            EntryType entryType = isEmbeddedMessage ? EntryType.EmbeddedMessage : EntryType.Root;

            WalkEmailProperties(email, entryType, itemPos, indexes);
            WalkUnassociatedProperties(email.Properties, entryType, itemPos, indexes);
            WalkNamedEmailProperties(email, entryType, itemPos, indexes);
            WalkUnassociatedNamedProperties(email.NamedProperties, entryType, itemPos, indexes);
        }

        /// <summary>
        /// Fixed recipient properties, then extra and named ones; itemPos is the recipient's
        /// position in its message.
        /// </summary>
        private void WalkAllRecipientProperties(Recipient recipient, int itemPos, params int[] indexes)
        {
            WalkRecipientProperties(recipient, itemPos, indexes);
            WalkUnassociatedProperties(recipient.Properties, EntryType.Recipient, itemPos, indexes);
            WalkUnassociatedNamedProperties(recipient.NamedProperties, EntryType.Recipient, itemPos, indexes);
        }

        /// <summary>
        /// Most attachment properties are written only when set, judged as non-null, non-empty,
        /// above zero or not None depending on their type.
        /// </summary>
        private void WalkAttachmentProperties(EmailAttachment attachment, int itemPos, params int[] indexes)
        {
            // The attachment's content becomes a binary stream; a zero-length array is still
            // written and gets 0xfffffffe as its start.
            if (attachment.Attachment != null)
                CreateStreamEntry(
                    attachment.Attachment,
                    PropertyIdentifier.PidTagAttachDataBinary,
                    PropertyType.PtypBinary,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (attachment.Size > 0)
                CreatePropertyEntry(
                    BitConverter.GetBytes(attachment.Size),
                    PropertyIdentifier.PidTagAttachSize,
                    PropertyType.PtypInteger32,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.Filename))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.Filename),
                    PropertyIdentifier.PidTagAttachFilename,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.LongFilename))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.LongFilename),
                    PropertyIdentifier.PidTagAttachLongFilename,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (attachment.Size > 0)
                CreatePropertyEntry(
                    BitConverter.GetBytes(attachment.Size),
                    PropertyIdentifier.PidTagAttachSize,
                    PropertyType.PtypInteger32,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (attachment.Flags.Any())
            {
                // Flags are combined by adding their numeric values: flags of 1 and 4 give 5.
                int flagValue = attachment.Flags.Sum(flag => (int)flag);

                CreatePropertyEntry(
                    BitConverter.GetBytes(flagValue),
                    PropertyIdentifier.PidTagAttachFlags,
                    PropertyType.PtypInteger32,
                    EntryType.Attachment,
                    itemPos,
                    indexes);
            }

            if (attachment.AttachmentMethod != AttachmentMethod.None)
                CreatePropertyEntry(
                    BitConverter.GetBytes((int)attachment.AttachmentMethod),
                    PropertyIdentifier.PidTagAttachMethod,
                    PropertyType.PtypInteger32,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.Pathname))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.Pathname),
                    PropertyIdentifier.PidTagAttachPathname,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.LongPathname))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.LongPathname),
                    PropertyIdentifier.PidTagAttachLongPathname,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (attachment.RenderingPosition > 0)
                CreatePropertyEntry(
                    BitConverter.GetBytes(attachment.RenderingPosition),
                    PropertyIdentifier.PidTagRenderingPosition,
                    PropertyType.PtypInteger32,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.ContentId))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.ContentId),
                    PropertyIdentifier.PidTagAttachContentId,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.ContentLocation))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.ContentLocation),
                    PropertyIdentifier.PidTagAttachContentLocation,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(attachment.MimeTag))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(attachment.MimeTag),
                    PropertyIdentifier.PidTagAttachMimeTag,
                    PropertyType.PtypString,
                    EntryType.Attachment,
                    itemPos,
                    indexes);

            // Each tag kind maps to a fixed byte value held on EmailAttachment and is written as a
            // binary stream.
            if (attachment.Tag != AttachmentTag.None)
            {
                byte[] tagValue = null;
                switch (attachment.Tag)
                {
                    case AttachmentTag.ApplicationSpecific:
                        tagValue = EmailAttachment.AfTagValue;
                        break;
                    case AttachmentTag.Mime:
                        tagValue = EmailAttachment.MimeTagValue;
                        break;
                    case AttachmentTag.Tnef:
                        tagValue = EmailAttachment.TnefTagValue;
                        break;
                }

                CreateStreamEntry(
                    tagValue,
                    PropertyIdentifier.PidTagAttachTag,
                    PropertyType.PtypBinary,
                    EntryType.Attachment,
                    itemPos,
                    indexes);
            }
        }

        /// <summary>
        /// Writes the standard message properties, each either as a fixed record or as a stream
        /// with a size record.
        /// </summary>
        private void WalkEmailProperties(Email email, EntryType type, int itemPos, params int[] indexes)
        {
            if (!string.IsNullOrEmpty(email.Content))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.Content), PropertyIdentifier.PidTagBody,
                    PropertyType.PtypString, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.HtmlContent))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.HtmlContent), PropertyIdentifier.PidTagBodyHtml,
                    PropertyType.PtypString, type, itemPos, indexes);

            // Dates equal to DateTime.MinValue count as unset and are skipped here and below.
            if (email.Sent > DateTime.MinValue)
                CreatePropertyEntry(email.Sent.ToDateTimeBytes(), PropertyIdentifier.PidTagClientSubmitTime,
                    PropertyType.PtypTime, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.ConversationIndex))
                CreateStreamEntry(Bytes.ToByteArray(email.ConversationIndex), PropertyIdentifier.PidTagConversationIndex,
                    PropertyType.PtypBinary, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.ConversationTopic))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ConversationTopic),
                    PropertyIdentifier.PidTagConversationTopic, PropertyType.PtypString, type, itemPos, indexes);

            if (email.Created > DateTime.MinValue)
                CreatePropertyEntry(email.Created.ToDateTimeBytes(), PropertyIdentifier.PidTagCreationTime,
                    PropertyType.PtypTime, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.Author))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.Author), PropertyIdentifier.PidTagCreatorName,
                    PropertyType.PtypString, type, itemPos, indexes);

            // FlagStatus text maps to follow-up icon values: "Complete" to 1 and "Marked" to 2;
            // any other text writes nothing.
            int followUpFlag = email.FlagStatus == "Complete" ? 1 : email.FlagStatus == "Marked" ? 2 : 0;

            if (followUpFlag > 0)
                CreatePropertyEntry(BitConverter.GetBytes(followUpFlag), PropertyIdentifier.PidTagFollowupIcon,
                    PropertyType.PtypInteger32, type, itemPos, indexes);

            // Icon and importance are written even at their default values.
            CreatePropertyEntry(BitConverter.GetBytes((int)email.IconIndex), PropertyIdentifier.PidTagIcon,
                PropertyType.PtypInteger32, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.InReplyToId))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.InReplyToId), PropertyIdentifier.PidTagInReplyToId,
                    PropertyType.PtypString, type, itemPos, indexes);

            CreatePropertyEntry(BitConverter.GetBytes(email.Importance), PropertyIdentifier.PidTagImportance,
                PropertyType.PtypInteger32, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.InternetMessageId))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.InternetMessageId),
                    PropertyIdentifier.PidTagInternetMessageId, PropertyType.PtypString, type, itemPos, indexes);

            if (email.LastModified > DateTime.MinValue)
                CreatePropertyEntry(email.LastModified.ToDateTimeBytes(), PropertyIdentifier.PidTagLastModificationTime,
                    PropertyType.PtypTime, type, itemPos, indexes);

            // -1 means no verb was executed, so the property is left out.
            if (email.LastVerbExecuted > -1)
                CreatePropertyEntry(BitConverter.GetBytes(email.LastVerbExecuted),
                    PropertyIdentifier.PidTagLastVerbExecuted, PropertyType.PtypInteger32, type, itemPos, indexes);

            if (email.LastVerbExecutionTime > DateTime.MinValue)
                CreatePropertyEntry(email.LastVerbExecutionTime.ToDateTimeBytes(),
                    PropertyIdentifier.PidTagLastVerbExecutionTime, PropertyType.PtypTime, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.MessageClass))
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.MessageClass), PropertyIdentifier.PidTagMessageClass,
                    PropertyType.PtypString, type, itemPos, indexes);

            if (email.MessageCodePage != 0)
                CreatePropertyEntry(BitConverter.GetBytes(email.MessageCodePage), PropertyIdentifier.PidTagMessageCodepage,
                    PropertyType.PtypInteger32, type, itemPos, indexes);

            if (email.Received > DateTime.MinValue)
                CreatePropertyEntry(
                    email.Received.ToDateTimeBytes(),
                    PropertyIdentifier.PidTagMessageDeliveryTime,
                    PropertyType.PtypTime,
                    type,
                    itemPos,
                    indexes);

            if (email.MessageFlags > 0)
                CreatePropertyEntry(BitConverter.GetBytes(email.MessageFlags), PropertyIdentifier.PidTagMessageFlags,
                    PropertyType.PtypInteger32, type, itemPos, indexes);

            if (email.Size > 0)
                CreatePropertyEntry(BitConverter.GetBytes(email.Size), PropertyIdentifier.PidTagMessageSize,
                    PropertyType.PtypInteger32, type, itemPos, indexes);

            if (email.BodyType != NativeBodyType.Undefined)
                CreatePropertyEntry(BitConverter.GetBytes((int)email.BodyType), PropertyIdentifier.PidTagNativeBody,
                    PropertyType.PtypInteger32, type, itemPos, indexes);

            // Both receipt flags are written as 1-byte booleans whether true or false.
            CreatePropertyEntry(BitConverter.GetBytes(email.DeliveryReceipt), PropertyIdentifier.PidTagOriginatorDeliveryReportRequested,
                PropertyType.PtypBoolean, type, itemPos, indexes);

            CreatePropertyEntry(BitConverter.GetBytes(email.ReadReceipt), PropertyIdentifier.PidTagReadReceiptRequested,
                PropertyType.PtypBoolean, type, itemPos, indexes);

            if (!string.IsNullOrEmpty(email.RtfContent))
            {
                // RTF text is stored compressed, through the shared compressor instance.
                byte[] rtfData = RtfInMsgCompresserDecompresser.GetInstance().CompressRtf(email.RtfContent);
                CreateStreamEntry(rtfData, PropertyIdentifier.PidTagRtfCompressed, PropertyType.PtypBinary, type, itemPos,
                    indexes);
            }

            CreatePropertyEntry(
                BitConverter.GetBytes(email.Sensitivity),
                PropertyIdentifier.PidTagSensitivity,
                PropertyType.PtypInteger32,
                type,
                itemPos,
                indexes);

            // Subject, prefix and the three display lists are written even when empty, as
            // zero-length streams with a size record of 2; each must be non-null, since
            // Encoding.GetBytes throws on null.
            CreateStreamEntry(
                Encoding.Unicode.GetBytes(email.Subject),
                PropertyIdentifier.PidTagSubject,
                PropertyType.PtypString,
                type,
                itemPos,
                indexes);

            CreateStreamEntry(
                Encoding.Unicode.GetBytes(email.SubjectPrefix),
                PropertyIdentifier.PidTagSubjectPrefix,
                PropertyType.PtypString,
                type,
                itemPos,
                indexes);

            CreateStreamEntry(
                Encoding.Unicode.GetBytes(email.DisplayTo),
                PropertyIdentifier.PidTagDisplayTo,
                PropertyType.PtypString,
                type,
                itemPos,
                indexes);

            CreateStreamEntry(
                Encoding.Unicode.GetBytes(email.DisplayCc),
                PropertyIdentifier.PidTagDisplayCc,
                PropertyType.PtypString,
                type,
                itemPos,
                indexes);

            CreateStreamEntry(
                Encoding.Unicode.GetBytes(email.DisplayBcc),
                PropertyIdentifier.PidTagDisplayBcc,
                PropertyType.PtypString,
                type,
                itemPos,
                indexes);

            if (!string.IsNullOrEmpty(email.MessageHeaders))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.MessageHeaders),
                    PropertyIdentifier.PidTagTransportMessageHeaders,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            // Sender fields come from From, each only when non-empty; entry ids and search keys
            // are converted by Bytes.ToByteArray, names and addresses as UTF-16.
            if (!string.IsNullOrEmpty(email.From.AddressType))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.AddressType),
                    PropertyIdentifier.PidTagSenderAddrType,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.EmailAddress))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.EmailAddress),
                    PropertyIdentifier.PidTagSenderEmailAddress,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.EntryId))
                CreateStreamEntry(
                    Bytes.ToByteArray(email.From.EntryId),
                    PropertyIdentifier.PidTagSenderEntryId,
                    PropertyType.PtypBinary,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.Name))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.Name),
                    PropertyIdentifier.PidTagSenderName,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SearchKey))
                CreateStreamEntry(
                    Bytes.ToByteArray(email.From.SearchKey),
                    PropertyIdentifier.PidTagSenderSearchKey,
                    PropertyType.PtypBinary,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SmtpAddress))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.SmtpAddress),
                    PropertyIdentifier.PidTagSenderSmtpAddress,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SentRepresentingAddressType))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.SentRepresentingAddressType),
                    PropertyIdentifier.PidTagSentRepresentingAddrType,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SentRepresentingEmailAddress))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.SentRepresentingEmailAddress),
                    PropertyIdentifier.PidTagSentRepresentingEmailAddress,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SentRepresentingEntryId))
                CreateStreamEntry(
                    Bytes.ToByteArray(email.From.SentRepresentingEntryId),
                    PropertyIdentifier.PidTagSentRepresentingEntryId,
                    PropertyType.PtypBinary,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SentRepresentingName))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.SentRepresentingName),
                    PropertyIdentifier.PidTagSentRepresentingName,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SentRepresentingSearchKey))
                CreateStreamEntry(
                    Bytes.ToByteArray(email.From.SentRepresentingSearchKey),
                    PropertyIdentifier.PidTagSentRepresentingSearchKey,
                    PropertyType.PtypBinary,
                    type,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(email.From.SentRepresentingSmtpAddress))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(email.From.SentRepresentingSmtpAddress),
                    PropertyIdentifier.PidTagSentRepresentingSmtpAddress,
                    PropertyType.PtypString,
                    type,
                    itemPos,
                    indexes);
        }

        /// <summary>
        /// Each named property registers its set and numeric id through
        /// SaveNumericalNamedPropertyData and uses the returned id from 0x8000 as the tag's id
        /// half, so the tag carries the named-property index rather than the numeric id.
        /// </summary>
        private void WalkNamedEmailProperties(Email email, EntryType type, int itemPos, params int[] indexes)
        {
            ushort newPropTag;

            if (!string.IsNullOrEmpty(email.ContactData.ContactEmailDisplayAs))
            {
                // ContactEmailDisplayAs is registered as 0x8080 in PSETID_Address; if it is the
                // first named property of the write, its record's tag id is 0x8000.
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x8080);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.ContactEmailDisplayAs), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.ContactEmail))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x8083);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.ContactEmail), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.ContactEmail2DisplayAs))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x8090);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.ContactEmail2DisplayAs), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.ContactEmail2))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x8093);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.ContactEmail2), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.ContactEmail3DisplayAs))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x80A0);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.ContactEmail3DisplayAs), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.ContactEmail3))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x80A3);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.ContactEmail3), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.HomeAddress))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x801a);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.HomeAddress), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.InstantMessengerAddress))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x8062);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.InstantMessengerAddress), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.OtherAddress))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x801c);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.OtherAddress), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.ContactData.BusinessAddress))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAddress, 0x801b);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.ContactData.BusinessAddress), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (email.Label > 0)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8214);
                CreatePropertyEntry(BitConverter.GetBytes((int)email.Label), newPropTag, PropertyType.PtypInteger32,
                    type, itemPos, indexes);
            }

            if (email.AppointmentData.Duration > 0)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8213);
                CreatePropertyEntry(BitConverter.GetBytes(email.AppointmentData.Duration), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (email.AppointmentData.EndTime > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x820E);
                CreatePropertyEntry(email.AppointmentData.EndTime.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.AppointmentData.StartTime > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x820D);
                CreatePropertyEntry(email.AppointmentData.StartTime.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.AppointmentData.MeetingStatus > 0)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8217);
                CreatePropertyEntry(BitConverter.GetBytes(email.AppointmentData.MeetingStatus), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            // Booleans are written only when true, as 1-byte values.
            if (email.AppointmentData.IsAllDayEvent)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8215);
                CreatePropertyEntry(BitConverter.GetBytes(email.AppointmentData.IsAllDayEvent), newPropTag,
                    PropertyType.PtypBoolean, type, itemPos, indexes);
            }

            if (email.AppointmentData.StartTimeZone != null)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x825E);
                // Time zones are stored as binary definitions built by
                // Support.GetTimeZoneDefinitionBytes.
                CreateStreamEntry(Support.GetTimeZoneDefinitionBytes(email.AppointmentData.StartTimeZone), newPropTag, PropertyType.PtypBinary,
                    type, itemPos, indexes);
            }

            if (email.AppointmentData.EndTimeZone != null)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x825F);
                CreateStreamEntry(Support.GetTimeZoneDefinitionBytes(email.AppointmentData.EndTimeZone), newPropTag, PropertyType.PtypBinary,
                    type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.AppointmentData.Location))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8208);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.AppointmentData.Location), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.AppointmentData.RecurrencePattern))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8232);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.AppointmentData.RecurrencePattern), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (email.AppointmentData.RecurrenceType != RecurrenceType.None)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8231);
                CreatePropertyEntry(BitConverter.GetBytes((int)email.AppointmentData.RecurrenceType), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (email.AppointmentData.IsRecurring)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsAppointment, 0x8223);
                CreatePropertyEntry(BitConverter.GetBytes(email.AppointmentData.IsRecurring), newPropTag,
                    PropertyType.PtypBoolean, type, itemPos, indexes);
            }

            if (email.IsPrivate)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsCommon, 0x8506);
                CreatePropertyEntry(BitConverter.GetBytes(email.IsPrivate), newPropTag, PropertyType.PtypBoolean, type,
                    itemPos, indexes);
            }

            if (email.FlagDueBy > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsCommon, 0x8560);
                CreatePropertyEntry(email.FlagDueBy.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime, type, itemPos,
                    indexes);
            }

            if (email.TaskData.CommonEndTime > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsCommon, 0x8517);
                CreatePropertyEntry(email.TaskData.CommonEndTime.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.TaskData.CommonStartTime > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsCommon, 0x8516);
                CreatePropertyEntry(email.TaskData.CommonStartTime.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.JournalData.EndTime > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsLog, 0x8708);
                CreatePropertyEntry(email.JournalData.EndTime.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.JournalData.StartTime > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsLog, 0x8706);
                CreatePropertyEntry(email.JournalData.StartTime.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.JournalData.JournalType))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsLog, 0x8700);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.JournalData.JournalType), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.JournalData.JournalTypeDescription))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsLog, 0x8712);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.JournalData.JournalTypeDescription), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            // Any non-zero percentage is written as an 8-byte double, which fills the record's
            // whole value slot.
            if (!email.TaskData.PercentComplete.Equals(0d))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8102);
                CreatePropertyEntry(BitConverter.GetBytes(email.TaskData.PercentComplete), newPropTag,
                    PropertyType.PtypFloating64, type, itemPos, indexes);
            }

            if (email.TaskData.ActualWork > 0)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8110);
                // Work values are cast to int so they fit the 4-byte integer type of the record.
                CreatePropertyEntry(BitConverter.GetBytes((int)email.TaskData.ActualWork), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (email.TaskData.IsTaskCompleted)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x811C);
                CreatePropertyEntry(BitConverter.GetBytes(email.TaskData.IsTaskCompleted), newPropTag,
                    PropertyType.PtypBoolean, type, itemPos, indexes);
            }

            if (email.TaskData.CompletedDate > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x810F);
                CreatePropertyEntry(email.TaskData.CompletedDate.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.TaskData.DueDate > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8105);
                CreatePropertyEntry(email.TaskData.DueDate.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime, type,
                    itemPos, indexes);
            }

            if (email.TaskData.TotalWork > 0)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8111);
                CreatePropertyEntry(BitConverter.GetBytes((int)email.TaskData.TotalWork), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.TaskData.Delegator))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8125);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.TaskData.Delegator), newPropTag,
                    PropertyType.PtypString, type, itemPos, indexes);
            }

            if (!string.IsNullOrEmpty(email.TaskData.Owner))
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x811F);
                CreateStreamEntry(Encoding.Unicode.GetBytes(email.TaskData.Owner), newPropTag, PropertyType.PtypString,
                    type, itemPos, indexes);
            }

            if (email.TaskData.Ownership != TaskOwnership.NotAssigned)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8129);
                CreatePropertyEntry(BitConverter.GetBytes((int)email.TaskData.Ownership), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (email.TaskData.DelegationState != TaskState.Unknown)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8113);
                CreatePropertyEntry(BitConverter.GetBytes((int)email.TaskData.DelegationState), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (email.TaskData.Status != TaskStatus.NotStarted)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8101);
                CreatePropertyEntry(BitConverter.GetBytes((int)email.TaskData.Status), newPropTag,
                    PropertyType.PtypInteger32, type, itemPos, indexes);
            }

            if (email.TaskData.StartDate > DateTime.MinValue)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8104);
                CreatePropertyEntry(email.TaskData.StartDate.ToDateTimeBytes(), newPropTag, PropertyType.PtypTime,
                    type, itemPos, indexes);
            }

            if (email.TaskData.IsTeamTask)
            {
                newPropTag = SaveNumericalNamedPropertyData(PsTask, 0x8103);
                CreatePropertyEntry(BitConverter.GetBytes(email.TaskData.IsTeamTask), newPropTag, PropertyType.PtypBoolean,
                    type, itemPos, indexes);
            }
        }

        /// <summary>
        /// Recipient properties; display type, responsibility, recipient type and SendRichInfo are
        /// written even at default values.
        /// </summary>
        private void WalkRecipientProperties(Recipient recipient, int itemPos, params int[] indexes)
        {
            if (!string.IsNullOrEmpty(recipient.AddressType))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(recipient.AddressType),
                    PropertyIdentifier.PidTagAddrType,
                    PropertyType.PtypString,
                    EntryType.Recipient,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(recipient.DisplayName))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(recipient.DisplayName),
                    PropertyIdentifier.PidTagDisplayName,
                    PropertyType.PtypString,
                    EntryType.Recipient,
                    itemPos,
                    indexes);

            CreatePropertyEntry(
                BitConverter.GetBytes(recipient.DisplayType),
                PropertyIdentifier.PidTagDisplayType,
                PropertyType.PtypInteger32,
                EntryType.Recipient,
                itemPos,
                indexes);

            if (!string.IsNullOrEmpty(recipient.EntryId))
                CreateStreamEntry(
                    Bytes.ToByteArray(recipient.EntryId),
                    PropertyIdentifier.PidTagEntryId,
                    PropertyType.PtypBinary,
                    EntryType.Recipient,
                    itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(recipient.EmailAddress))
                CreateStreamEntry(
                    Encoding.Unicode.GetBytes(recipient.EmailAddress),
                    PropertyIdentifier.PidTagEmailAddress,
                    PropertyType.PtypString,
                    EntryType.Recipient,
                    itemPos,
                    indexes);

            if (recipient.ObjectType > 0)
                CreatePropertyEntry(
                    BitConverter.GetBytes(recipient.ObjectType),
                    PropertyIdentifier.PidTagObjectType,
                    PropertyType.PtypInteger32,
                    EntryType.Recipient,
                    itemPos,
                    indexes);

            CreatePropertyEntry(
                BitConverter.GetBytes(recipient.Responsibility),
                PropertyIdentifier.PidTagResponsibility,
                PropertyType.PtypBoolean,
                EntryType.Recipient,
                itemPos,
                indexes);

            CreatePropertyEntry(
                BitConverter.GetBytes((int)recipient.Type),
                PropertyIdentifier.PidTagRecipientType,
                PropertyType.PtypInteger32,
                EntryType.Recipient,
                itemPos,
                indexes);

            if (!string.IsNullOrEmpty(recipient.SearchKey))
                CreateStreamEntry(
                    Bytes.ToByteArray(recipient.SearchKey),
                    PropertyIdentifier.PidTagSearchKey,
                    PropertyType.PtypBinary,
                    EntryType.Recipient,
                    itemPos,
                    indexes);

            CreatePropertyEntry(
                BitConverter.GetBytes(recipient.SendRichInfo),
                PropertyIdentifier.PidTagSendRichInfo,
                PropertyType.PtypBoolean,
                EntryType.Recipient,
                itemPos,
                indexes);

            if (!string.IsNullOrEmpty(recipient.SevenBitDisplayName))
                CreateStreamEntry(Encoding.Unicode.GetBytes(recipient.SevenBitDisplayName),
                    PropertyIdentifier.PidTag7BitDisplayName, PropertyType.PtypString, EntryType.Recipient, itemPos,
                    indexes);

            if (!string.IsNullOrEmpty(recipient.SmtpAddress))
                CreateStreamEntry(Encoding.Unicode.GetBytes(recipient.SmtpAddress),
                    PropertyIdentifier.PidTagSmtpAddress, PropertyType.PtypString, EntryType.Recipient, itemPos,
                    indexes);
        }

        /// <summary>
        /// Extra named properties: a Lid of 0 means the property is named by a string, otherwise by
        /// a numeric id.
        /// </summary>
        private void WalkUnassociatedNamedProperties(List<NamedProperty> namedProperties, EntryType type, int itemPos,
            params int[] indexes)
        {
            foreach (NamedProperty namedProperty in namedProperties)
            {
                PropertyType namedType = (PropertyType)namedProperty.Type;

                ushort namedPropTag;

                if (namedProperty.Lid == 0)
                    namedPropTag = SaveStringNamedPropertyData(namedProperty.Guid, namedProperty.Name);

                else
                    namedPropTag = SaveNumericalNamedPropertyData(namedProperty.Guid, namedProperty.Lid);

                // The value is converted by Support.GetBytesForObject according to the declared
                // type.
                byte[] namedData = Support.GetBytesForObject(namedProperty.Value, namedType);

                PropertyTypeCategory namedPropCatagory = Support.GetPropertyTypeCategory(namedType);

                // Fixed-length types become a record and variable-length ones a stream with a size
                // record; a Null-category property is still registered in the named-property
                // tables above but writes no value.
                if (namedPropCatagory == PropertyTypeCategory.FixedLength)
                    CreatePropertyEntry(namedData, namedPropTag, namedType, type, itemPos, indexes);
                else if (namedPropCatagory != PropertyTypeCategory.Null)
                    CreateStreamEntry(namedData, namedPropTag, namedType, type, itemPos, indexes);
            }
        }

        /// <summary>
        /// Each key is a full 32-bit property tag whose value is converted like a named property's.
        /// </summary>
        private void WalkUnassociatedProperties(Dictionary<uint, object> properties, EntryType type, int itemPos,
            params int[] indexes)
        {
            foreach (uint propCode in properties.Keys)
            {
                // The tag splits into id and type: 0x0E080003 gives id 0x0E08 and type 0x0003.
                ushort id = (ushort)(propCode >> 16);
                PropertyType propType = (PropertyType)(propCode & 0xffff);
                byte[] propData = Support.GetBytesForObject(properties[propCode], propType);
                PropertyTypeCategory propCategory = Support.GetPropertyTypeCategory(propType);

                // Fixed-length records keep the whole tag, while streams get it back from id and
                // type in CreateStreamEntry.
                if (propCategory == PropertyTypeCategory.FixedLength)
                    CreatePropertyEntry(propData, propCode, type, itemPos, indexes);
                else if (propCategory != PropertyTypeCategory.Null)
                    CreateStreamEntry(propData, id, propType, type, itemPos, indexes);
            }
        }
    }
}
