using System;

namespace Norbenor.Transfer
{

    /// <summary>
    /// As the session executes, it accumulates various statistics based on the communication
    /// between the middleware and ascp.  Callers can query these live statistics by using 
    /// the API below.  
    /// </summary>
    public class FileStats
    {

        //File size on disk
        public long contiguousBytes = 0;

        //Error code, if applicable
        public int errCode = 0;

        /// <summary>
        /// Full size of the source file in bytes.
        /// </summary>
        public long sizeBytes = 0;

        //State of the file
        public FileState state = FileState.Pending;

        //Size of file written to disk at the destination
        public long writtenBytes = 0;

        public String errDescription = "";

        //Same as sourcePath, but just the filename
        public String name = "";

        /// <summary>
        /// Byte range of the file to transfer; 0 to 0 is what the whole-file addSource passes.
        /// </summary>
        public long startByte = 0;
        public long endByte = 0;
        
        public String fileChecksumType = "";
        public String fileChecksum = "";

        //Make a copy of this file stats object
        internal FileStats Clone()
        {
            // Shallow copy is enough because every field is a value type or an immutable string.
            var clone = (MemberwiseClone() as FileStats);

            return clone;
        }
    }
}
