namespace IXVARO.FileIdentification.Verifiers.FormatHelpers
{
    /// <summary>
    /// A representation of a MIME message within an mbox archive.
    /// </summary>
    public class MimeStoreItem
    {
        /// <summary>
        /// Only this constructor sets MimeStoreFile to an empty string; the others leave it null
        /// unless a store file is passed.
        /// </summary>
        public MimeStoreItem()
        {
            Length = 0;
            MimeStoreFile = string.Empty;
            _offset = 0;
            MessageIndex = -1;
            MimeSourceArray = null;
        }

        /// <summary>
        /// Create a store item with a given offset and length.
        /// </summary>
        /// <param name="offset">Byte location in the mbox archive.</param>
        /// <param name="length">Length of the mime message in the mbox archie.</param>
        public MimeStoreItem(long offset, int length)
        {
            Length = length;
            _offset = offset;
            MessageIndex = -1;
        }

        /// <summary>
        /// Create a store item with a given offset, length, and index.
        /// </summary>
        /// <param name="offset">Byte location in the mbox archive.</param>
        /// <param name="length">Length of the mime message in the mbox archive.</param>
        /// <param name="index"> Index of this message inside the pst</param>
        public MimeStoreItem(long offset, int length, int index)
        {
            Length = length;
            _offset = offset;
            MessageIndex = index;
        }

        /// <summary>
        /// Create a store item within a specified store file at a given offset and length.
        /// </summary>
        /// <param name="storeFile">Mbox store file.</param>
        /// <param name="offset">Byte location in the mbox archive.</param>
        /// <param name="length">Length of the MIME message in the mbox archive.</param>
        public MimeStoreItem(string storeFile, long offset, int length)
        {
            Length = length;
            MimeStoreFile = storeFile;
            _offset = offset;
            MessageIndex = -1;
        }

        /// <summary>
        /// Create a store item within a specified mbox store file with a given offset, length, and index.
        /// </summary>
        /// <param name="storeFile">Mbox store file.</param>
        /// <param name="offset">Byte location in the mbox archive.</param>
        /// <param name="length">Length of the MIME message in the mbox archive.</param>
        /// <param name="index"> Index of this message inside the pst</param> 
        public MimeStoreItem(string storeFile, long offset, int length, int index)
        {
            Length = length;
            MimeStoreFile = storeFile;
            _offset = offset;
            MessageIndex = index;
        }

        /// <summary>
        /// Create a store item within a specified mbox store file with a given offset, length, and index.
        /// </summary>
        /// <param name="storeFile">Mbox store file.</param>
        /// <param name="offset">Byte location in the mbox archive.</param>
        /// <param name="length">Length of the MIME message in the mbox archive.</param>
        /// <param name="index"> Index of this message inside the pst</param>
        /// <param name="sourceFileArray"> Array of bytes from source file </param>
        public MimeStoreItem(string storeFile, long offset, int length, int index, byte[] sourceFileArray)
        {
            Length = length;
            MimeStoreFile = storeFile;
            _offset = offset;
            MessageIndex = index;
            MimeSourceArray = sourceFileArray;
        }


        #region Public properties

        /// <summary>
        /// Offset in bytes to MIME message record.
        /// </summary>
        private long _offset;
        /// <summary>
        /// This is the length of the MIME message field.
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// This is the file containing the MIME store item.
        /// </summary>
        public string MimeStoreFile { get; set; }
        
        /// <summary>
        /// The offset of the MIME message within the mbox archive.
        /// </summary>
        public long Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// The offset of the MIME message as a double.
        /// </summary>
        public double OffsetDouble
        {
            get
            {
                return _offset;
            }
            // Setting truncates toward zero, so 12.9 stores 12.
            set
            {
                _offset = (long)value;
            }
        }

        /// <summary>
        /// Index of this message in a PST.
        /// </summary>
        public int MessageIndex { get; set; }

        public byte[] MimeSourceArray { get; set; }

        #endregion
    }
}
