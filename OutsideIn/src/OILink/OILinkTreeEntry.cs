using OILink;
using System;

namespace OILink
{

    public class OILinkTreeEntry : OutsideInArchiveEntry
    {

        private readonly string path;
        private readonly bool folder;
        private readonly DateTime datetime;
        private readonly uint size;
        private readonly int index;

        /// <summary>
        /// The time argument is a packed DOS-style timestamp, decoded low bits first: 5 bits of
        /// seconds/2, 6 of minutes, 5 of hours, 5 of day, 4 of month, 7 of years since 1980.
        /// </summary>
        private OILinkTreeEntry(string path, bool folder, uint size, uint time, int index)
        {

            this.path = path;
            this.folder = folder;
            this.size = size;
            this.index = index;

            // Only even seconds can be stored; a field value of 29 gives 58 seconds.
            int seconds = ((int)time & 0x1f) * 2;
            time = time >> 5;

            int minutes = (int)time & 0x3f;
            time = time >> 6;

            int hours = (int)time & 0x1f;
            time = time >> 5;

            int day = (int)time & 0x1f;
            time = time >> 5;

            int month = (int)time & 0x0f;
            time = time >> 4;

            // A year field of 44 gives 2024; the largest field value, 127, gives 2107.
            int year = ((int)time & 0x7f) + 1980;

            // Throws ArgumentOutOfRangeException for an invalid packed value, such as a zero day
            // or month, so an all-zero timestamp cannot be used to build an entry.
            datetime = new DateTime(year, month, day, hours, minutes, seconds);
        }

        /**
         * Returns the path by which the referenced file can be retrieved.
         * 
         * @return the path to the referenced file in the archive
         */
        public string getPath()
        {
            return path;
        }

        /**
         * Answers whether the entry refers to a folder within the archive.
         * 
         * @return true if the entry refers to a folder; false otherwise
         */
        public bool isFolder()
        {
            return folder;
        }

        /**
         * Returns the last modified date and time of the entry.
         * 
         * @return the modified date and time of the entry
         * 
         */
        public DateTime getDateTime()
        {
            return datetime;
        }

        /**
         * If the entry refers to a file, the file size is reported, else 0 is
         * returned.
         * 
         * @return size of the file in bytes, 0 for folders
         */
        public uint getSize()
        {
            return size;
        }

        /**
         * Returns the index of the child in the archive file.
         * 
         * @return index number
         */
        public int getIndex()
        {
            return index;
        }

        public string toString()
        {
            // Java-style name; it neither overrides nor is called by Object.ToString.
            return path + " folder:" + folder + " size:" + size + " datetime:" + datetime + " index:" + index;
        }
    }
}
