using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda
{
    /// <summary>
    /// An exception thrown containing a Win32 error code that was received when crawling some file.
    /// </summary>
    [Serializable]
    public class Win32CrawlException : Exception
    {
        /// <summary>
        /// A missing message becomes an empty string rather than the base default.
        /// </summary>
        public Win32CrawlException(string filename, int win32ErrorCode)
            : this(filename, win32ErrorCode, string.Empty)
        { }
        public Win32CrawlException(string filename, int win32ErrorCode, string message)
            : this(filename, win32ErrorCode, message, null)
        { }
        public Win32CrawlException(string filename, int win32ErrorCode, string message, Exception inner)
            : base(message, inner)
        {
            // A null filename is stored as empty so readers need no null check.
            Filename = filename ?? string.Empty;
            Win32ErrorCode = win32ErrorCode;
        }

        /// <summary>
        /// Filename and Win32ErrorCode are not written to or read from SerializationInfo, so they
        /// are lost across serialization.
        /// </summary>
        protected Win32CrawlException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        /// <summary>
        /// The name of the file that was not read.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// The Win32 error code received while crawling the file.
        /// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/ms681381(v=vs.85).aspx"/>
        /// </summary>
        public int Win32ErrorCode { get; set; }
    }
}
