/*
 * Defines a fixed catalog of error codes, each pairing an integer id with a text description and
 * one of three recovery actions to take when that code is seen. Every entry is a public static
 * instance built by a field initializer. The static constructor then walks those fields through
 * reflection and indexes each entry by id in a private dictionary. forId turns a raw integer code
 * into its entry, or into UNMAPPEDSCCERR when the id is not registered, and ErrorHandlingMethod on
 * the result tells the caller whether to carry on, restart oilink.exe, or close the response file
 * and restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace OILink
{
    // Class to describe the error handling needed for OILink libraries
    public class OILinkSccErr
    {
        // Enumeration describing what must be done if these errors are encountered
        public enum ErrorHandling
        {
            /// <summary>
            /// Success (OK) and many per-file problems such as EMPTYFILE, ZEROBYTEFILE or
            /// PROTECTEDFILE carry this value, so the only handling they ask for is to move on.
            /// </summary>
            Continue,                       // No special handling needed
            /// <summary>
            /// Unlike the value below, this one asks for a restart without closing the current
            /// response file; entries such as OUTOFMEMORY, the FA* codes and the EXCEPT_* codes
            /// from 0x03c1 to 0x03cf use it.
            /// </summary>
            RestartOILink,                  // OILink.exe must be restarted
            /// <summary>
            /// The strongest of the three actions, and the one UNMAPPEDSCCERR carries, so any code
            /// forId cannot resolve gets this handling.
            /// </summary>
            CloseFilesAndRestartOILink      // OILinkResponse file must be closed and a new one opened when oilink.exe restarts
        }

        /// <summary>
        /// Written only by the static constructor and read only by forId; the key is the entry's id
        /// and the value is the entry itself. Its position in the class does not matter. C# runs
        /// every static field initializer, in textual order, before the static constructor body. So
        /// the map and all entries exist by the time registration starts.
        /// </summary>
        private static Dictionary<int, OILinkSccErr> _idMap = new Dictionary<int, OILinkSccErr>();
        /// <summary>
        /// Id 0 is the success code; forId(0) returns this instance, and because it carries
        /// Continue, reading ErrorHandlingMethod alone gives the right action for success as well.
        /// </summary>
        public static OILinkSccErr OK = new OILinkSccErr(0, "no error", ErrorHandling.Continue);
        /// <summary>
        /// Distinct from UNMAPPEDSCCERR: this is a real code (18) that forId resolves to itself,
        /// whereas UNMAPPEDSCCERR is what forId returns for an id that has no entry at all.
        /// </summary>
        public static OILinkSccErr UNKNOWN = new OILinkSccErr(18, "unknown error", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr LEG_UNKNOWNFAILURE = new OILinkSccErr(8, "LEG_UNKNOWNFAILURE", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// The first entries use decimal ids and later ones hex; both are plain int values, so 15
        /// here and 0x0F written elsewhere would be the same key in the map.
        /// </summary>
        public static OILinkSccErr BADPARAM = new OILinkSccErr(15, "invalid parameter", ErrorHandling.Continue);
        public static OILinkSccErr ABORT = new OILinkSccErr(32, "operation aborted", ErrorHandling.Continue);
        public static OILinkSccErr CANCEL = new OILinkSccErr(20, "operation cancelled", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOINIT = new OILinkSccErr(21, "module not initialized yet", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr MACINITFAILED = new OILinkSccErr(28, "SCCVW_MACINIT failed", ErrorHandling.Continue);
        public static OILinkSccErr MESSAGEHANDLED = new OILinkSccErr(24, "message handled", ErrorHandling.Continue);
        public static OILinkSccErr NOITEM = new OILinkSccErr(37, "item does not exist", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NONEFOUND = new OILinkSccErr(25, "requested item not found", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr MORE = new OILinkSccErr(35, "SCCERR_MORE", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOTHANDLED = new OILinkSccErr(50, "callback function not handled or doesn't exist", ErrorHandling.Continue);
        /// <summary>
        /// Ids 0x80 through 0x89 and 0x90 through 0x93 form one block; most demand closing files
        /// and restarting, but DEBUGERROR, NOCHANGE, DISPLAYOPENFAILED, WRONGDATAFORMAT and
        /// WOULDBLOCK only continue, and INVALID_STATE only restarts.
        /// </summary>
        public static OILinkSccErr SYSTEM = new OILinkSccErr(0x80, "operating system-generated error", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr PROCCREATE = new OILinkSccErr(0x81, "process creation error", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr PROCDESTROY = new OILinkSccErr(0x82, "process destruction error", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr PROCTIMEOUT = new OILinkSccErr(0x83, "process run-time allotment exceeded", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr ASSERTIONFAILED = new OILinkSccErr(0x84, "assertion failure", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr DEBUGERROR = new OILinkSccErr(0x85, "debug error", ErrorHandling.Continue);
        public static OILinkSccErr NOCHANGE = new OILinkSccErr(0x86, "no changes were made", ErrorHandling.Continue);
        public static OILinkSccErr DISPLAYOPENFAILED = new OILinkSccErr(0x87, "XOpenDisplay failed", ErrorHandling.Continue);
        public static OILinkSccErr WRONGDATAFORMAT = new OILinkSccErr(0x88, "WRONGDATAFORMAT", ErrorHandling.Continue);
        public static OILinkSccErr INDEXOUTOFBOUNDS = new OILinkSccErr(0x89, "INDEXOUTOFBOUNDS", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr PROCESSDESTROY = new OILinkSccErr(0x90, "PROCESSDESTROY", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr WOULDBLOCK = new OILinkSccErr(0x91, "WOULDBLOCK", ErrorHandling.Continue);
        public static OILinkSccErr OUTPUT_SOL_MISSING = new OILinkSccErr(0x92, "no valid output solution module found", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// The one entry in this block marked RestartOILink rather than CloseFilesAndRestartOILink.
        /// </summary>
        public static OILinkSccErr INVALID_STATE = new OILinkSccErr(0x93, "INVALID_STATE", ErrorHandling.RestartOILink);
        /// <summary>
        /// Written as 0x0D, so ToString prints it with the decimal id, as "13: not enough memory
        /// for allocation".
        /// </summary>
        public static OILinkSccErr ALLOCFAILED = new OILinkSccErr(0x0D, "not enough memory for allocation", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Although close in meaning to ALLOCFAILED, this code carries RestartOILink rather than
        /// CloseFilesAndRestartOILink, so the two lead callers down different recovery paths.
        /// </summary>
        public static OILinkSccErr OUTOFMEMORY = new OILinkSccErr(0x1e, "out of memory", ErrorHandling.RestartOILink);
        public static OILinkSccErr INSUFFICIENTBUFFER = new OILinkSccErr(0x2e, "buffer size too small", ErrorHandling.Continue);
        public static OILinkSccErr MEMORYLEAK = new OILinkSccErr(0x30, "memory leak detected", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Ids 0x0100 to 0x0105 form the handle and pointer block, and every entry in it demands
        /// closing files and restarting.
        /// </summary>
        public static OILinkSccErr MEMTABLEFULL = new OILinkSccErr(0x0100, "memory table full", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr INVALIDHANDLE = new OILinkSccErr(0x0101, "handle is invalid", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NULLHANDLE = new OILinkSccErr(0x0102, "handle is NULL", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr LOCKEDHANDLE = new OILinkSccErr(0x0103, "handle is locked", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr UNLOCKEDHANDLE = new OILinkSccErr(0x0104, "handle is unlocked", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NULLPOINTER = new OILinkSccErr(0x0105, "Pointer is NULL", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// File-level codes follow; whether a file problem only skips the file or forces a restart
        /// varies entry by entry (FILEOPENFAILED continues, BADFILE closes and restarts), so the
        /// handling field must be read rather than inferred from the group.
        /// </summary>
        public static OILinkSccErr FILEOPENFAILED = new OILinkSccErr(0x07, "file could not be opened", ErrorHandling.Continue);
        public static OILinkSccErr BADFILE = new OILinkSccErr(0x09, "file is corrupt", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr EMPTYFILE = new OILinkSccErr(0x0a, "file is empty", ErrorHandling.Continue);
        /// <summary>
        /// ToString and getDescription return this whole sentence unchanged, so the long text is
        /// what a log or message shows for id 11.
        /// </summary>
        public static OILinkSccErr PROTECTEDFILE = new OILinkSccErr(0x0b, "This file uses an unsupported type of encryption and cannot be processed even with the correct password.", ErrorHandling.Continue);
        public static OILinkSccErr SUPFILEOPENFAILED = new OILinkSccErr(0x0c, "supplemental files could not be opened", ErrorHandling.Continue);
        public static OILinkSccErr NOFILE = new OILinkSccErr(0x10, "file not found", ErrorHandling.Continue);
        public static OILinkSccErr EOF = new OILinkSccErr(0x1f, "unexpected EOF in file", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILECREATE = new OILinkSccErr(0x22, "file creation error", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILECHANGED = new OILinkSccErr(0x26, "file has changed unexpectedly", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILEWRITEFAILED = new OILinkSccErr(0x2f, "file write error", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr DRMFILE = new OILinkSccErr(0x31, "file is protected by a rights management tool and cannot be opened", ErrorHandling.Continue);
        public static OILinkSccErr ZEROBYTEFILE = new OILinkSccErr(0x3b, "input file has zero bytes", ErrorHandling.Continue);
        /// <summary>
        /// Ids 0x0140 to 0x0158 continue the file block at a higher range; entries here mix
        /// Continue and CloseFilesAndRestartOILink as in the lower file codes.
        /// </summary>
        public static OILinkSccErr INVALIDFILEHANDLE = new OILinkSccErr(0x0140, "file handle is invalid", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr OPENINPUTFAILED = new OILinkSccErr(0x0141, "open input failed", ErrorHandling.Continue);
        public static OILinkSccErr FILECOPYFAILED = new OILinkSccErr(0x0142, "file copy failed", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILENOTAVAILABLE = new OILinkSccErr(0x0143, "file not available", ErrorHandling.Continue);
        public static OILinkSccErr RECORDDELETED = new OILinkSccErr(0x0144, "requested record has been deleted", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr INVALIDPATH = new OILinkSccErr(0x0145, "invalid path", ErrorHandling.Continue);
        public static OILinkSccErr INVALIDSPEC = new OILinkSccErr(0x0146, "invalid spec", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr BADINFOID = new OILinkSccErr(0x0147, "bad info ID passed to IOGetInfo()", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr SEEKOUTOFRANGE = new OILinkSccErr(0x0148, "invalid file seek offset", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr BADFILENAME = new OILinkSccErr(0x0149, "Processing of archive file entry has resulted in a file whose full name exceeds OS limits", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr EXTERNALURLREFERENCE = new OILinkSccErr(0x0150, "The path refers to an external URL reference which is not accessible", ErrorHandling.Continue);
        public static OILinkSccErr FILESIZE = new OILinkSccErr(0x0151, "File size exceeds the maximum that can be processed", ErrorHandling.Continue);
        public static OILinkSccErr LINKTOFILE = new OILinkSccErr(0x0152, "The object links to a file and can not be saved", ErrorHandling.Continue);
        public static OILinkSccErr NOTARCHIVEFILE = new OILinkSccErr(0x0153, "The file is not archive file and can not be opened when the archive only mode is set", ErrorHandling.Continue);
        public static OILinkSccErr NOTSUPPORTEDARCHIVEFILE = new OILinkSccErr(0x0154, "The file is not supported archive file and can not be opened when the archive only mode is set", ErrorHandling.Continue);
        public static OILinkSccErr INVALIDHDOC = new OILinkSccErr(0x0155, "The hDoc created as the archive only mode and can not be used in the function", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr OBJECTISSECTION = new OILinkSccErr(0x0156, "Saving of individual sections of files is not supported", ErrorHandling.Continue);
        public static OILinkSccErr FILENAMERESERVED = new OILinkSccErr(0x0157, "FILENAMERESERVED", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr LINKEDOBJECTOPEN = new OILinkSccErr(0x0158, "LINKEDOBJECTOPEN", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Small ids 0x01 to 0x06 are spread across this and later groups (filter, display and
        /// chunker codes), so neighbouring ids do not imply the same group in the source.
        /// </summary>
        public static OILinkSccErr INVALIDID = new OILinkSccErr(0x01, "invalid file ID", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr UNSUPPORTEDFORMAT = new OILinkSccErr(0x0e, "unsupported format", ErrorHandling.Continue);
        public static OILinkSccErr NOFILTER = new OILinkSccErr(0x04, "no filter available for this file type", ErrorHandling.Continue);
        public static OILinkSccErr FILTERLOADFAILED = new OILinkSccErr(0x02, "filter DLL for this file type could not be loaded", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTERALLOCFAILED = new OILinkSccErr(0x03, "filter DLL couldn't allocate enough memory", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTERTIMEOUT = new OILinkSccErr(0x1b, "filter timed out", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTEREXCEPTACCESS = new OILinkSccErr(0x27, "exception in filter: access violation", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTEREXCEPTZERO = new OILinkSccErr(0x28, "exception in filter: divide by zero", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTEREXCEPTOTHER = new OILinkSccErr(0x29, "exception in filter", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTERSCRAMBLEERROR = new OILinkSccErr(0x2a, "filter failed scramble test", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTERTILEMAXEXCEEDED = new OILinkSccErr(0x2b, "bitmap tile size exceeded maximum", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Ids 0x01c0 to 0x01d5 form one contiguous block; most close files and restart, the FA*
        /// codes and FILEIDFAILED only restart, and the export, section and component-not-found
        /// codes continue.
        /// </summary>
        public static OILinkSccErr PROTOCOLMISMATCH = new OILinkSccErr(0x01c0, "PROTOCOLMISMATCH", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FORMATMISMATCH = new OILinkSccErr(0x01c1, "FORMATMISMATCH", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr ACTIVECOMPONENT = new OILinkSccErr(0x01c2, "ACTIVECOMPONENT", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr ENDOFSECTION = new OILinkSccErr(0x01c3, "ENDOFSECTION", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr ENDOFDOCUMENT = new OILinkSccErr(0x01c4, "ENDOFDOCUMENT", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOHTMLEXPORTFILTER = new OILinkSccErr(0x01c5, "no export module available for outputid of FI_HTML", ErrorHandling.Continue);
        public static OILinkSccErr NOGRAPHICEXPORTFILTER = new OILinkSccErr(0x01c6, "no export module available for selected graphic outputid", ErrorHandling.Continue);
        public static OILinkSccErr OCRMISSING = new OILinkSccErr(0x01c7, "OCR bridge module or OCR technology missing", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr STREAMOPENFAILED = new OILinkSccErr(0x01c8, "STREAMOPENFAILED", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// FAINITFAILED, FANOMORE and FAREBUILD are the three consecutive entries that use
        /// RestartOILink in this block.
        /// </summary>
        public static OILinkSccErr FAINITFAILED = new OILinkSccErr(0x01c9, "FAINITFAILED", ErrorHandling.RestartOILink);
        public static OILinkSccErr FANOMORE = new OILinkSccErr(0x01ca, "FANOMORE", ErrorHandling.RestartOILink);
        public static OILinkSccErr FAREBUILD = new OILinkSccErr(0x01cb, "FAREBUILD", ErrorHandling.RestartOILink);
        public static OILinkSccErr ENDOFTAG = new OILinkSccErr(0x01cc, "ENDOFTAG", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILTERGENERAL = new OILinkSccErr(0x01cd, "A general filter error has occurred", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FILEIDFAILED = new OILinkSccErr(0x01ce, "File identification failed", ErrorHandling.RestartOILink);
        public static OILinkSccErr EMPTYSECTION = new OILinkSccErr(0x01cf, "The document section is empty", ErrorHandling.Continue);
        public static OILinkSccErr MISSINGINTERFACE = new OILinkSccErr(0x01d0, "A required component interface was not found", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr MISSINGPARAMETER = new OILinkSccErr(0x01d1, "A required parameter is not set", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr UNDECLAREDREFERENCE = new OILinkSccErr(0x01d2, "A component tried to bind to an interface that was not declared as a reference", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr UNDECLAREDPARAMETER = new OILinkSccErr(0x01d3, "A component tried to bind to a parameter that was not declared", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOEXPORTFILTER = new OILinkSccErr(0x01d4, "No export module is available for the selected output format", ErrorHandling.Continue);
        public static OILinkSccErr NOCOMPONENT = new OILinkSccErr(0x01d5, "NOCOMPONENT", ErrorHandling.Continue);
        /// <summary>
        /// Display codes: NODISPLAYENGINE and NODATATORENDER continue, DISPLAYINITFAILED restarts,
        /// and DISPLAYALLOCFAILED closes files and restarts.
        /// </summary>
        public static OILinkSccErr NODISPLAYENGINE = new OILinkSccErr(0x13, "display engine not available for this file type", ErrorHandling.Continue);
        public static OILinkSccErr DISPLAYINITFAILED = new OILinkSccErr(0x05, "display window initialization failed", ErrorHandling.RestartOILink);
        public static OILinkSccErr NODATATORENDER = new OILinkSccErr(0x33, "Rendering of this format is not supported", ErrorHandling.Continue);
        public static OILinkSccErr DISPLAYALLOCFAILED = new OILinkSccErr(0x01e0, "The Display engine could not allocate enough memory", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Chunker codes start here; CHUNKERINITFAILED and DATANOTAVAILABLE restart, while the
        /// 0x0240 to 0x0242 entries below close files and restart.
        /// </summary>
        public static OILinkSccErr CHUNKERINITFAILED = new OILinkSccErr(0x06, "chunker (SCCCH.DLL) could not be initialized", ErrorHandling.RestartOILink);
        public static OILinkSccErr DATANOTAVAILABLE = new OILinkSccErr(0x2d, "requested data not available", ErrorHandling.RestartOILink);
        public static OILinkSccErr XCHSEQUENTIALACCESSVIOLATION = new OILinkSccErr(0x0240, "XCHSEQUENTIALACCESSVIOLATION", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr CHUNKERFAILURE = new OILinkSccErr(0x0241, "unknown chunker (SCCCH.DLL) failure", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr CHUNKERDATAOVERFLOW = new OILinkSccErr(0x0242, "chunker (SCCCH.DLL) data overflow failure", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr VIEWERBAIL = new OILinkSccErr(0x24, "viewer bailed out", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr UNKNOWNNOTVIEWED = new OILinkSccErr(0x0280, "Unknown viewer error preventing the file from being viewed", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr CHARMAPFAILED = new OILinkSccErr(0x21, "character mapping routines failed", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// LASTPAGE and NOPAGE continue, so reaching the end of a document's pages is not treated
        /// as a failure needing recovery.
        /// </summary>
        public static OILinkSccErr LASTPAGE = new OILinkSccErr(0x16, "reached last page in the file", ErrorHandling.Continue);
        public static OILinkSccErr NOPAGE = new OILinkSccErr(0x17, "requested page not available", ErrorHandling.Continue);
        public static OILinkSccErr OTHERPRINTING = new OILinkSccErr(0x1d, "another print process is already in progress", ErrorHandling.Continue);
        /// <summary>
        /// Printer codes occupy 0x0300 to 0x0306; only NOPRINTER continues, the rest close files
        /// and restart.
        /// </summary>
        public static OILinkSccErr NOPRINTER = new OILinkSccErr(0x0300, "A printer has not been selected", ErrorHandling.Continue);
        public static OILinkSccErr PRINTERINITFAILED = new OILinkSccErr(0x0301, "The printer could not be initialized (Windows - CreateDC failed, Mac - PrOpen failed)", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr PRINTINGFAILED = new OILinkSccErr(0x0302, "The print process failed", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr BADPRINTERDC = new OILinkSccErr(0x0303, "Cannot create a valid printer DC", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOPRINTDEVICE = new OILinkSccErr(0x0304, "Printer device name is not available", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOPRINTDIALOG = new OILinkSccErr(0x0305, "One of the print dialogs could not be created or displayed", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr PRINTERSTARTDOCFAILED = new OILinkSccErr(0x0306, "The printer StartDoc call failed", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FEATURENOTAVAIL = new OILinkSccErr(0x11, "feature not supported", ErrorHandling.RestartOILink);
        public static OILinkSccErr RAWTEXTDISABLED = new OILinkSccErr(0x1a, "raw text disabled", ErrorHandling.RestartOILink);
        public static OILinkSccErr UNSUPPORTEDCOMPRESSION = new OILinkSccErr(0x010e, "file is using an unsupported compression algorithm", ErrorHandling.Continue);
        public static OILinkSccErr OLESTORAGENOTSUPPORTED = new OILinkSccErr(0x0340, "Saving of OLE2 Storage records is not supported on non-Windows platforms", ErrorHandling.RestartOILink);
        public static OILinkSccErr UNSUPPORTEDCOLORSPACE = new OILinkSccErr(0x0341, "file is using an unsupported colorspace", ErrorHandling.Continue);
        public static OILinkSccErr DATAREMOTEERROR = new OILinkSccErr(0x2c, "RFA remote data error", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Ids 0x03c0 to 0x03cf all use RestartOILink; the next three, 0x03d0 to 0x03d2, switch to
        /// CloseFilesAndRestartOILink, so the exception range does not share one action.
        /// </summary>
        public static OILinkSccErr EXCEPTION = new OILinkSccErr(0x03c0, "exception occurred", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_ACCESS_VIOLATION = new OILinkSccErr(0x03c1, "EXCEPT_ACCESS_VIOLATION", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_BREAKPOINT = new OILinkSccErr(0x03c2, "breakpoint encountered", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_DATATYPE_MISALIGNMENT = new OILinkSccErr(0x03c3, "EXCEPT_DATATYPE_MISALIGNMENT", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_SINGLE_STEP = new OILinkSccErr(0x03c4, "EXCEPT_SINGLE_STEP", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_ARRAY_BOUNDS_EXCEEDED = new OILinkSccErr(0x03c5, "EXCEPT_ARRAY_BOUNDS_EXCEEDED", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_DENORMAL_OPERAND = new OILinkSccErr(0x03c6, "EXCEPT_FLT_DENORMAL_OPERAND", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_DIVIDE_BY_ZERO = new OILinkSccErr(0x03c7, "EXCEPT_FLT_DIVIDE_BY_ZERO", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_INEXACT_RESULT = new OILinkSccErr(0x03c8, "EXCEPT_FLT_INEXACT_RESULT", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_INVALID_OPERATION = new OILinkSccErr(0x03c9, "EXCEPT_FLT_INVALID_OPERATION", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_OVERFLOW = new OILinkSccErr(0x03ca, "EXCEPT_FLT_OVERFLOW", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_STACK_CHECK = new OILinkSccErr(0x03cb, "EXCEPT_FLT_STACK_CHECK", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_FLT_UNDERFLOW = new OILinkSccErr(0x03cc, "EXCEPT_FLT_UNDERFLOW", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_INT_DIVIDE_BY_ZERO = new OILinkSccErr(0x03cd, "EXCEPT_INT_DIVIDE_BY_ZERO", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_INT_OVERFLOW = new OILinkSccErr(0x03ce, "EXCEPT_INT_OVERFLOW", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_PRIV_INSTRUCTION = new OILinkSccErr(0x03cf, "EXCEPT_PRIV_INSTRUCTION", ErrorHandling.RestartOILink);
        public static OILinkSccErr EXCEPT_NONCONTINUABLE = new OILinkSccErr(0x03d0, "noncontinuable exception occurred", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr EXCEPT_UNKNOWN = new OILinkSccErr(0x03d1, "unknown exception occurred", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr STACK_BUFFER_OVERRUN = new OILinkSccErr(0x03d2, "stack buffer overrun occured", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// A second, smaller set of trapped-exception codes at 0x64 to 0x66, all of which close
        /// files and restart.
        /// </summary>
        public static OILinkSccErr GPFAULT = new OILinkSccErr(0x64, "trapped GP Fault exception", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr DIVIDEBYZERO = new OILinkSccErr(0x65, "trapped divide by zero exception", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr OTHEREXCEPTION = new OILinkSccErr(0x66, "general trapped exception", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Test-harness codes from 0x0400 to 0x0421; read, write, open and chunker-failure entries
        /// close files and restart, while comparison and availability results continue.
        /// </summary>
        public static OILinkSccErr TESTNOTAVAILABLE = new OILinkSccErr(0x0400, "the requested test is not available", ErrorHandling.Continue);
        public static OILinkSccErr TESTTIMEOUT = new OILinkSccErr(0x0401, "the test timed out", ErrorHandling.Continue);
        public static OILinkSccErr CREATEBINFAILED = new OILinkSccErr(0x0402, "unable to create binary file", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr OPENBINFAILED = new OILinkSccErr(0x0403, "unable to open binary file", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr WRITEBINFAILED = new OILinkSccErr(0x0404, "unable to write to binary file", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr READBINFAILED = new OILinkSccErr(0x0405, "unable to read from binary file", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr OPENDUMPFAILED = new OILinkSccErr(0x0406, "unable to open dump file", ErrorHandling.Continue);
        public static OILinkSccErr COMPAREFAILED = new OILinkSccErr(0x0407, "chunker compare failed", ErrorHandling.Continue);
        public static OILinkSccErr CHUNKERRUNMISMATCH = new OILinkSccErr(0x0408, "chunkers had different run counts", ErrorHandling.Continue);
        public static OILinkSccErr CHUNKERSIZEMISMATCH = new OILinkSccErr(0x0409, "chunkers had different run sizes", ErrorHandling.Continue);
        public static OILinkSccErr CHUNKERFAILED = new OILinkSccErr(0x040a, "chunker failure", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr CHUNKEROVERRUN = new OILinkSccErr(0x040b, "chunker run count overflow", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr COMPRESSIONFAILED = new OILinkSccErr(0x040c, "general compression failure", ErrorHandling.Continue);
        public static OILinkSccErr STREAMBAIL = new OILinkSccErr(0x040d, "general stream bailout", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr MISSINGELEMENT = new OILinkSccErr(0x040e, "missing element", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr TESTCOMPLETE = new OILinkSccErr(0x040f, "test is complete", ErrorHandling.Continue);
        public static OILinkSccErr TESTMODESWITCH = new OILinkSccErr(0x0410, "SCCERR_TESTMODESWITCH", ErrorHandling.Continue);
        public static OILinkSccErr BASELINEFILENOTFOUND = new OILinkSccErr(0x0411, "a baseline file was not found for a compare file", ErrorHandling.Continue);
        public static OILinkSccErr COMPAREFILENOTFOUND = new OILinkSccErr(0x0412, "a compare file was not found for a baseline file", ErrorHandling.Continue);
        public static OILinkSccErr TECHNOTAVAILABLE = new OILinkSccErr(0x0420, "technology is not available", ErrorHandling.Continue);
        public static OILinkSccErr TESTFILESEMPTY = new OILinkSccErr(0x0421, "both the baseline and compare files are empty", ErrorHandling.Continue);
        /// <summary>
        /// Communication codes 0x0500 to 0x0508 all use Continue, so a network or timeout problem
        /// reported with one of these ids never triggers a restart through this table.
        /// </summary>
        public static OILinkSccErr INVALIDRESPONSE = new OILinkSccErr(0x0500, "received an unexpected response", ErrorHandling.Continue);
        public static OILinkSccErr COMMTIMEOUT = new OILinkSccErr(0x0501, "communications timeout", ErrorHandling.Continue);
        public static OILinkSccErr COMMUNKNOWN = new OILinkSccErr(0x0502, "general communications error", ErrorHandling.Continue);
        public static OILinkSccErr CONNECTIONREFUSED = new OILinkSccErr(0x0503, "connection refused", ErrorHandling.Continue);
        public static OILinkSccErr COMMFAULT = new OILinkSccErr(0x0504, "communications fault", ErrorHandling.Continue);
        public static OILinkSccErr CONNECTIONDOWN = new OILinkSccErr(0x0505, "host or network is down", ErrorHandling.Continue);
        public static OILinkSccErr CONNECTIONUNREACHABLE = new OILinkSccErr(0x0506, "host or network is unreachable", ErrorHandling.Continue);
        public static OILinkSccErr DISCONNECTED = new OILinkSccErr(0x0507, "unexpected disconnection", ErrorHandling.Continue);
        public static OILinkSccErr SYNCHRONIZE = new OILinkSccErr(0x0508, "synchronization error", ErrorHandling.Continue);
        /// <summary>
        /// These three ids are not declared in numeric order (0x063A, 0x0656, 0x0655); the map is
        /// keyed by id, so declaration order has no effect on lookups.
        /// </summary>
        public static OILinkSccErr H5PIPELINECONVERSIONERROR = new OILinkSccErr(0x063A, "HTML5 Pipeline Conversion Error", ErrorHandling.Continue);
        public static OILinkSccErr H5PIPELINECONVERSIONERROR1 = new OILinkSccErr(0x0656, "HTML5 Pipeline Conversion DUCreateFrame Access Violation", ErrorHandling.Continue);
        public static OILinkSccErr BI_LASTERROR = new OILinkSccErr(0x0655, "BI_LASTERROR", ErrorHandling.Continue);
        public static OILinkSccErr STARTPAGEERROR = new OILinkSccErr(0x0700, "STARTPAGEERROR", ErrorHandling.Continue);
        public static OILinkSccErr ENDPAGEERROR = new OILinkSccErr(0x0701, "ENDPAGEERROR", ErrorHandling.Continue);
        public static OILinkSccErr WATERMARKWILLNOTFITTARGET = new OILinkSccErr(0x0702, "WATERMARKWILLNOTFITTARGET", ErrorHandling.Continue);
        public static OILinkSccErr WATERMARKTYPENOTSUPPORTED = new OILinkSccErr(0x0703, "WATERMARKTYPENOTSUPPORTED", ErrorHandling.Continue);
        public static OILinkSccErr WATERMARKFILEOPEN = new OILinkSccErr(0x0704, "The watermark input file could not be opened", ErrorHandling.Continue);
        public static OILinkSccErr WATERMARKFILEFAILURE = new OILinkSccErr(0x0705, "The watermark input file could not be converted", ErrorHandling.Continue);
        /// <summary>
        /// Node and tree codes 0x0800 to 0x0809 all use Continue.
        /// </summary>
        public static OILinkSccErr NODERELEASED = new OILinkSccErr(0x800, "Node is already released and may not be accessed", ErrorHandling.Continue);
        public static OILinkSccErr NODEATTACHED = new OILinkSccErr(0x801, "Node is already attached to a parent - can't attach again", ErrorHandling.Continue);
        public static OILinkSccErr NODENOTATTACHED = new OILinkSccErr(0x802, "Node is not yet attached to a parent", ErrorHandling.Continue);
        public static OILinkSccErr ALLCHILDRENATTACHED = new OILinkSccErr(0x803, "No more children may be attached to the node", ErrorHandling.Continue);
        public static OILinkSccErr NODEATTRIBUTESDONE = new OILinkSccErr(0x804, "Node attributes may not be changed", ErrorHandling.Continue);
        public static OILinkSccErr DUPLICATEID = new OILinkSccErr(0x805, "Attempted to create a new ID with the same string value as an existing ID", ErrorHandling.Continue);
        public static OILinkSccErr IDASSIGNED = new OILinkSccErr(0x806, "Attempted to change the ID string of a node", ErrorHandling.Continue);
        public static OILinkSccErr NODEATTRIBUTESNOTDONE = new OILinkSccErr(0x807, "Attributes may not be accessed by the consumer", ErrorHandling.Continue);
        public static OILinkSccErr DIFFERENTTREE = new OILinkSccErr(0x0808, "The node is from a different tree", ErrorHandling.Continue);
        public static OILinkSccErr PRODUCERONLYDOC = new OILinkSccErr(0x0809, "PRODUCERONLYDOC", ErrorHandling.Continue);
        /// <summary>
        /// ANNOLOAD and ANNOFUNCTION both close files and restart.
        /// </summary>
        public static OILinkSccErr ANNOLOAD = new OILinkSccErr(0x0A00, "Anno modules can not be loaded", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr ANNOFUNCTION = new OILinkSccErr(0x0A01, "Anno function can not be found", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Declared after the 0x0A00 entries although its id is lower; as above, order is
        /// irrelevant to forId.
        /// </summary>
        public static OILinkSccErr NOCHARSETMAPBINFILE = new OILinkSccErr(0x900, "The character mapping file is missing", ErrorHandling.RestartOILink);
        /// <summary>
        /// Font and output-module codes: the two load failures restart, while INVALIDFONTDIR and
        /// NOVALIDFONTS continue.
        /// </summary>
        public static OILinkSccErr NOGDFONTS = new OILinkSccErr(0x0B00, "NOGDFONTS", ErrorHandling.RestartOILink);
        public static OILinkSccErr OUTPUTSOLUTIONLOADFAILED = new OILinkSccErr(0x0B01, "OUTPUTSOLUTIONLOADFAILED", ErrorHandling.RestartOILink);
        public static OILinkSccErr INVALIDFONTDIR = new OILinkSccErr(0x0B02, "The font directory does not contain any font files or the directory is invalid", ErrorHandling.Continue);
        public static OILinkSccErr NOVALIDFONTS = new OILinkSccErr(0x0B03, "No valid fonts found", ErrorHandling.Continue);
        /// <summary>
        /// OCR codes 0x0c00 to 0x0c06 all use Continue, unlike OCRMISSING at 0x01c7, which closes
        /// files and restarts.
        /// </summary>
        public static OILinkSccErr OCR_UNKNOWNERR = new OILinkSccErr(0x0c00, "Unknown OCR error occurred", ErrorHandling.Continue);
        public static OILinkSccErr OCR_LICENCEFAIL = new OILinkSccErr(0x0c01, "OCR license failure.  Check that all directories were copied", ErrorHandling.Continue);
        public static OILinkSccErr OCR_INVALIDTECH = new OILinkSccErr(0x0c02, "Invalid OCR Technology option value", ErrorHandling.Continue);
        public static OILinkSccErr OCR_INVALIDQUAL = new OILinkSccErr(0x0c03, "Invalid OCR Quality option value", ErrorHandling.Continue);
        public static OILinkSccErr OCR_LOADFAILED = new OILinkSccErr(0x0c04, "OCR Engine failed to load", ErrorHandling.Continue);
        public static OILinkSccErr OCR_INPUTFAILURE = new OILinkSccErr(0x0c05, "An OCR input was not valid", ErrorHandling.Continue);
        public static OILinkSccErr OCR_FILETOOBIG = new OILinkSccErr(0x0c06, "Input file was too large for the OCR engine", ErrorHandling.Continue);
        public static OILinkSccErr BADCREDENTIALS = new OILinkSccErr(0x0D00, "BADCREDENTIALS", ErrorHandling.Continue);
        public static OILinkSccErr STRINGPREP_BIDI = new OILinkSccErr(0x0D10, "SASLPrep BIDI characters not correct", ErrorHandling.Continue);
        public static OILinkSccErr STRINGPREP_PROHIBIT = new OILinkSccErr(0x0D11, "SASLPrep prohibited characters", ErrorHandling.Continue);
        public static OILinkSccErr INSUFFICIENTPRINTABLEPAGEHEIGHT = new OILinkSccErr(0x0E00, "The specified printable height is insufficient to render the document.", ErrorHandling.Continue);
        public static OILinkSccErr INSUFFICIENTPRINTABLEPAGEWIDTH = new OILinkSccErr(0x0E01, "The specified printable width is insufficient to render the document.", ErrorHandling.Continue);
        /// <summary>
        /// Localization codes 0x0F00 to 0x0F08 all continue except LODOACTION, which closes files
        /// and restarts.
        /// </summary>
        public static OILinkSccErr LOBADID = new OILinkSccErr(0x0F00, "Bad localization string id", ErrorHandling.Continue);
        public static OILinkSccErr LONOSTRING = new OILinkSccErr(0x0F01, "The localization string is not available", ErrorHandling.Continue);
        public static OILinkSccErr LOLIBLINKFAIL = new OILinkSccErr(0x0F02, "LO library link failure", ErrorHandling.Continue);
        public static OILinkSccErr LOINITLINKFAIL = new OILinkSccErr(0x0F03, "LO library initialization failure", ErrorHandling.Continue);
        public static OILinkSccErr LOGETSTRINGLINKFAIL = new OILinkSccErr(0x0F04, "LO get string linkage failure", ErrorHandling.Continue);
        public static OILinkSccErr LODEINITLINKFAIL = new OILinkSccErr(0x0F05, "LO library deinitialization failure", ErrorHandling.Continue);
        public static OILinkSccErr LONOCREATE = new OILinkSccErr(0x0F06, "LO creation failure", ErrorHandling.Continue);
        public static OILinkSccErr LODODIALOG = new OILinkSccErr(0x0F07, "SCCERR_LODODIALOG (internal control error)", ErrorHandling.Continue);
        public static OILinkSccErr LODOACTION = new OILinkSccErr(0x0F08, "SCCERR_LODOACTION (internal control error)", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Ids from 0xa001 upward exceed 16 bits but still fit in int, so they register and resolve
        /// like any other entry.
        /// </summary>
        public static OILinkSccErr THREAD_INIT_FAILED = new OILinkSccErr(0xa001, "error initializing threading", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr THREAD_INIT_ALREADY_CALLED = new OILinkSccErr(0xa002, "thread initialization already complete", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr THREAD_INIT_NOT_SUPPORTED = new OILinkSccErr(0xa003, "threading is not supported on this platform", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr NOCHARSETMATCH = new OILinkSccErr(0xa004, "NOCHARSETMATCH", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr FONTNOTIN_DB = new OILinkSccErr(0xa005, "FONTNOTIN_DB", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// The fallback that forId returns for any id missing from the map; its own id 0xffff is
        /// also registered, so forId(0xffff) returns this same instance.
        /// </summary>
        public static OILinkSccErr UNMAPPEDSCCERR = new OILinkSccErr(0xffff, "OI error code could not be mapped", ErrorHandling.CloseFilesAndRestartOILink);
        /// <summary>
        /// Codes from 0x8001 up describe conditions of the export and oilink.exe process rather
        /// than of a document; the timeouts close files and restart, the last two only restart.
        /// </summary>
        public static OILinkSccErr OILINK_EXPORTTIMEOUT = new OILinkSccErr(0x8001, "The Export process has timed out", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr OILINK_PULSETIMEOUT = new OILinkSccErr(0x8002, "The Export process has pulse timed out", ErrorHandling.CloseFilesAndRestartOILink);
        public static OILinkSccErr SUSPICIOUSFILE = new OILinkSccErr(0x8003, "The Conversion process encountered a file that contains a virus or potentially unwanted software", ErrorHandling.Continue);
        public static OILinkSccErr TESTONLYFEATURE = new OILinkSccErr(0x8004, "Option is not supported for production environment", ErrorHandling.Continue);
        /// <summary>
        /// Placed among the 0x80xx entries although its id is 0x3A (58); it is registered and found
        /// by id like the rest.
        /// </summary>
        public static OILinkSccErr SRCFILENOTFOUND = new OILinkSccErr(0x3A, "The source file does not exist", ErrorHandling.Continue);
        public static OILinkSccErr TRAPPEDEXCEPTION = new OILinkSccErr(0x8005, "The OILink process caught an exception raised by unmanaged OI code", ErrorHandling.RestartOILink);
        /// <summary>
        /// Any new entry must be a public static field of this type with an id not already used: a
        /// repeated id makes Dictionary.Add throw in the static constructor, the type then fails to
        /// initialize, and every later use of it throws.
        /// </summary>
        public static OILinkSccErr OILINKTERMINATEDEXCEPTION = new OILinkSccErr(0x8006, "The oilink.exe process terminated unexpectedly", ErrorHandling.RestartOILink);

        /// <summary>
        /// Integer code that serves as the map key and as the number printed by ToString; set once
        /// in the constructor.
        /// </summary>
        private readonly int id;
        /// <summary>
        /// Text returned by getDescription and appended by ToString; set once in the constructor.
        /// </summary>
        private readonly string description;
        /// <summary>
        /// Recovery action exposed through ErrorHandlingMethod; set once in the constructor.
        /// </summary>
        private readonly ErrorHandling _ErrorHandlingMethod;

        /// <summary>
        /// Runs once, on first use of the type, after all field initializers above have completed,
        /// which is why every entry can be read here without being null.
        /// </summary>
        static OILinkSccErr()
        {
            // Register every declared error so it can be looked up by its id
            foreach (FieldInfo field in typeof(OILinkSccErr).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Public static fields of other types, such as an enum or other constants, are
                // skipped; the private map is already excluded by the binding flags.
                if (field.FieldType == typeof(OILinkSccErr))
                {
                    // Null is passed as the target because the fields are static; the value is the
                    // instance built by that field's initializer.
                    OILinkSccErr err = (OILinkSccErr)field.GetValue(null);
                    // Add throws on a repeated key instead of overwriting, so a duplicate id
                    // surfaces as a type initialization failure rather than as one entry silently
                    // shadowing another.
                    _idMap.Add(err.id, err);
                }
            }
        }

        /// <summary>
        /// The value callers use to choose between continuing, restarting oilink.exe, and closing
        /// the response file before restarting, as listed in ErrorHandling.
        /// </summary>
        public ErrorHandling ErrorHandlingMethod
        {
            get { return _ErrorHandlingMethod; }
        }

        /// <summary>
        /// Only instances stored in the public static fields are registered; an instance built
        /// elsewhere through this public constructor is never added to the map, so forId cannot
        /// return it even if its id matches.
        /// </summary>
        public OILinkSccErr(int id, String description, ErrorHandling ErrHandlerMethod)
        {
            this.id = id;
            this.description = description;
            _ErrorHandlingMethod = ErrHandlerMethod;
        }

        /// <summary>
        /// Returns the description exactly as given to the constructor, with no id prefix; ToString
        /// adds the prefix.
        /// </summary>
        public String getDescription()
        {
            return description;
        }

        /// <summary>
        /// The id is fixed at construction, so for a registered entry forId(x.getId()) returns x
        /// itself.
        /// </summary>
        public int getId()
        {
            return id;
        }

        /// <summary>
        /// Resolves a raw code to its catalog entry; for example forId(0x0b) returns PROTECTEDFILE
        /// with Continue, and forId(0x12345) returns UNMAPPEDSCCERR with
        /// CloseFilesAndRestartOILink.
        /// </summary>
        public static OILinkSccErr forId(int id)
        {
            // The map is complete once the static constructor has finished, and calling this
            // static method triggers that constructor first, so this check always sees every
            // declared entry.
            if (_idMap.ContainsKey(id))
            {
                return _idMap[id];
            }
            else
            {
                // Never returns null: an unknown code becomes UNMAPPEDSCCERR, whose handling
                // forces closing files and restarting.
                return UNMAPPEDSCCERR;
            }
        }

        /// <summary>
        /// Formats as decimal id, colon, description; for example NOPRINTER (0x0300) prints as
        /// "768: A printer has not been selected".
        /// </summary>
        public override String ToString()
        {
            return id + ": " + description;
        }

    }
}
