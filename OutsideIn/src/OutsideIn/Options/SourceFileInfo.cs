using System;
using System.Collections.Generic;

using OutsideIn.Annotations;
using OILink.API;

namespace OutsideIn.Options
{
	/// <summary>
	/// Keeps track of temporary options inside ExporterOpts options structures that need to
	/// be cached.
	/// </summary>
	internal class SourceFileInfo {

        /// <summary>
        /// Zero means no pulse timeout; ThreadMonitorInfo treats a pulse timeout of zero as
        /// disabled.
        /// </summary>
        public const int DEFAULT_PULSE_TIMEOUT = 0;
        public const int MIN_PULSE_TIMEOUT     = 5000;
        /// <summary>
        /// 300000 ms is five minutes; new instances start with this as ExportTimeout.
        /// </summary>
        public const int DEFAULT_PROCESS_TIMEOUT = 300000; //5 min
        public const int MIN_PROCESS_TIMEOUT = 60000;
        public const int DEFAULT_IDENTIFY_TIMEOUT = 10000;
        public const int MIN_IDENTIFY_TIMEOUT = 10000;
        public const int OILINK_DEFAULT_RESET_THRESHOLD = 200;

        //Cache is currently only used for the ImageFilterOpts structure, but could be moved to
        //ExporterOpts as well.
        public Dictionary<Options, object> m_optionsCache = new Dictionary<Options, object>();
		public System.IO.FileInfo m_srcFile = null;
		public global::OutsideIn.Common.Interface.IBasicIO m_srcStream = null;
		public global::OutsideIn.Common.Interface.IOIMemMapFile m_srcMemMapFile = null;
		public SpecialOptionsValue m_SpecialOptionsSetFlag = SpecialOptionsValue.None;
		public OILinkCallbackHandler m_callback = null;
		public bool m_bOpenForNonSequentialAccess = false;
		public String m_notesidfile = null;

        //Cached opaque options (that Exporter.cs doesn't look at, but we need to cache them across function calls).
        public ExporterOptions exporterOpts = new ExporterOptions() { ExportTimeout = DEFAULT_PROCESS_TIMEOUT,
                                                                      CreateMetricFiles = false, 
                                                                      SourceFormat = null,
                                                                      IdentifyTimeout = DEFAULT_IDENTIFY_TIMEOUT,
                                                                      PulseTimeout = DEFAULT_PULSE_TIMEOUT,
                                                                      CreatePasswordFile = false,
                                                                      LimitOutput = false};
        public List<OILink.API.IStampImage> m_stampimages = null;
        public List<RedactAnnotation> m_Redactions = null;
        public List<IHighlightData> m_highlights = new List<IHighlightData>();
        public List<String> m_HilitesJsonDataList = null;

		//Keeping track of the type of data store in m_srcFile or m_srcStream
        public IO_FILETYPE m_srcFileType;

		public SourceFileInfo() {
		}

		/// <summary>
		/// Toggles, Passwords, AllowedUrls and KVPairslist get new collections, so later edits on
		/// either instance do not reach the other. Toggles is left as it was when the source has
		/// none.
		/// </summary>
		private void InheritExporterOptions(SourceFileInfo info) {
			//Copy of structs is done so that any changes do not affect the original
			this.exporterOpts.ExportTimeout = info.exporterOpts.ExportTimeout;
            this.exporterOpts.CreateMetricFiles = info.exporterOpts.CreateMetricFiles;
			this.exporterOpts.SourceFormat = info.exporterOpts.SourceFormat;
		    this.exporterOpts.IdentifyTimeout = info.exporterOpts.IdentifyTimeout;
		    this.exporterOpts.PulseTimeout = info.exporterOpts.PulseTimeout;
			this.exporterOpts.ConversionId = info.exporterOpts.ConversionId;
			this.exporterOpts.ApplicationName = info.exporterOpts.ApplicationName;
			this.exporterOpts.GenerateOutputHashMetric = info.exporterOpts.GenerateOutputHashMetric;
			this.exporterOpts.CreatePasswordFile = info.exporterOpts.CreatePasswordFile;
			this.exporterOpts.LimitOutput = info.exporterOpts.LimitOutput;
			if (info.exporterOpts.Toggles != null) {
				this.exporterOpts.Toggles = new Dictionary<String, bool>(info.exporterOpts.Toggles);
			}
			// A null Passwords list is copied as null, not as an empty list, so "not requested"
			// stays apart from "requested but empty".
			if (info.exporterOpts.Passwords == null) {
				//passwords is actually a value, not a reference type, so need to set to null
				//if null, meaning they didn't subscribe to receiving the passwords for the output zip file
				this.exporterOpts.Passwords = null;
			} else {
				this.exporterOpts.Passwords = new List<String>(info.exporterOpts.Passwords);
			}
			if (info.exporterOpts.AllowedUrls == null) {
				//allowedurls is actually a value, not a reference type, so need to set to null
				this.exporterOpts.AllowedUrls = null;
			} else {
				this.exporterOpts.AllowedUrls = new List<String>(info.exporterOpts.AllowedUrls);
			}
			if (info.exporterOpts.KVPairslist == null) {
				this.exporterOpts.KVPairslist = null;
			} else {
				this.exporterOpts.KVPairslist = new Dictionary<String, String>(info.exporterOpts.KVPairslist);
			}
			this.exporterOpts.MaxOILinkAge = info.exporterOpts.MaxOILinkAge;
		}

