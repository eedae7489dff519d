using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    /// <summary>
    /// http://bytes.com/topic/python/answers/57166-mbox-file-lack-message-separators
    /// </summary>
    static class MboxHelper
    {
        #region Consts
        private const int MaxLinesOfPreamble = 100;
        #endregion

        #region Methods
        /// <summary>
        /// Test if the file is a valid store file.
        /// </summary>
        /// <param name="srcFilePath">file path</param>
        /// <returns>true, if valid store; false otherwise</returns>
        public static bool IsValidStoreFile(string srcFilePath)
        {
            using (FileStream readFile = File.OpenRead(srcFilePath))
            {
                return IsValidStore(readFile);
            }
        }

        /// <summary>
        /// Test if a byte array contains valid mbox contents.
        /// </summary>
        /// <param name="bytes">input array</param>
        /// <returns>true if input contains a valid store, false otherwise</returns>
        public static bool IsValidStoreStream(byte[] bytes)
        {
            using (MemoryStream memStream = new MemoryStream(bytes, false))
            {
                return IsValidStore(memStream);
            }
        }

        /// <summary>
        /// Test if stream contains valid mbox contents.
        /// </summary>
        /// <param name="stream">Input stream</param>
        /// <returns>true if stream contains a valid store, false otherwise</returns>
        public static bool IsValidStore(Stream stream)
        {
            // At least two "From " separated messages are needed; a single message is not treated
            // as a store. Take(2) stops parsing after the second message.
            return Parse(stream).Take(2).Count() >= 2;
        }

        #region Helper Methods

        /// <summary>
        /// Enumerate the non-empty lines in a text reader.
        /// </summary>
        /// <param name="reader">Input text reader</param>
        /// <returns>An enumerable collection of <see cref="LineRecord"></see> entries.</returns>
        private static IEnumerable<LineRecord> EnumerateLines(TextReader reader)
        {
            StringBuilder lineBuilder = new StringBuilder();
            long curIndex = 0;
            int cur;
            long curLineOffset = 0;
            while ((cur = reader.Read()) >= 0)
            {
                char curChar = (char)cur;
                // Only the first five characters are kept, which is enough to compare with "From "
                // and keeps memory flat on long lines.
                if (lineBuilder.Length < 5)
                {
                    lineBuilder.Append(curChar);
                }
                // CR LF ends a line once, at the LF; a lone CR or a lone LF also ends a line.
                if (curChar == '\n' || curChar == '\r' && reader.Peek() != '\n')
                {
                    yield return new LineRecord(curLineOffset, lineBuilder.ToString());
                    lineBuilder.Clear();
                    // Offsets count characters, which match byte offsets under code page 1252
                    // since it is one byte per character.
                    curLineOffset = curIndex + 1;
                }
                curIndex++;
            }
            if (lineBuilder.Length > 0)
            {
                yield return new LineRecord(curLineOffset, lineBuilder.ToString());
            }
        }

        /// <summary>
        /// Enumerate the mbox messageds within a stream.
        /// </summary>
        /// <param name="stream">Input stream</param>
        /// <returns>An enumerable collection of <see cref="MimeStoreItem"></see> elements</returns>
        private static IEnumerable<MimeStoreItem> Parse(Stream stream)
        {
            // Code page 1252 maps every byte to one character, so arbitrary binary input decodes
            // without errors.
            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                MimeStoreItem item = null;
                int itemCount = 0;
                int lineCount = 0;

                foreach (LineRecord lineRecord in EnumerateLines(reader))
                {
                    lineCount++;

                    // Check for the beginning of an mbox message and end the previous message if present.
                    if (lineRecord.Prefix.Equals("From ", StringComparison.Ordinal))
                    {
                        if (item != null)
                        {
                            // End previous record
                            item.Length = (int)(lineRecord.Offset - item.Offset);
                            yield return item;
                        }

                        // Create the next store record
                        item = new MimeStoreItem(-1, -1, ++itemCount);
                    }
                    else if (item != null && item.Offset == -1)
                    {
                        // The message offset is the line after the "From " separator, so Length
                        // excludes the separator line.
                        item.Offset = lineRecord.Offset;
                    }

                    // Gives up when no separator appears in the first 100 lines, so large non-mbox
                    // files are not scanned to the end.
                    if (lineCount >= MaxLinesOfPreamble && itemCount < 1)
                    {
                        yield break;
                    }
                }

                if (item != null)
                {
                    // Last record fills the remainder of the store.
                    item.Length = (int)(stream.Length - item.Offset);
                    yield return item;
                }
            }
        }
        #endregion

        #region LineRecord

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
        #endregion

        #endregion
    }
}
