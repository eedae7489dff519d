/*
 * Base for PST expanders. It marks them as able to resume from a start offset, detects whether a
 * store uses the ANSI format and keeps performance counters used only in debug builds. Calls to
 * the Conditional("DEBUG") methods are dropped unless DEBUG is defined, so release behaviour must
 * not depend on them.
 */
using System;
using VELMELIA.GenUtils.Windows;
using System.Diagnostics;
using System.IO;

namespace IXVARO.Dps.Mail.Outlook
{
    public abstract class PstExpander : ExtractableNativesExpanderBase
    {
        
        PerfCounter _perfCounter;

        protected PstExpander(ExpanderBase parentLister) : base(parentLister)
        {
            this.SupportsStartAtOffset = true;
        }
        protected PstExpander()
        {
            this.SupportsStartAtOffset = true;
        }


        public override Expanders ExpanderType { get { return Expanders.PstExpander; } }
 
        public bool IsAnsi { get; set; }

        protected string ExpandSinglePstFileName { get; set; }

        protected string PstOpenFailureMessage => $"Failed to open PST ({ExpanderType})";


        [Conditional("DEBUG")]
        protected void FinalizePerfCounter()
        {
        }

        [Conditional("DEBUG")]
        protected void IncrementPerfCounter(Int64 cacheSize)
        {
            _perfCounter.RunningCacheSize += cacheSize;
            _perfCounter.Samplings++;
        }

        [Conditional("DEBUG")]
        protected void InitializePerfCounter(DpsDocument doc)
        {
            this._perfCounter.Started = DateTime.Now;
            this._perfCounter.InputFilename = doc.WorkingFile;
            this._perfCounter.InputFileSize = doc.Size;
        }

        /// <summary>
        /// Reads the single byte at offset 10 of the store header. A value of 14 sets IsAnsi. Any
        /// other value, an end of stream (ReadByte returns -1), or a failure to open or read leaves
        /// it false.
        /// </summary>
        protected void SetStoreFormat(string pstFilePath, byte[] pstBuffer = null)
        {
            // Sets IsAnsi from the store's version byte; false when it cannot be read.
            try
            {
                // Read enough of the outlook store to determine the version.
                const int wVerOffset = 10;

                using (Stream io = pstFilePath.OpenRead(pstBuffer))
                {
                    io.Position = wVerOffset;
                    int pstFileVersion = io.ReadByte();
                    IsAnsi = pstFileVersion == 14;
                }
            }
            catch
            {
                IsAnsi = false;
            }
        }


        /// <summary>
        /// Held in a plain field rather than a property, so IncrementPerfCounter updates the field
        /// in place instead of changing a copy.
        /// </summary>
        protected struct PerfCounter
        {
            public string InputFilename { get; set; }
            public Int64 InputFileSize { get; set; }
            public Int64 RunningCacheSize { get; set; }
            public Int64 Samplings { get; set; }
            public DateTime Started { get; set; }
        }
    }
}