        /// <summary>
        /// Inherit the info from the specified info class.  This will copy all settings thus allowing
        /// a user to configure their source file before creating and passing in a batch processing collection
        /// list.
        /// </summary>
        /// <param name="info">Reference to an object containing configured SourceFileInfo</param>
        public void InheritSourceFileInfo(SourceFileInfo info) {

			// Keys from the source overwrite matching keys here, and keys only this instance holds
			// are kept. Cached values are shared by reference, not copied.
			foreach (Options key in info.m_optionsCache.Keys) {
				this.m_optionsCache[key] = info.m_optionsCache[key];
			}
			// The flags are OR-ed in, so a special option set on either instance counts as set
			// afterwards.
			this.m_SpecialOptionsSetFlag |= info.m_SpecialOptionsSetFlag;
			// Each special value is copied only when the source marked it as set, so unset options
			// in the source never clear values already set here.
			if (info.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.CallbackOption))
				this.m_callback = info.m_callback;
			if (info.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.OpenForNonSequentialAccessOption))
				this.m_bOpenForNonSequentialAccess = info.m_bOpenForNonSequentialAccess;
			if (info.m_SpecialOptionsSetFlag.HasFlag(SpecialOptionsValue.LotusNotesIdOption))
				this.m_notesidfile = info.m_notesidfile;
			// Runs last, after the cache and special options, and replaces the exporter options
			// with the source's values.
			InheritExporterOptions(info);
		}

        /// <summary>
        /// Returns null when m_srcFileType matches none of the three known kinds. A null member for
        /// the chosen kind throws here, because this method, unlike GetFileSize, has no catch.
        /// </summary>
        public string GetFileName() {
            if (m_srcFileType == IO_FILETYPE.Name) {
                return m_srcFile.FullName;
            }
            else if (m_srcFileType == IO_FILETYPE.MemMapFile) {
                return m_srcMemMapFile.Filename;
            }
            else if (m_srcFileType == IO_FILETYPE.Stream) {
                return m_srcStream.getUnderlyingFileName();
            }
            else {
                return null;
            }
        }

        // Included try-catch block to make sure we wont thrown any execption from here
        // Copied the same logic from oi_wrapper.cpp -> oi_wrapper_GetIOFilename
        // This API should not thrown any exception
        public long GetFileSize()
        {
            // Any failure while reading the size, including a null member for the chosen kind,
            // comes back as 0 instead of an exception.
            try
            {
                if (m_srcFileType == IO_FILETYPE.Name)
                {
                    return m_srcFile.Length;
                }
                else if (m_srcFileType == IO_FILETYPE.MemMapFile)
                {
                    return m_srcMemMapFile.FileSize;
                }
                else if (m_srcFileType == IO_FILETYPE.Stream)
                {
                    return m_srcStream.getSize();
                }
            }
            catch (Exception)
            {
            }
            // Also reached for an unknown m_srcFileType, so 0 means either an empty source or an
            // unknown size.
            return 0;
        }
	}
}
