/*
 * Shared state and driver for the store expanders: a subclass supplies parsing and extraction,
 * while this class holds the source path or byte array, the Items list that parsing fills, and a
 * guessed text encoding. ParseFile(string) and ParseStream(byte[]) store their source and run the
 * subclass's parse on another thread through an asynchronous delegate call. They keep pumping
 * Windows Forms messages with DoEvents until it finishes, after which EndInvoke rethrows any
 * exception from the parse. Both return MessageCount, the size of Items, which is not cleared
 * first, so items from earlier parses still count.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;



namespace IxvaroMimeStoreExpander
{
    [ComVisible(false)]
    public abstract class IxvaroMimeStoreExpanderBase : IMimeStoreExpander, IDisposable
    {
        #region Protected Members

        protected string sourceFile;
        protected byte[] sourceStream;
        protected IxvaroMimeStoreExpanderType mimeExpanderType;
        /// <summary>
        /// Public field filled by the subclass parsers and set to null by Dispose.
        /// </summary>
        public MimeStoreItems Items;
        protected Encoding fileEncoding;

        #endregion Protected Members

        #region Abstract methods
        public abstract bool ExtractItemToFile(MimeStoreItem item, string outputFile);
        public abstract byte[] ExtractItemToStream(MimeStoreItem item);
        public abstract bool IsValidStoreFile(string srcFilePath);
        public abstract bool IsValidStoreStream(byte[] bytes);
        protected abstract void ParseFile();
        protected abstract void ParseStream();
        #endregion Abstract methods

        #region Properties

        /// <summary>
        /// Returns 0 instead of failing once Dispose has cleared Items.
        /// </summary>
        public int MessageCount
        {
            get
            {
                if (Items != null)
                {
                    return Items.Count;
                }
                return 0;
            }
        }

        public string SourceFile
        {
            get
            {
                return sourceFile;
            }
            // Setting the path opens the file to sniff its encoding, so the file must already
            // exist and be readable; ParseFile(string) assigns the field directly and skips this
            // step.
            set
            {
                sourceFile = value;
                fileEncoding = GetFileEncoding(value);
            }
        }

        public IxvaroMimeStoreExpanderType MimeExpanderType
        {
            get { return mimeExpanderType; }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Recreates an empty list if Dispose cleared it.
        /// </summary>
        public MimeStoreItems GetItems()
        {
            if (this.Items == null)
            {
                Items = new MimeStoreItems();
            }
            return Items;
        }

        public virtual int ParseFile(string file)
        {
            this.sourceFile = file;
            var task = new ParseEmlWorker(ParseFile);
            var result = task.BeginInvoke(null, null);
            while (!result.IsCompleted)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            // EndInvoke is called only after completion so that exceptions from the parse surface
            // here; the wait handle is closed afterwards.
            task.EndInvoke(result);
            result.AsyncWaitHandle.Close();

            return MessageCount;
        }

        public virtual int ParseStream(byte[] bytes)
        {
            this.sourceStream = bytes;
            var task = new ParseEmlWorker(ParseStream);
            var result = task.BeginInvoke(null, null);
            while (!result.IsCompleted)
            {
                System.Windows.Forms.Application.DoEvents();
            }
            task.EndInvoke(result);
            result.AsyncWaitHandle.Close();
            
            return MessageCount;
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Appends a backslash only when the path lacks one, so "dir" becomes "dir\" and "dir\" is
        /// returned unchanged.
        /// </summary>
        protected string AddBackslash(string dirPath)
        {
            string retVal = string.Empty;
            if (!dirPath.EndsWith(@"\"))
            {
                retVal = dirPath + @"\";
            }
            else
            {
                retVal = dirPath;
            }
            return retVal;
        }

        protected void CreateDirectory(string dirPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(dirPath);
            if (!dInfo.Exists)
            {
                dInfo.Create();
            }
        }

        protected void CreateDirectoryFromFile(string filePath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(Path.GetDirectoryName(filePath));
            if (!dInfo.Exists)
            {
                dInfo.Create();
            }
        }
        #endregion Protected methods

        #region Virtual methods

        private delegate void ParseEmlWorker();

        #region IDispose members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Leaves the expander reusable: sourceFile empty, encoding back to code page 1252, and
        /// Items null, which MessageCount and GetItems both tolerate.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && (this.Items != null))
            {
                this.Items.Clear();
            }

            this.sourceFile = string.Empty;
            this.fileEncoding = Encoding.GetEncoding(1252);
            this.Items = null;
        }
        #endregion IDispose members

        #endregion Virtual methods


        /// <summary>
        /// Reads up to the first five bytes; a shorter file leaves zeros in the rest of the buffer
        /// before the marker checks.
        /// </summary>
        protected Encoding GetFileEncoding(string srcFile)
        {
            byte[] buffer = new byte[5];

            using (FileStream fs = new FileStream(srcFile, FileMode.Open, FileAccess.Read))
            {
                fs.Read(buffer, 0, 5);
                return this.GetEncoding(buffer);
            }
        }

        /// <summary>
        /// The array must hold at least five bytes or Array.Copy throws.
        /// </summary>
        protected Encoding GetByteArrayEncoding(byte[] sourceStream)
        {
            byte[] buffer = new byte[5];
            Array.Copy(sourceStream, 0, buffer, 0, 5);
            return this.GetEncoding(buffer);
        }

        /// <summary>
        /// Maps a leading byte-order mark to its encoding, testing the forms in order and falling
        /// back to code page 1252 when none matches.
        /// </summary>
        protected Encoding GetEncoding(byte[] buffer)
        {
            Encoding enc = Encoding.GetEncoding(1252);

            if (buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
            {
                enc = Encoding.UTF8;
            }
            else if (buffer[0] == 0xFF && buffer[1] == 0xFE)
            {
                enc = Encoding.Unicode;
            }
            else if (buffer[0] == 0 && buffer[1] == 0 && buffer[2] == 0xfe && buffer[3] == 0xff)
            {
                enc = Encoding.UTF32;
            }
            else if (buffer[0] == 0x2b && buffer[1] == 0x2f && buffer[2] == 0x76)
            {
                enc = Encoding.UTF7;
            }
            else if (buffer[0] == 0xfe && buffer[1] == 0xff && buffer[2] == 0)
            {
                enc = Encoding.BigEndianUnicode;
            }

            return enc;
        }
    }
}
