/*
 * Tests data for the Mbox category through MboxHelper, checking a supplied buffer in memory or
 * else the named file. Short-input and over-long-path errors become false.
 */
using VELMELIA.Logging;
using IXVARO.FileIdentification.Verifiers.FormatHelpers;
using System;
using System.IO;

namespace IXVARO.FileIdentification.Verifiers
{
    internal class MbxVerifier : IFileTypeVerifier
    {
        /// <summary>
        /// A buffer must be longer than this: a 5-byte buffer is rejected without parsing, and a
        /// 6-byte buffer goes on to the helper.
        /// </summary>
        private const int MinBufferBytes = 5;

        public FileCategory AssociatedCategory => FileCategory.Mbox;

        public bool Verify(string fileName, byte[] buffer = null)
        {
            try
            {
                if (buffer != null)
                {
                    return buffer.Length > MinBufferBytes &&
                           MboxHelper.IsValidStoreStream(buffer);
                }
                return MboxHelper.IsValidStoreFile(fileName);
            }
            catch (PathTooLongException)
            {
                return false;
            }
            catch (ArgumentException ae)
            {
                // Only an ArgumentException whose message starts with this text, compared ignoring
                // case, counts as too-short input. Any other is logged with the file name and
                // rethrown by the bare throw, which keeps its stack trace.
                if (ae.Message.StartsWith("Source array was not long enough.", StringComparison.OrdinalIgnoreCase))
                    return false;
                Log.Warning("Error verifying mbx file " + fileName + ": " + ae);
                throw;
            }
        }
    }
}
