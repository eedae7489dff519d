using System;
using System.IO;
using System.Linq;

namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    /// <summary>
    /// http://inbox.com/support/index.jsp?topicName=dbx_folders
    /// </summary>
    static class DbxHelper
    {
        #region Constants
        private const byte MESSAGE_FILE_MARKER_BYTE = 0xC5;
        private const int OFFSET_FILE_TYPE = 0x00000004;
        #endregion

        #region Methods
        /// <summary>
        /// Test if the file is a valid store file.
        /// </summary>
        /// <param name="srcFilePath">file path</param>
        /// <returns>true, if valid store; false otherwise</returns>
        public static bool IsValidStoreFile(string srcFilePath)
        {
            // The type marker is a single byte at offset 4; a file shorter than five bytes yields
            // an empty read and is rejected.
            byte[] fileType = null;

            // Read the file according to the header specifications
            using (FileStream readFile = File.OpenRead(srcFilePath))
            {
                using (BinaryReader reader = new BinaryReader(readFile))
                {
                    // Get the file type
                    GetBytes(readFile, reader, ref fileType, OFFSET_FILE_TYPE, 1);
                    // ReadBytes returns fewer bytes at end of file rather than throwing, so the
                    // length must be checked before indexing.
                    if (fileType.Length != 1)
                    {
                        return false;
                    }
                    else
                    {
                        if (!GetFileType(fileType, 0))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Test if byte stream is a valid store file.
        /// </summary>
        /// <param name="bytes">byte stream</param>
        /// <returns>true, if valid store; false otherwise</returns>
        public static bool IsValidStoreStream(byte[] bytes)
        {
            byte[] buffer = new byte[1];

            // Needs at least five bytes so the byte at offset 4 exists.
            if (bytes.Length < OFFSET_FILE_TYPE + 1)
            {
                return false;
            }

            Array.Copy(bytes, OFFSET_FILE_TYPE, buffer, 0, 1);
            if (!GetFileType(buffer, 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Common function to get bytes from source database file.
        /// </summary>
        /// <param name="fs">FileStream</param>
        /// <param name="r">BinaryReader</param>
        /// <param name="buffer">stream buffer</param>
        /// <param name="start">start index to the stream</param>
        /// <param name="length">number of bytes to read</param>
        private static void GetBytes(FileStream fs, BinaryReader r, ref byte[] buffer, long start, int length)
        {
            // Seeking before reading makes the result independent of where the stream was left.
            fs.Seek(start, SeekOrigin.Begin);
            buffer = r.ReadBytes(length);
        }

        /// <summary>
        /// Test if the file is a message file by checking the marker byte.
        /// </summary>
        /// <param name="marker">byte array which contains the message file marker</param>
        /// <param name="pos">Offset to the marker</param>
        /// <returns>true, if the marker indicates a message file; false otherwise</returns>
        private static bool GetFileType(byte[] marker, int pos)
        {
            return (marker[pos] == MESSAGE_FILE_MARKER_BYTE);
        }
        #endregion
    }
}
