/*
 * Indexes and extracts messages from a DBX store held either in a file or in a byte array. Parsing
 * checks the marker byte at offset 4 and reads the message count and root-node offset from the
 * 512-byte header. It then walks a tree of index nodes whose entries yield each message's
 * first-segment offset, added to Items in the order found. Extraction starts at an item's Offset
 * and follows a chain of segments, each with a 16-byte header carrying its body length and the
 * offset of the next segment, appending bodies until the next offset is zero or less. A set of
 * visited offsets stops a chain that revisits a segment, and the file and array paths mirror each
 * other method for method.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace IxvaroMimeStoreExpander
{
	class DbxExpander: IxvaroMimeStoreExpanderBase
	{
		#region Constants

        /// <summary>
        /// Receives the first 512 bytes of the file during ParseFile; GetBytes replaces the array,
        /// so its length shows how much was actually read.
        /// </summary>
        private byte[] dbxFileHeader = null;
        private const int DBX_FILE_HEADER_LENGTH = 512;
        private const int OFFSET_FILE_TYPE = 4;
        private const int MESSAGE_FILE_MARKER_BYTE = 0x000000C5;        // Message File Marker
        /// <summary>
        /// Both header fields are little-endian 32-bit values read from the header copy with
        /// GetInt32.
        /// </summary>
        private const int OFFSET_MESSAGE_COUNT = 196;                   // Count of available messages
        private const int OFFSET_MESSAGE_ROOT_NODE = 228;               // Offset to the root message in the DBX file

		#endregion Constants

		#region Constructor

		/// <summary>
		/// Starts with no source file and an empty Items list; sourceStream stays null until
		/// parsing or extraction sets it.
		/// </summary>
		public DbxExpander()
		{
			mimeExpanderType	= IxvaroMimeStoreExpanderType.DbxExpander;
			sourceFile			= "";
            Items = new MimeStoreItems();
		}
		#endregion Constructor

		#region Public Methods

        /// <summary>
        /// Writes one message to outputFile. With a store file, the segment chain is streamed
        /// straight from disk to the output; without one, the in-memory array is used through
        /// ExtractItemToStream. In the file case it returns false only when the item's Offset is
        /// zero or negative, leaving an empty output file.
        /// </summary>
        public override bool ExtractItemToFile(MimeStoreItem item, string outputFile)
		{
			bool retVal = false;
            Int64 offset = item.Offset;

			if (item == null)
			{
				throw new ArgumentNullException("MIME Store Item argument is missing.");
			}

            // A sourceFile already set on this expander takes precedence over the item's own file
            // name.
            if (string.IsNullOrEmpty(sourceFile))
            {
                sourceFile = item.MimeStoreFile;
            }

            if (string.IsNullOrEmpty(sourceFile))
			{
				// Memory case: an empty result still reports true but creates no output file.
				if (item.MimeSourceArray != null)
				{
					byte[] outputBytes = this.ExtractItemToStream(item);
					if (outputBytes != null && outputBytes.Length > 0) 
					{
						using (FileStream fileStream = File.Create(outputFile))
						{
							fileStream.Write(outputBytes, 0, outputBytes.Length);
							fileStream.Close();
						}
					}
					return true;
				}
				else
				{
					throw new Exception("Invalid or missing MIME Store file name.");
				}
			}

			using (FileStream inStream = File.OpenRead(sourceFile))
			{
				using (BinaryReader reader = new BinaryReader(inStream))
				{
					using (FileStream outStream = File.Create(outputFile))
					{
						// Tracks every segment offset followed, so a chain that points back to an
						// earlier segment throws instead of looping forever.
						HashSet<long> visitedSegments = new HashSet<long>();
						while (offset > 0)
						{
							if (!visitedSegments.Add(offset))
							{
								throw new Exception("Error: Segment chain loops back to an earlier segment.");
							}
							// WriteSegment returns the next segment's offset; zero or a negative
							// value ends the chain.
							offset = WriteSegment(inStream, reader, outStream, offset);
							retVal = true;
						}
						outStream.Close();
					}
					reader.Close();
				}
				inStream.Close();
			}

			return retVal;
		}

        /// <summary>
        /// Returns one message's bytes by concatenating the bodies of its segment chain. The byte
        /// array is preferred over the file: sourceStream is filled from the item only when still
        /// null, and after that it is used for every later item, even one that names a file.
        /// Returns an empty array when the item's Offset is zero or negative.
        /// </summary>
        public override byte[] ExtractItemToStream(MimeStoreItem item)
		{
            Int64 offset = item.Offset;
			byte[] messageByteArray = new byte[0];
            
			if (item == null)
			{
				throw new ArgumentNullException("MIME Store Item argument is missing.");
			}

			if (this.sourceStream == null)
			{
				this.sourceStream = item.MimeSourceArray;
			}
            
			if (this.sourceStream != null)
			{
				// handle the byte array
				HashSet<long> visitedSegments = new HashSet<long>();
				while(offset > 0)
				{
					if (!visitedSegments.Add(offset))
					{
						throw new Exception("Error: Segment chain loops back to an earlier segment.");
					}
					offset = WriteSegment(ref messageByteArray, offset);					
				}
			}
			else if (!string.IsNullOrEmpty(item.MimeStoreFile))
			{
				if (!File.Exists(item.MimeStoreFile))
				{
					throw new FileNotFoundException("DBX File [" + item.MimeStoreFile + "] does not exits.");
				}

				using (FileStream fs = File.OpenRead(item.MimeStoreFile))
				{
					using (BinaryReader reader = new BinaryReader(fs))
					{
						HashSet<long> visitedSegments = new HashSet<long>();
						while (offset > 0)
						{
							if (!visitedSegments.Add(offset))
							{
								throw new Exception("Error: Segment chain loops back to an earlier segment.");
							}
							offset = WriteSegment(fs, reader, offset, ref messageByteArray);						
						}
					}
				}
			}
			else
			{
				throw new Exception("Invalid or missing MIME Store memory store.");
			}
						
			return messageByteArray;
		}

		/// <summary>
		/// Checks only the single marker byte at offset 4; a file of four bytes or fewer yields an
		/// empty read and false.
		/// </summary>
		public override bool IsValidStoreFile(string srcFilePath)
		{
			byte[] fileTypeByte = null;

			using (FileStream inStream = File.OpenRead(srcFilePath))
			{
				using (BinaryReader reader = new BinaryReader(inStream))
				{
					GetBytes(inStream, reader, ref fileTypeByte, OFFSET_FILE_TYPE, 1);
					if (fileTypeByte.Length != 1)
					{
						return false;
					}
					if (!GetFileType(fileTypeByte, 0))
					{
						return false;
					}
				}
			}

			return true;
		}

        /// <summary>
        /// Requires at least five bytes so that offset 4 exists, then applies the same marker test
        /// as the file check.
        /// </summary>
        public override bool IsValidStoreStream(byte[] bytes)
		{
			byte[] inBuffer = new byte[1];

			if (bytes.Length <= OFFSET_FILE_TYPE)
			{
				return false;
			}

			Array.Copy(bytes, OFFSET_FILE_TYPE, inBuffer, 0, 1);
			if (!GetFileType(inBuffer, 0))
			{
				return false;
			}

			return true;
		}

		#endregion Public Methods

        #region Protected methods

        /// <summary>
        /// Validates the header and fills Items from the index tree. The header read must return
        /// all 512 bytes, so a shorter file throws. A message count of zero leaves Items empty
        /// without touching the tree, and a stored count of -1 is treated as unreadable.
        /// </summary>
        protected override void ParseFile()
        {
            int messageCount = 0;

            if (!File.Exists(sourceFile))
            {
                throw new FileNotFoundException("DBX File [" + sourceFile + "] does not exits.");
            }

            using (FileStream fs = File.OpenRead(sourceFile))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    GetBytes(fs, reader, ref dbxFileHeader, 0, DBX_FILE_HEADER_LENGTH);
                    if (dbxFileHeader.Length != DBX_FILE_HEADER_LENGTH)
                    {
                        throw new Exception("Error: Unable to retrieve the file header.");
                    }

                    if (!GetFileType(dbxFileHeader, OFFSET_FILE_TYPE))
                    {
                        throw new Exception("Error: Unrecognized file type marker.");
                    }

                    messageCount = GetInt32(dbxFileHeader, OFFSET_MESSAGE_COUNT, 4);
                    if (messageCount == -1)
                    {
                        throw new Exception("Error: Unable to retrieve the total number of available messages.");
                    }

                    // The root offset comes from the header copy, so only the tree walk seeks
                    // further into the file.
                    if ((messageCount > 0) && (!GetMessageHeaders(fs, reader, GetInt32(dbxFileHeader, OFFSET_MESSAGE_ROOT_NODE, 4))))
                    {
                        throw new Exception("Error: Unable to parse the individual message headers.");
                    }
                }
            }
        }

        /// <summary>
        /// Array counterpart of ParseFile, reading the same header fields straight from
        /// sourceStream without a separate 512-byte length check.
        /// </summary>
        protected override void ParseStream()
        {
            if (!GetFileType(this.sourceStream, OFFSET_FILE_TYPE))
            {
                throw new Exception("Error: Unrecognized file type marker.");
            }

            int messageCount = GetInt32(this.sourceStream, OFFSET_MESSAGE_COUNT, 4);
            if (messageCount == -1)
            {
                throw new Exception("Error: Unable to retrieve the total number of available messages.");
            }

            if ((messageCount > 0) && (!GetMessageHeaders(GetInt32(this.sourceStream, OFFSET_MESSAGE_ROOT_NODE, 4))))
            {
                throw new Exception("Error: Unable to parse the individual message headers.");
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Seeks to start and replaces buffer with up to length bytes; near the end of the file the
        /// new array is shorter, which callers detect by its Length.
        /// </summary>
        private void GetBytes(FileStream fs, BinaryReader r, ref byte[] buffer, long start, int length)
        {
            fs.Seek(start, SeekOrigin.Begin);
            buffer = r.ReadBytes(length);
        }

        /// <summary>
        /// Recovers message start offsets by scanning the file for segment headers rather than
        /// reading the index tree, and numbers them into Items. Returns Items.Count, or 0 when no
        /// matching block is found.
        /// </summary>
        private int Parse()
        {
            int messageCount = 0;
            byte[] buffer = null;
            int i = 0;
            long fileLength = 0;
            int ptrObject = 0;
            int ptrSegmentSize = 0;
            int ptrObjectText = 0;
            int ptrNext = 0;
            int ptrPrev = 0;
            Segment segment = null;
            List<Segment> masterIndex = new List<Segment>();
            List<int> messageOffsets = new List<int>();

            using (FileStream fs = File.OpenRead(sourceFile))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    i = DBX_FILE_HEADER_LENGTH;
                    fileLength = fs.Length;

                    // Candidates are probed every 4 bytes after the 512-byte header, each read as
                    // five little-endian int32 fields: own offset, size, text field, next and
                    // previous.
                    for (; i < fileLength; i = i + 4)
                    {
                        if ((i + 20) > fileLength)
                        {
                            break;
                        }
                        GetBytes(fs, reader, ref buffer, i, 20);
                        ptrObject = GetInt32(buffer, 0, 4);
                        ptrSegmentSize = GetInt32(buffer, 4, 4);
                        ptrObjectText = GetInt32(buffer, 8, 4);
                        ptrNext = GetInt32(buffer, 12, 4);
                        ptrPrev = GetInt32(buffer, 16, 4);

                        // A block is accepted only if its first field equals its own offset. This
                        // form, with size 512 and a text field from 1 to 512, is stored with
                        // Previous -1, meaning no back link is recorded.
                        if ((ptrObject == i) && (ptrSegmentSize == DBX_FILE_HEADER_LENGTH) && (ptrObjectText > 0) && (ptrObjectText <= DBX_FILE_HEADER_LENGTH) && (ptrNext != ptrObject))
                        {
                            segment = new Segment(ptrObject, ptrSegmentSize, ptrObjectText, ptrNext, -1);
                            masterIndex.Add(segment);
                            // Skips past the accepted block: with the loop's +4 the next probe
                            // lands at i + size, so a block at 1024 of size 512 moves the scan to
                            // 1536.
                            i = i + segment.SegmentSize - 4;
                        }
                        else if ((ptrObject == i) && (ptrSegmentSize == 508) && (ptrObjectText == 528) && (ptrNext != i) && (ptrNext < fileLength) && (ptrPrev != i) && (ptrPrev >= 0) && (ptrPrev < fileLength))
                        {
                            // The second accepted form needs size 508, a text field of 528, and
                            // next and previous offsets inside the file; its back link is kept.
                            segment = new Segment(ptrObject, ptrSegmentSize, ptrObjectText, ptrNext, ptrPrev);
                            masterIndex.Add(segment);
                            i = i + segment.SegmentSize - 4;
                        }
                    }

                    if (masterIndex.Count > 0)
                    {
                        int root = -1;
                        // Each segment not yet claimed by a chain is traced to its chain head, the
                        // chain is marked Included, and the head's offset is recorded once as a
                        // message start.
                        for (int j = 0; j < masterIndex.Count; j++)
                        {
                            segment = masterIndex[j];
                            if (!segment.Included)
                            {
                                // Segments with a back link walk Previous pointers toward the
                                // head; those without one search for segments whose Next points at
                                // them.
                                if (segment.Previous >= 0)
                                {
                                    GetParentSegment(masterIndex, segment.ObjectMarker, ref root);
                                }
                                else
                                {
                                    GetRootSegment(masterIndex, segment.ObjectMarker, ref root);
                                }
                                i = masterIndex[root].ObjectMarker;
                                this.LinkSegments(root, masterIndex);
                                root = -1;
                                if (!messageOffsets.Contains(i))
                                {
                                    messageOffsets.Add(i);
                                }
                            } // End IF (!segment.Included)
                        } // End FOR (int j = 0; j < masterIndex.Count; j++)
                    }  // End IF (masterIndex.Count > 0)
                    else
                    {
                        return messageCount;
                    }
                }
            }

            // Populate the correct index.
            for (int n = 0; n < messageOffsets.Count; n++)
            {
                // Items are numbered from 1 in the order their chain heads were first met.
                Items.Add(new MimeStoreItem(messageOffsets[n], 0, Items.Count + 1));
            }

            masterIndex.Clear();
            messageOffsets.Clear();
            masterIndex = null;
            messageOffsets = null;

            return Items.Count;
        }

        /// <summary>
        /// True when the byte at pos equals the DBX marker 0xC5.
        /// </summary>
        private bool GetFileType(byte[] marker, int pos)
        {
            if (marker[pos] == MESSAGE_FILE_MARKER_BYTE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads availableBytes (at most 4) bytes from src at pos as a little-endian integer,
        /// zero-filling the high bytes, so availableBytes 1 with src[pos] = 0x07 gives 7. A count
        /// above 4 returns -1, the error value callers check.
        /// </summary>
        private int GetInt32(byte[] src, int pos, int availableBytes)
        {
            byte[] dest = new byte[4];

            if (availableBytes > 4)
            {
                return -1;
            }

            for (int i = 0; i < dest.Length; i++)
            {
                dest[i] = 0x00;
            }

            for (int i = 0; i < dest.Length; i++)
            {
                dest[i] = src[pos + i];
                if (i == (availableBytes - 1))
                {
                    break;
                }
            }

            // BitConverter follows the machine's byte order, so on a big-endian host the buffer is
            // reversed to keep reading the data as little-endian.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(dest);
            }
            return BitConverter.ToInt32(dest, 0);
        }

        /// <summary>
        /// Three-byte little-endian value: bytes 0x10, 0x02, 0x00 give 0x10 + 0x02 * 256 = 528.
        /// </summary>
        private int GetInt24(byte[] src, int pos)
        {
            return ((src[pos + 2] * 65536) + (src[pos + 1] * 256) + (src[pos]));
        }

        /// <summary>
        /// Walks the index tree from treeNodeAddress. It adds an item for every entry that leads to
        /// a message, recurses into child nodes, and follows each node's next-node link until that
        /// link is zero. Returns false only when an entry's record pointer reads as -1.
        /// </summary>
        private bool GetMessageHeaders(FileStream fs, BinaryReader reader, int treeNodeAddress)
        {
            byte[] treeNodeBytes = new byte[24];
            byte[] localHeaderPtrBytes = new byte[12];
            byte[] recordBytes = new byte[4];
            byte[] messageChunkBytes = new byte[8];

            int itemCount = -1;
            int ptrNode = -1;
            int ptrLocalHeader = -1;
            int ptrRecord = -1;
            int ptrMessageBody = -1;
            bool hasExtPtr = false;
            byte[] treeNodeItemPointers = null;

            ptrNode = treeNodeAddress;
            do
            {
                GetBytes(fs, reader, ref treeNodeBytes, ptrNode, 24);
                // Entries of 12 bytes start right after the 24-byte node header.
                ptrNode = ptrNode + 24;
                // The entry count is the second byte of the int32 at offset 16 (bits 8 to 15), so
                // a node holds at most 255 entries.
                int byteValue = (BitConverter.ToInt32(treeNodeBytes, 16) >> 8) & 0xFF;

                for (int i = 0; i < byteValue; i++)
                {
                    GetBytes(fs, reader, ref treeNodeItemPointers, ptrNode, 12);

                    // The first int32 of an entry points at the entry's record; zero means the
                    // entry carries none.
                    if (BitConverter.ToInt32(treeNodeItemPointers, 0) != 0)
                    {
                        ptrLocalHeader = GetInt32(treeNodeItemPointers, 0, 4);
                        if (ptrLocalHeader == -1)
                        {
                            return false;
                        }
                        GetBytes(fs, reader, ref localHeaderPtrBytes, ptrLocalHeader, 12);
                        // The record's field count is the single byte at offset 10 of its 12-byte
                        // header; that many 4-byte fields follow it.
                        itemCount = GetInt32(localHeaderPtrBytes, 10, 1);
                        ptrRecord = ptrLocalHeader + localHeaderPtrBytes.Length;

                        hasExtPtr = false;
                        ptrMessageBody = -1;
                        // Each field's first byte is its tag: 0x84 carries the message offset
                        // directly in its next three bytes, while 0x04 carries a value resolved
                        // after the loop. The last such field read wins, and hasExtPtr stays set
                        // once any 0x04 field is seen; both continue and break here just move to
                        // the next field.
                        for (int z = 0; z < itemCount; ptrRecord = ptrRecord + 4, z++)
                        {
                            GetBytes(fs, reader, ref recordBytes, ptrRecord, recordBytes.Length);
                            switch (recordBytes[0])
                            {
                                case 0x04:
                                    ptrMessageBody = GetInt24(recordBytes, 1);
                                    hasExtPtr = true;
                                    continue;
                                case 0x84:
                                    ptrMessageBody = GetInt24(recordBytes, 1);
                                    break;
                            }
                        } // End FOR (int z = 0; z < itemCount; ptrRecord = ptrRecord + 4, z++)

                        // No tagged field, or a tagged value of zero, means the entry adds no
                        // item.
                        if (ptrMessageBody == -1)
                        {
                            ptrMessageBody = 0;
                        }
                        
                        if (ptrMessageBody != 0)
                        {
                            // Indirect form: the value is relative to the end of the field list,
                            // where ptrRecord now points. For a record at 1000 with 3 fields,
                            // ptrRecord is 1024, and a value of 8 reads the int32 at 1032 as the
                            // message offset.
                            if (hasExtPtr)
                            {
                                byte[] tmp = null;
                                GetBytes(fs, reader, ref tmp, ptrRecord + ptrMessageBody, 4);
                                ptrMessageBody = BitConverter.ToInt32(tmp, 0);
                            }
                            Items.Add(new MimeStoreItem(ptrMessageBody, 0, (Items.Count + 1)));                            
                        } 
                    } // End IF (BitConverter.ToInt32(treeNodeItemPtrs, 0) != 0)
                    
                    // The second int32 of an entry is a child node, walked recursively before
                    // moving to the next entry.
                    if (BitConverter.ToInt32(treeNodeItemPointers, 4) != 0)
                    {
                        GetMessageHeaders(fs, reader, BitConverter.ToInt32(treeNodeItemPointers, 4));
                    }
                    ptrNode += 12;
                }
                // The int32 at offset 8 of the node header links to the next node at this level;
                // zero ends the walk.
                ptrNode = BitConverter.ToInt32(treeNodeBytes, 8);
            } while (ptrNode != 0);

            return true;
        }

        /// <summary>
        /// Same walk as the file overload, reading node headers, entries, records and indirect
        /// offsets from sourceStream with Array.Copy instead of seeking.
        /// </summary>
        private bool GetMessageHeaders(int treeNodeAddress)
        {
            byte[] treeNodeBytes = new byte[24];
            byte[] localHeaderPtrBytes = new byte[12];
            byte[] recordBytes = new byte[4];
            byte[] messageChunkBytes = new byte[8];

            int itemCount = -1;
            int ptrNode = -1;
            int ptrLocalHeader = -1;
            int ptrRecord = -1;
            int ptrMessageBody = -1;
            byte[] treeNodeItemPointers = new byte[12];
            bool hasExtPtr = false;

            ptrNode = treeNodeAddress;
            do
            {
                System.Array.Copy(this.sourceStream, ptrNode, treeNodeBytes, 0, 24);
                ptrNode = ptrNode + 24;
                int byteValue = (BitConverter.ToInt32(treeNodeBytes, 16) >> 8) & 0xFF;

                for (int i = 0; i < byteValue; i++)
                {
                    System.Array.Copy(this.sourceStream, ptrNode, treeNodeItemPointers, 0, 12);

                    if (BitConverter.ToInt32(treeNodeItemPointers, 0) != 0)
                    {
                        ptrLocalHeader = GetInt32(treeNodeItemPointers, 0, 4);
                        if (ptrLocalHeader == -1)
                        {
                            return false;
                        }
                        System.Array.Copy(this.sourceStream, ptrLocalHeader, localHeaderPtrBytes, 0, 12);
                        itemCount = GetInt32(localHeaderPtrBytes, 10, 1);
                        ptrRecord = ptrLocalHeader + localHeaderPtrBytes.Length;

                        hasExtPtr = false;
                        ptrMessageBody = -1;
                        for (int z = 0; z < itemCount; ptrRecord = ptrRecord + 4, z++)
                        {
                            System.Array.Copy(this.sourceStream, ptrRecord, recordBytes, 0, recordBytes.Length);
                            switch (recordBytes[0])
                            {
                                case 0x04:
                                    ptrMessageBody = GetInt24(recordBytes, 1);
                                    hasExtPtr = true;
                                    continue;
                                case 0x84:
                                    ptrMessageBody = GetInt24(recordBytes, 1);
                                    break;
                            }
                        } // End FOR (int z = 0; z < itemCount; ptrRecord = ptrRecord + 4, z++)

                        if (ptrMessageBody == -1)
                        {
                            ptrMessageBody = 0;
                        }
                        if (ptrMessageBody != 0)
                        {
                            if (hasExtPtr)
                            {
                                byte[] tmp = new byte[4];
                                System.Array.Copy(this.sourceStream, ptrRecord + ptrMessageBody, tmp, 0, 4);
                                ptrMessageBody = BitConverter.ToInt32(tmp, 0);
                            }
                            Items.Add(new MimeStoreItem(ptrMessageBody, 0, (Items.Count + 1)));
                        } // End IF (ptrMessageBody != 0)
                        
                    } // End IF (BitConverter.ToInt32(treeNodeItemPtrs, 0) != 0)

                    if (BitConverter.ToInt32(treeNodeItemPointers, 4) != 0)
                    {
                        GetMessageHeaders(BitConverter.ToInt32(treeNodeItemPointers, 4));
                    }
                    ptrNode = ptrNode + 12;
                }
                ptrNode = BitConverter.ToInt32(treeNodeBytes, 8);
            } while (ptrNode != 0);

            return true;
        }

        /// <summary>
        /// Follows Previous links back from the segment at address through segments not yet
        /// Included, leaving index at the furthest one reached. A Previous of 0 stops the walk, and
        /// an address with no matching segment leaves index unchanged.
        /// </summary>
        private void GetParentSegment(List<Segment> lst, int address, ref int index)
        {
            Segment n = null;
            for (int i = 0; i < lst.Count; i++)
            {
                n = lst[i];
                if (!n.Included && n.ObjectMarker == address)
                {
                    index = i;
                    if (n.Previous == 0)
                    {
                        break;
                    }
                    if (n.Previous > (-1))
                    {
                        GetParentSegment(lst, n.Previous, ref index);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for the unincluded segment at address and, recursively, for unincluded segments
        /// whose Next points at it. Each segment matched at an address stores its list position in
        /// index, so index keeps the last one assigned, which depends on the segments' order in the
        /// list.
        /// </summary>
        private void GetRootSegment(List<Segment> lst, int address, ref int index)
        {
            Segment n = null;
            for (int i = 0; i < lst.Count; i++)
            {
                n = lst[i];
                if (!n.Included)
                {
                    if (n.ObjectMarker == address)
                    {
                        index = i;
                    }

                    if (n.Next == address)
                    {
                        GetRootSegment(lst, n.ObjectMarker, ref index);
                    }
                }
            }
        }

        /// <summary>
        /// Starting at lst[root], marks the segments it steps through as Included and moves to the
        /// unincluded segment whose offset equals the current Next. It stops at a Next of 0 or when
        /// no such segment remains; marking as it goes keeps the walk from revisiting a segment.
        /// </summary>
        private void LinkSegments(int root, List<Segment> lst)
        {
            Segment n = lst[root];

            while (n.Next != 0)
            {
                n.Included = true;
                bool found = false;
                for (int i = 0; i < lst.Count; i++)
                {
                    if (!lst[i].Included && lst[i].ObjectMarker == n.Next)
                    {
                        n = lst[i];
                        n.Included = true;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Copies one segment's body from the store file to writer. The 16-byte header at
        /// ptrToSegment holds the body length at offset 8 and the next segment's offset at offset
        /// 12. The body follows the header, where the header read leaves the stream, and the method
        /// returns that next offset.
        /// </summary>
        private long WriteSegment(FileStream fs, BinaryReader reader, FileStream writer, long ptrToSegment)
        {
            byte[] outputBytes = null;
            byte[] segmentHeaderBytes = new byte[16];
            int segmentTextLength = 0;

            fs.Seek(ptrToSegment, SeekOrigin.Begin);
            GetBytes(fs, reader, ref segmentHeaderBytes, ptrToSegment, 16);
            
            segmentTextLength = GetInt32(segmentHeaderBytes, 8, 4);
            // A negative length, or one running past the end of the file, throws rather than
            // writing a short body.
            if (segmentTextLength < 0 || segmentTextLength > fs.Length - fs.Position)
            {
                throw new Exception("Error: Invalid segment length.");
            }
            outputBytes = reader.ReadBytes(segmentTextLength);

            writer.Write(outputBytes, 0, outputBytes.Length);

            int nextPtr = GetInt32(segmentHeaderBytes, 12, 4);

            outputBytes = null;
            segmentHeaderBytes = null;

            return nextPtr;
        }

        /// <summary>
        /// Same as the writing overload, but appends the body to message instead of writing it out.
        /// </summary>
        private long WriteSegment(FileStream fs, BinaryReader reader, long ptrToSegment, ref byte[] message)
        {
            byte[] outputBytes = null;
            byte[] segmentHeaderBytes = new byte[16];
            int segmentTextLength = 0;

            fs.Seek(ptrToSegment, SeekOrigin.Begin);
            GetBytes(fs, reader, ref segmentHeaderBytes, ptrToSegment, 16);

            segmentTextLength = GetInt32(segmentHeaderBytes, 8, 4);
            if (segmentTextLength < 0 || segmentTextLength > fs.Length - fs.Position)
            {
                throw new Exception("Error: Invalid segment length.");
            }
            outputBytes = reader.ReadBytes(segmentTextLength);

            // Grows message and copies the body onto its end, so a 100-byte message plus a 50-byte
            // body becomes 150 bytes with the new data at 100 to 149.
            Array.Resize(ref message, (message.Length + segmentTextLength));
            Array.Copy(outputBytes, 0, message, (message.Length - segmentTextLength), outputBytes.Length);

            long nextPtr = GetInt32(segmentHeaderBytes, 12, 4);

            outputBytes = null;
            segmentHeaderBytes = null;

            return nextPtr;
        }

        /// <summary>
        /// Array form: the body starts 16 bytes after ptrToSegment in sourceStream and is appended
        /// to messageArray at its previous length.
        /// </summary>
        private long WriteSegment(ref byte[] messageArray, long ptrToSegment)
        {
            byte[] segmentHeaderBytes = new byte[16];
            int segmentTextLength = 0;
            int startSegmentLength = 0;

            startSegmentLength = messageArray.Length;

            // copy bytes into segmentHeaderBytes
            Array.Copy(this.sourceStream, ptrToSegment, segmentHeaderBytes, 0, 16);

            // Get the segment length
            segmentTextLength = GetInt32(segmentHeaderBytes, 8, 4);
            // Rejects a negative length or a body ending past the array; a segment at 1000 with
            // length 600 needs at least 1616 bytes.
            if (segmentTextLength < 0 || ptrToSegment + 16 + segmentTextLength > this.sourceStream.Length)
            {
                throw new Exception("Error: Invalid segment length.");
            }

            Array.Resize(ref messageArray, (messageArray.Length + segmentTextLength));
            Array.Copy(this.sourceStream, ptrToSegment + 16, messageArray, startSegmentLength, segmentTextLength);
            
            long nextPtr = GetInt32(segmentHeaderBytes, 12, 4);
            segmentHeaderBytes = null;
            return nextPtr;
        }
        #endregion Private Methods
    }
}
