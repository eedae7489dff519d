/*
 * Splits an mbox text store into messages. Parse reads the stream in a single-byte code page, so
 * character positions equal byte offsets. Each line starting with "From " opens a new item, whose
 * Offset is the start of the following line and whose Length runs to the next marker line or to
 * the end of the stream. Parse is lazy, so ParseFile and ParseStream tag items with their source
 * as they arrive. Extraction seeks to an item's Offset, drops a "From " line if one sits there,
 * and returns the remaining bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace IxvaroMimeStoreExpander
{
    class MboxExpander : IxvaroMimeStoreExpanderBase
    {
        /// <summary>
        /// Lines read before the first "From " line; reaching this count with no message found ends
        /// Parse with no items.
        /// </summary>
        private const int MaxLinesOfPreamble = 100;

        #region Constructor
        public MboxExpander()
        {
            mimeExpanderType = IxvaroMimeStoreExpanderType.MboxExpander;
            sourceFile = string.Empty;
            fileEncoding = Encoding.GetEncoding(1252);
            Items = new MimeStoreItems();
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Writes the whole extracted message and always returns true; failures surface as
        /// exceptions.
        /// </summary>
        public override bool ExtractItemToFile(MimeStoreItem item, string outputFile)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (string.IsNullOrEmpty(sourceFile))
            {
                sourceFile = item.MimeStoreFile;
            }

            byte[] messageBytes = ExtractItemToStream(item);

            File.WriteAllBytes(outputFile, messageBytes);

            return true;
        }
        /// <summary>
        /// Reads item.Length bytes from item.Offset. If those bytes begin with a "From " line, that
        /// line and its line ending are dropped and the length shrinks to match, so a 120-byte item
        /// starting "From x\r\n" yields 112 bytes.
        /// </summary>
        public override byte[] ExtractItemToStream(MimeStoreItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            sourceStream = sourceStream ?? item.MimeSourceArray;

            // Skip a leading "From " marker line if one is found at the item's offset,
            // including its CR/LF line ending.
            int offset = 0;

            int length = item.Length;

            using (Stream stream = GetSourceStream(item))
            {
                stream.Seek(item.Offset, SeekOrigin.Begin);
                
                var peekBuf = new byte[5];
                var chars = Encoding.GetEncoding(1252).GetBytes("From ");
                stream.Read(peekBuf, 0, 5);

                // offset counts bytes consumed from the item's start: 5 for the marker, then one
                // per byte up to and including the LF.
                if (peekBuf.SequenceEqual(chars))
                {
                    offset = 5;

                    var crFound = false;

                    while (offset < length)
                    {
                        var ch = stream.ReadByte();
                        offset++;

                        if (ch == 10)
                        {
                            break;
                        }

                        // A CR followed by anything other than LF ends the line there, and offset
                        // is stepped back so the byte after the CR is not counted.
                        if (ch == 13)
                        {
                            crFound = true;
                        }
                        else if (crFound)
                        {
                            offset--;
                            break;
                        }
                    }

                    // The marker line is taken out of the length and offset is reset, so the read
                    // below fills the array from index 0.
                    length -= offset;
                    offset = 0;
                }
                else
                {
                    // Did not find From marker. Return to original position.
                    stream.Seek(-5, SeekOrigin.Current);
                }

                var messageBytes = new byte[length];
                stream.Read(messageBytes, offset, length);

                return messageBytes;
            }
        }

        /// <summary>
        /// A file name on the item wins over its byte array; the array is wrapped read-only by the
        /// MemoryStream.
        /// </summary>
        static Stream GetSourceStream(MimeStoreItem item)
        {
            if (!string.IsNullOrEmpty(item.MimeStoreFile))
            {
                if (!File.Exists(item.MimeStoreFile))
                {
                    throw new FileNotFoundException("File [" + item.MimeStoreFile + "] does not exist.");
                }

                return File.OpenRead(item.MimeStoreFile);
            }

            if (item.MimeSourceArray != null)
            {
                return new MemoryStream(item.MimeSourceArray, writable: false);
            }

            throw new InvalidOperationException("Invalid or missing MIME source");
        }

        public override bool IsValidStoreFile(string srcFilePath)
        {
            using (var stream = File.OpenRead(srcFilePath))
            {
                return IsValidStore(stream);
            }
        }

        public override bool IsValidStoreStream(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes, writable: false))
            {
                return IsValidStore(stream);
            }
        }

        /// <summary>
        /// Take(2) stops the lazy Parse as soon as a second item is produced, so a large file need
        /// not be read to its end.
        /// </summary>
        public static bool IsValidStore(Stream stream)
        {
            // An Mbox file must contain at least two messages, otherwise we'll treat it as a regular
            // text file.
            return Parse(stream).Take(2).Count() >= 2;
        }

        /// <summary>
        /// Each item is tagged with the path so later extraction can reopen the file.
        /// </summary>
        protected override void ParseFile()
        {
            using (var stream = File.OpenRead(sourceFile))
            {
                foreach (var item in Parse(stream))
                {
                    item.MimeStoreFile = sourceFile;
                    Items.Add(item);
                }
            }
        }

        protected override void ParseStream()
        {
            using (var stream = new MemoryStream(sourceStream, writable: false))
            {
                foreach (var item in Parse(stream))
                {
                    item.MimeSourceArray = sourceStream;
                    Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Start offset of a line and its first characters, at most five, which is enough to test
        /// for the "From " marker.
        /// </summary>
        private struct LineRecord
        {
            public readonly long Offset;
            public readonly string Prefix;

            public LineRecord(long offset, string prefix)
            {
                Offset = offset;
                Prefix = prefix;
            }
        }

        /// <summary>
        /// Splits characters into lines ending at LF or at a CR not followed by LF, so CRLF ends
        /// one line at its LF. For "From a\r\nX" the first record is offset 0 with prefix "From "
        /// and the second is offset 8 with prefix "X". A final line without a terminator is still
        /// returned.
        /// </summary>
        private static IEnumerable<LineRecord> EnumerateLines(TextReader reader)
        {
            var lineBuilder = new StringBuilder();

            var curIndex = 0L;
            var lineOffset = 0L;

            int c;

            while ((c = reader.Read()) >= 0)
            {
                var ch = (char)c;

                if (lineBuilder.Length < 5)
                {
                    lineBuilder.Append(ch);
                }

                if (ch == '\n' || (ch == '\r' && reader.Peek() != '\n'))
                {
                    yield return new LineRecord(lineOffset, lineBuilder.ToString());
                    lineBuilder.Clear();
                    lineOffset = curIndex + 1;
                }

                curIndex++;
            }

            if (lineBuilder.Length > 0)
            {
                yield return new LineRecord(lineOffset, lineBuilder.ToString());
            }
        }

        /// <summary>
        /// Passes items through unchanged while running Application.DoEvents at most once per
        /// interval milliseconds, keeping the UI responsive during a long scan.
        /// </summary>
        private static IEnumerable<T> DoEventsWhileEnumerating<T>(IEnumerable<T> input, int interval)
        {
            var lastEventPump = DateTime.Now;

            foreach (var item in input)
            {
                if ((DateTime.Now - lastEventPump).TotalMilliseconds >= interval)
                {
                    Application.DoEvents();
                    lastEventPump = DateTime.Now;
                }

                yield return item;
            }
        }

        /// <summary>
        /// Lazily yields one numbered item per "From " line, starting at 1. The marker line itself
        /// is excluded from each item, because Offset is taken from the line after it.
        /// </summary>
        public static IEnumerable<MimeStoreItem> Parse(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                MimeStoreItem item = null;
                var itemCount = 0;
                var lineCount = 0;

                foreach (var rec in DoEventsWhileEnumerating(EnumerateLines(reader), interval: 50))
                {
                    lineCount++;

                    if (rec.Prefix.Equals("From ", StringComparison.Ordinal))
                    {
                        if (item != null)
                        {
                            // Calculate the exact message length.
                            item.Length = (int)(rec.Offset - item.Offset);
                            yield return item;
                        }

                        // Offset stays -1 until the next non-marker line supplies it.
                        item = new MimeStoreItem(-1, -1, ++itemCount);
                    }
                    else
                    {
                        if (item != null && item.Offset == -1)
                            item.Offset = rec.Offset;

                        // If we didn't find an Mbox header within the first 100 lines, assume this is a regular text file that has been forcibly passed.
                        if (lineCount >= MaxLinesOfPreamble && itemCount < 1)
                            break;
                    }
                }

                // The last message ends at the end of the stream.
                if (item != null)
                {
                    // Calculate the exact message length.
                    item.Length = (int)(stream.Length - item.Offset);
                    yield return item;
                }
            }
        }
        #endregion Public Methods
    }
}
