using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using IxvaroOcrServer.Extentions;
using IxvaroOcrServer.Interfaces;
using IxvaroOcrServer.Persistence;
using static IxvaroOcrServer.Persistence.Expervision;
using IxvaroOcrServer.WinAPI;
using static System.Convert;
using static System.DateTime;
using static System.IO.Directory;
using static System.IO.File;
using static System.IO.Path;

namespace IxvaroOcrServer
{
    /// <summary>
    /// The class is exposed to COM with an AutoDual class interface generated from its public
    /// members, so adding, removing or reordering public members changes the interface layout that
    /// COM clients bind to.
    /// </summary>
    [ComVisible(true)]
    [Guid("B0CC4F89-AA1B-451D-9F14-B5611B6CA2DD")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class ExpervisionEngine : IOCREngine
    {
        #region Local Declarations

        //File access constants
        const uint GENERIC_READ = 0x80000000;
        /// <summary>
        /// With GENERIC_READ above, these are the CreateFile arguments GetVersion uses to open an
        /// existing file for reading while still letting other processes read it.
        /// </summary>
        const uint FILE_SHARE_READ = 0x00000001;
        const uint OPEN_EXISTING = 3;
        const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;

        //File handler
        const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// Protection and access flags for the read-only file mapping and mapped view that
        /// GetVersion creates over the DLL.
        /// </summary>
        const uint PAGE_READONLY = 0x02;
        const uint FILE_MAP_READ = 0x00000004;

        //Constants for PE format
        const ushort IMAGE_DOS_SIGNATURE = 0x5A4D; // MZ
        /// <summary>
        /// Resource type passed to FindResource in GetVersion, together with the name "#1", to find
        /// the version resource of the mapped file.
        /// </summary>
        const int RT_VERSION = 16;

        bool m_AutoDeskew;
        /// <summary>
        /// Holds an RTKRecog value chosen from m_AutoRotateSettings; LoadImage switches on it to
        /// decide whether each page is auto-rotated.
        /// </summary>
        int m_AutoRotate;
        /// <summary>
        /// Created lazily by TriggerRecognition and reused afterwards, so the Tick handler is
        /// attached only once.
        /// </summary>
        Timer tmrStartOCR;

        /// <summary>
        /// These collections are built by the Load* methods in the constructor, and m_OutputFormats
        /// is rebuilt by EnablePdfOutput. When the engine is not installed they stay null.
        /// </summary>
        private COMCollection m_AutoRotateSettings, m_OutputFormats, m_PageLayouts, m_Languages, m_PageQualities, m_Properties;
        /// <summary>
        /// The ExportFormat setter updates this field and m_ExportExt together. Recognize uses
        /// m_ExportExt to build the output file name, and BeginRecognize passes m_ExportFormat to
        /// RTKClientExport.
        /// </summary>
        RTKExportFormats m_ExportFormat;
        private string m_ExportExt;

        /// <summary>
        /// These hold the numeric values of the chosen language, layout and quality settings;
        /// RefreshSettings pushes them into the engine client.
        /// </summary>
        int m_Language, m_PageLayout, m_PageQuality;
        private string m_PageStampText;

        /// <summary>
        /// RefreshSettings reads RetainPictures, PDFThumbnails and WebOptimizedPDF when it
        /// configures picture handling and PDF export on the client.
        /// </summary>
        private bool m_RetainPictures, m_RetainLayout, m_PDFThumbnails, m_WebOptimizedPDF;
        /// <summary>
        /// Set once in the constructor from the presence of rtk.db in BaseDir.
        /// </summary>
        private bool m_Installed;

        /// <summary>
        /// StartPage is the first loop index for BeginRecognize (PrevPage + 1). PageCounter counts
        /// successfully recognized pages and is reset to 0 by InitializeEngine. PageCountResetLimit
        /// is read from the ini file.
        /// </summary>
        int StartPage, PageCounter, PageCountResetLimit;
        /// <summary>
        /// TextFlag is captured from IsText when Recognize starts. It selects per-page text export
        /// into a single reused client page, as opposed to keeping every page for one export at the
        /// end.
        /// </summary>
        bool TextFlag, LockOnLastPage;
        int LockOnSpecificPage;

        /// <summary>
        /// ForceGreyBlack is passed to ResaveImage. RetryOCRFlag carries the retry state from
        /// TriggerRecognition to the timer tick. PdfPreprocessor sends PDF pages through
        /// ResaveImage instead of a direct engine read. EnableJBIG2Compression is applied in
        /// RefreshSettings.
        /// </summary>
        bool ForceGreyBlack, RetryOCRFlag, EnableJBIG2Compression, PdfPreprocessor;

        /// <summary>
        /// Receives progress, page and document callbacks. Initialize sets it and Terminate clears
        /// it.
        /// </summary>
        IOCRClient m_Owner;

        /// <summary>
        /// BaseDir is the engine directory that holds rtk.db. TempDir is the scratch folder handed
        /// to RTKInit and cleared on every InitializeEngine. CustomerID is chosen by GetCustomerID
        /// from the version of rtk.dll.
        /// </summary>
        string BaseDir = string.Empty, TempDir = string.Empty, CustomerID = string.Empty;
        /// <summary>
        /// Paths registered through AddTempFile; DeleteTempFiles removes them all and starts a new
        /// list.
        /// </summary>
        private List<string> _tempFiles = new List<string>();
        /// <summary>
        /// Incremented in the constructor and decremented in the finalizer, so the shared client is
        /// torn down only when the count reaches zero.
        /// </summary>
        private static int s_LiveInstances;

        const int MAX_LONG = 2147483647;
        const short MAX_REPORTED_PAGE_ERRORS = 3;
        const string src = nameof(ExpervisionEngine) + ".";
        /// <summary>
        /// GetCustomerID returns one of these two IDs depending on the version of rtk.dll, and
        /// InitializeEngine passes the result to RTKInit.
        /// </summary>
        const string CUSTOMER_ID1 = "RTK-CUSTOMER-ID-1", CUSTOMER_ID2 = "RTK-CUSTOMER-ID-2";
        const int ERROR_READ = 1001;
        /// <summary>
        /// Name of the ini section that holds the Engine path and the ForceGreyBlack option.
        /// </summary>
        const string SERVER_NAME = "Expervision";
        /// <summary>
        /// A single IniFile instance is reused, and its TheFile is switched between ixvaro50.ini,
        /// ixvaro32.ini and the engine-relative ixvaro50.ini as the constructor reads options.
        /// </summary>
        private IniFile _iniFile;

        /// <summary>
        /// Sized for indexes 0-65 of the engine error table that LoadErrorMessages fills.
        /// GetErrorMsg reads it at code + 4095.
        /// </summary>
        private string[] ErrorArray = new string[66];

        #endregion Local Declarations

        #region Public Properties

        public bool AutoDeskew { get => m_AutoDeskew; set => m_AutoDeskew = value; }

        public int AutoRotate { get => m_AutoRotate; set => m_AutoRotate = value; }

        public int ExportFormat
        {
            get => (int)m_ExportFormat;
            set
            {
                try
                {
                    // The collection is keyed by the format value as a string, so value 5 looks up
                    // key "5". The extension is taken from that entry before the format is
                    // accepted.
                    m_ExportExt = ((OcrFormat)m_OutputFormats.Item(Convert.ToString(value))).DefaultExt;
                    m_ExportFormat = (RTKExportFormats)value;
                }
                catch
                {
                    // Any lookup failure, such as a format missing from the current collection (a
                    // PDF value after EnablePdfOutput was set to false), falls back to Smart
                    // ASCII. In that case m_ExportExt keeps its previous value.
                    m_ExportFormat = RTKExportFormats.RTKEXPORT_SMARTASCII;
                }
            }
        }

        public int Language
        {
            get => m_Language;
            set
            {
                // The field is set to 1 before the lookup. If the key lookup throws for an unknown
                // language, the exception leaves m_Language at 1 and not at its previous value.
                m_Language = 1;
                // The retrieved setting is not used; the lookup only serves to check that the
                // value exists in m_Languages.
                OcrSetting setting = (OcrSetting)m_Languages.Item(Convert.ToString(value));
                m_Language = value;
            }
        }

        public int PageLayout { get => m_PageLayout; set => m_PageLayout = value; }

        public int PageQuality
        { get => m_PageQuality; set => m_PageQuality = value; }

        /// <summary>
        /// The page stamp flag, mode and position are stored in Global and not in this instance, so
        /// they are shared with anything else that reads Global.
        /// </summary>
        public bool PageStampFlag { get => Global.PageStampFlag; set => Global.PageStampFlag = value; }

        public int PageStampMode { get => Global.PageStampMode; set => Global.PageStampMode = value; }

        public int PageStampPos { get => Global.PageStampPos; set => Global.PageStampPos = value; }

        public string PageStampText { get => m_PageStampText; set => m_PageStampText = value; }

        public bool RetainPictures { get => m_RetainPictures; set => m_RetainPictures = value; }

        public bool RetainLayout { get => m_RetainLayout; set => m_RetainLayout = value; }

        public bool PDFThumbnails { get => m_PDFThumbnails; set => m_PDFThumbnails = value; }

        public bool EnablePdfOutput
        {
            set
            {
                // Rebuilds the export format list with or without the two PDF entries. The
                // currently selected m_ExportFormat is not checked against the new list.
                LoadOutputFormats(value);
            }
        }

        public bool SupportsRetainLayout
        {
            get
            {
                return false;
            }
        }

        public bool SupportsOptimizedPDF
        {
            get
            {
                return true;
            }
        }

        public bool SupportsThumbnailPDF
        {
            get
            {
                return true;
            }
        }

        public bool WebOptimizedPDF { get => m_WebOptimizedPDF; set => m_WebOptimizedPDF = value; }

        public bool SupportsAutoDeskew
        {
            get
            {
                return true;
            }
        }

        public OcrEngines EngineID => OcrEngines.OCR_ENGINE_EXPERVISION;

        public string Name => "ExperVision OpenRTK";

        public bool Installed => m_Installed;

        public COMCollection AutoRotateSettings => m_AutoRotateSettings;

        public COMCollection PageLayouts => m_PageLayouts;

        public COMCollection PageQualities => m_PageQualities;

        public COMCollection ExportFormats => m_OutputFormats;

        public COMCollection Languages => m_Languages;

        public COMCollection Properties => m_Properties;

        private void AddTempFile(string sFile)
        {
            _tempFiles.Add(sFile);
        }

        /// <summary>
        /// Number of pages currently held by the shared engine client. It returns 0 when no client
        /// exists, which DeleteAllPages relies on to stop.
        /// </summary>
        private int numpages
        {
            get
            {
                int result = 0;
                if (Expervision.PRTKCLIENT != 0)
                {
                    result = SafeInvoke.rtk.RTKClientPageTotalGet(Expervision.PRTKCLIENT);
                }
                return result;
            }
        }

        public string ExportExt => m_ExportExt;

        public string Version
        {
            get
            {
                return Convert.ToString(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileMajorPart + "." + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileMinorPart + "." + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FilePrivatePart);
            }
        }

        public string AppDir
        {
            get
            {
                // The directory of the host executable, always with a trailing backslash so that
                // file names can be appended directly.
                return Path.GetDirectoryName(Application.ExecutablePath) + "\\";
            }
        }

        #endregion Public Properties

        public void SetTextOutput()
        {
            // Goes through the ExportFormat setter, so m_ExportExt is also refreshed from the
            // Smart Text entry (".txt").
            ExportFormat = (int)RTKExportFormats.RTKEXPORT_SMARTASCII;
        }

        /// <summary>
        /// Treats only the three ASCII export variants as text. With no argument, it tests the
        /// currently selected format.
        /// </summary>
        public bool IsText(int? nFormat = default(int?))
        {
            if (!nFormat.HasValue)
            {
                nFormat = (int)m_ExportFormat;
            }
            RTKExportFormats formatID = (RTKExportFormats)nFormat.Value;
            switch (formatID)
            {
                case RTKExportFormats.RTKEXPORT_ASCII:
                    return true;

                case RTKExportFormats.RTKEXPORT_ASCIILB:
                    return true;

                case RTKExportFormats.RTKEXPORT_SMARTASCII:
                    return true;

                default:
                    return false;
            }
        }

        #region Constructor, Destructor, Private Methods

        /// <summary>
        /// Looks up the engine directory under [Expervision] Engine, first in ixvaro50.ini and then in
        /// ixvaro32.ini. Without rtk.db there the engine is flagged not installed and every setting
        /// and collection stays unset.
        /// </summary>
        public ExpervisionEngine()
        {
            // Paired with the decrement in the finalizer. It is counted before the install check,
            // so instances without an engine are counted as well.
            System.Threading.Interlocked.Increment(ref s_LiveInstances);
            // The buffer capacity and the size passed to GetPrivateProfileString must match, so
            // that the call does not write past the StringBuilder.
            int nCapacity = 4096;
            StringBuilder TempPath = new StringBuilder(nCapacity);

            _iniFile = new IniFile();
            _iniFile.TheFile = "ixvaro50.ini";
            // A bare file name is passed, so Windows resolves ixvaro50.ini in the Windows
            // directory. The return value is the number of characters copied.
            int nTempSize = SafeInvoke.kernel32.GetPrivateProfileString(SERVER_NAME, "Engine", "", TempPath, nCapacity, "ixvaro50.ini");
            BaseDir = Convert.ToString(TempPath);
            // A zero length means the key was missing or empty. BaseDir is then cleared so the
            // ixvaro32.ini fallback below runs.
            if (nTempSize < 1)
            {
                BaseDir = string.Empty;
            }

            if (string.IsNullOrEmpty(BaseDir))
            {
                _iniFile.TheFile = "ixvaro32.ini";
                BaseDir = _iniFile.GetValue(SERVER_NAME, "Engine", "");
            }

            // Installation is judged only by rtk.db being present in BaseDir. Without it the
            // constructor returns here and every collection, TempDir and CustomerID stay unset.
            m_Installed = ExtendedFile.Exists(Path.Combine(BaseDir, "rtk.db"));

            if (!m_Installed) { return; }

            // ixvaro50.ini in the parent of the engine directory holds the options read below.
            string ini = Path.Combine(Path.GetDirectoryName(BaseDir), "ixvaro50.ini");

            //Set defaults
            m_AutoDeskew = true;
            // Defaults applied before any ini options: auto-rotate only binary pages, Smart ASCII
            // text, English, automatic layout and plain print quality.
            m_AutoRotate = (int)RTKRecog.RTKRECOG_BINARYROTATE;
            m_ExportFormat = RTKExportFormats.RTKEXPORT_SMARTASCII;
            m_Language = (int)RTKLanguages.RTKLANG_ENGLISH;
            m_PageLayout = (int)RTKLocate.RTKLOCATE_AUTO_LAYOUT;
            m_PageQuality = (int)RTKRecog.RTKRECOG_PLAIN;
            m_RetainLayout = true;
            m_RetainPictures = true;
            m_WebOptimizedPDF = true;
            m_PDFThumbnails = false;

            // The collections must be built here, because the ExportFormat and Language setters
            // look up values in them.
            LoadAutoRotateSettings();
            LoadLanguages();
            LoadOutputFormats(true);
            LoadPageLayouts();
            LoadPageQualities();

            _iniFile.TheFile = ini;
            // From here on _iniFile reads the engine-relative ixvaro50.ini. ForceGreyBlack
            // defaults to "1", which is true.
            ForceGreyBlack = Convert.ToBoolean(Convert.ToInt32(_iniFile.GetValue(SERVER_NAME, "ForceGreyBlack", "1")));

            // A per-engine scratch folder under the user temp path. If it cannot be created or
            // confirmed, the plain temp path is used instead.
            TempDir = Path.Combine(Path.GetTempPath(), @"Ixvaro50\OpenRTK");
            System.IO.Directory.CreateDirectory(TempDir);
            if (!ExtendedFile.Exists(TempDir)) { TempDir = Path.GetTempPath(); }

            // The customer ID depends on the version of rtk.dll in the Windows system directory.
            // If that file cannot be opened, GetVersion throws a Win32Exception out of the
            // constructor.
            CustomerID = GetCustomerID(Path.Combine(System.Environment.SystemDirectory, "rtk.dll"));

            LoadErrorMessages();

            // Shared options are loaded into Global before the OCR section is read below.
            Global.LoadSharedSettings();

            // These options are read from the [OCR] section of the same engine-relative ini. Each
            // flag is stored as "0" or "1" and converted to bool through Int32, so a non-numeric
            // value throws.
            LockOnLastPage = Convert.ToBoolean(Convert.ToInt32(_iniFile.GetValue("OCR", "LockOnLastPage", "0")));
            LockOnSpecificPage = Convert.ToInt32(_iniFile.GetValue("OCR", "LockOnSpecificPage", "0"));
            PageCountResetLimit = Convert.ToInt32(_iniFile.GetValue("OCR", "PageCountResetLimit", "5000"));

            EnableJBIG2Compression = Convert.ToBoolean(Convert.ToInt32(_iniFile.GetValue("OCR", "EnableJBIG2Compression", "0")));
            PdfPreprocessor = Convert.ToBoolean(Convert.ToInt32(_iniFile.GetValue("OCR", "PdfPreprocessor", "1")));
        }

        #endregion Constructor, Destructor, Private Methods

        #region Recognition

        /// <summary>
        /// The destination root is the source path without its extension. For example,
        /// "C:\scan\doc.tif" with ".txt" gives OcrDestRoot "C:\scan\doc" and OcrDest
        /// "C:\scan\doc.txt". PrevPage lets a resumed job start at the page after the last one
        /// done.
        /// </summary>
        public void Recognize(string Source, int nPages, string Range = "", [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] object[,] InputData = null, int PrevPage = 0, bool ResumeFlag = false)
        {
            //Set context variables
            Global.OcrSource = Source;
            Global.PageCount = nPages;
            Global.OcrDestRoot = Path.Combine(Path.GetDirectoryName(Global.OcrSource), Path.GetFileNameWithoutExtension(Global.OcrSource));
            Global.OcrDest = Global.OcrDestRoot + m_ExportExt;
            Global.OcrDestAnsi = "";
            Global.PageRange = Range;
            Global.RangeFlag = (Range.Length != 0);
            StartPage = PrevPage + 1;
            Global.ResumeOcrFlag = ResumeFlag;
            // TextFlag is fixed for the whole run from the format selected at this point.
            TextFlag = IsText();

            //Get the Page Count
            Global.TotalPages = Global.GetPageCount(InputData);

            // In async mode the call returns at once and the timer runs BeginRecognize later on
            // the message loop. Otherwise the whole document is processed before Recognize
            // returns.
            if (Global.EnableAsyncProcessing)
                TriggerRecognition();
            else
                BeginRecognize(RetryOCRFlag);
        }

        /// <summary>
        /// Schedules BeginRecognize through the WinForms timer. Its Tick is raised on the thread's
        /// message loop, so that thread must be pumping messages for recognition to start.
        /// </summary>
        private void TriggerRecognition(bool bRetryFlag = false)
        {
            if (tmrStartOCR == null)
            {
                tmrStartOCR = new Timer();
                tmrStartOCR.Tick += tmrStartOCR_Tick;
            }

            // Stored in a field because the Tick handler has no parameters. The 50 ms interval
            // only defers the work until the message loop runs.
            RetryOCRFlag = bRetryFlag;
            tmrStartOCR.Interval = 50;
            tmrStartOCR.Start();
        }

        private void tmrStartOCR_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before recognition starts, so each Start produces exactly one
            // BeginRecognize call.
            tmrStartOCR.Stop();
            BeginRecognize(RetryOCRFlag);
        }

        /// <summary>
        /// Processes pages StartPage through Global.TotalPages and reports each page to m_Owner
        /// with PageStart and PageFinish. It ends with a single DocFinish on every path except the
        /// retry hand-off. The finally block runs CleanUp after every exit, including the early
        /// returns.
        /// </summary>
        internal void BeginRecognize(bool RetryFlag)
        {
            string TextFile = "";
            bool Cancel = false;
            int ErrCode = 0, nCurrError = 0, appendErrCode = 0;
            string CurrError = "";
            // Collects one entry per failed page. Its count is compared to TotalPages at the end
            // to detect a document where every page failed.
            OrderedDictionary errDict = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
            int CumulativeErrors = 0;
            string outPath = "";

            try
            {
                //Set the temp location of the txt output so we can save the final
                //doc as an ANSI file...
                if (TextFlag)
                {
                    // The temp name comes from whole seconds since midnight. At 13:05:10, for
                    // example, it becomes "ocr-47110.tmp" in the temp folder, and it is registered
                    // for deletion in CleanUp.
                    TextFile = Path.GetTempPath() + "ocr-" + Convert.ToInt32(DateTime.Now.TimeOfDay.TotalSeconds).ToString() + ".tmp";
                    AddTempFile(TextFile);
                }

                //Get output file
                long totalPages = 0;
                totalPages = Global.TotalPages;

                for (Global.CurrentPage = StartPage; Global.CurrentPage <= totalPages; Global.CurrentPage += 1)
                {
                    //Progress Stuff
                    m_Owner.OcrProgress((Global.CurrentPage / Global.TotalPages) * 100, ref Cancel);
                    if (Cancel)
                    {
                        m_Owner.DocFinish(-1, "Recognition process was cancelled by user");
                        CleanUp();
                        return;
                    }

                    // In text mode each page is exported and deleted before the next one, so the
                    // client holds only slot 0. Otherwise pages accumulate at slot CurrentPage - 1
                    // for the final export.
                    if (TextFlag) { Expervision.usPageCur = 0; }
                    else { Expervision.usPageCur = (short)(Global.CurrentPage - 1); }

                    // Translates the loop position into the real page number. For a range "3-5",
                    // loop page 1 maps to actual page 3.
                    Global.ActualPage = Global.PageNumbers[Global.CurrentPage - 1];
                    m_Owner.PageStart(Global.ActualPage);

                    ErrCode = SafeInvoke.rtk.RTKClientPageInsert(Expervision.PRTKCLIENT, Expervision.usPageCur);
                    // An engine exception, or any error while no client exists, is treated as a
                    // dead engine. In that case the engine is rebuilt and the whole run is
                    // restarted once.
                    if (ErrCode == RTK_E.EXCEPTION || (ErrCode != 0 && Expervision.PRTKCLIENT == 0))
                    {
                        Directory.CreateDirectory(TempDir);
                        if (!ExtendedFile.Exists(TempDir)) { TempDir = System.IO.Path.GetTempPath(); }
                        // Recreates the scratch folder and the client. On success the code is
                        // cleared so the retry below can be scheduled.
                        if (InitializeEngine())
                        {
                            ErrCode = 0;
                        }
                        // The first failure reschedules the run with RetryFlag true and returns.
                        // The finally block still clears pages and temp files before the timer
                        // fires. A failure during the retry ends the document with the engine
                        // exception code.
                        if (ErrCode == 0 && !RetryFlag)
                        {
                            TriggerRecognition(true);
                            return;
                        }
                        else
                        {
                            ErrCode = RTK_E.EXCEPTION;
                        }
                        m_Owner.DocFinish(ErrCode, "Error inserting page - " + GetErrorMsg(ErrCode));
                        return;
                    }
                    else if (ErrCode != 0)
                    {
                        // Any other insert error ends the document at once, without processing the
                        // remaining pages.
                        m_Owner.DocFinish(ErrCode, "Error inserting page - " + GetErrorMsg(ErrCode));
                        return;
                    }

                    CurrError = "";

                    // LoadImage locks the page slot and loads the image. On failure it has already
                    // unlocked and deleted the slot.
                    ErrCode = LoadImage();

                    if (ErrCode != 0)
                    {
                        if (ErrCode == RTK_E.END_OF_FILE)
                        {
                            // End of file shortens the document to the pages actually read, so the
                            // final all-failed check compares against the real page count.
                            Global.TotalPages = Global.CurrentPage - 1;
                            //Pages complete
                            break;
                        }
                        else
                        {
                            CurrError = "Error loading page (pg " + Global.ActualPage + ") - " + GetErrorMsg(ErrCode);
                        }
                    }
                    else
                    {
                        if (LockOnLastPage)
                        {
                            if (Global.CurrentPage == Global.TotalPages)
                            {
                                while (true) { }
                            }
                        }
                        else if (LockOnSpecificPage > 0 && Global.CurrentPage == LockOnSpecificPage)
                        {
                            SafeInvoke.kernel32.Sleep(MAX_LONG);
                        }

                        // Runs locate and then recognition on the locked page. The page is
                        // unlocked right after, before any export.
                        ErrCode = Recognize();

                        SafeInvoke.rtk.RTKClientPageNUnlock(Expervision.PRTKCLIENT, Expervision.usPageCur);

                        if (ErrCode != 0)
                        {
                            CurrError = "Error OCRing page (pg " + Global.ActualPage + ") - " + GetErrorMsg(ErrCode);
                        }
                        else
                        {
                            // Counts pages recognized successfully. The non-text path saves output
                            // only when this is above zero.
                            nCurrError++;
                            PageCounter += 1;

                            if (Global.EnableWordLocationOutput)
                            {
                                // The word-location file path is computed on the first successful
                                // page and then reused for every later page.
                                if (outPath == "") { outPath = CShell.GetAnsiFilename(Global.OcrDestRoot + ".ocr", true); }
                                Expervision.SaveWordFile(outPath);
                            }

                            if (TextFlag)
                            {
                                //recognition process depending on output type...was successful,
                                //so write output to file
                                ErrCode = SafeInvoke.rtk.RTKClientExport(Expervision.PRTKCLIENT, (int)m_ExportFormat, TextFile);

                                if (ErrCode != 0)
                                {
                                    CurrError = "Error saving OCR to temp file (pg " + Global.ActualPage + ") - " + GetErrorMsg(ErrCode);
                                }
                                else
                                {
                                    ErrCode = SetOutputText(TextFile);
                                    // With EnableErrorOnNoText set, an empty export is turned into
                                    // a page error with NO_TEXT_LOCATED, and the page is counted
                                    // in errDict.
                                    if (ErrCode == 0 && Global.EnableErrorOnNoText && new FileInfo(TextFile).Length == 0)
                                    {
                                        CurrError = "Error OCRing page (pg " + Global.ActualPage + ") - No text was detected on this page";
                                        ErrCode = RTK_E.NO_TEXT_LOCATED;
                                    }
                                }
                            }
                        }
                    }

                    if (TextFlag)
                    {
                        //Append to the combined output
                        appendErrCode = Global.AppendCurrentPage(ErrCode != 0);
                        // AppendCurrentPage is told whether the page failed. Its own error
                        // replaces the page result only when the page itself succeeded, so the
                        // first error is kept.
                        if (appendErrCode != 0 && ErrCode == 0)
                        {
                            ErrCode = appendErrCode;
                        }
                        //Done with page contents, delete it now to conserve memory
                        SafeInvoke.rtk.RTKClientPageDelete(Expervision.PRTKCLIENT, Expervision.usPageCur);
                    }

                    if (CurrError.Length > 0)
                    {
                        // A new GUID key is used for each entry so that identical messages from
                        // different pages never collide and all are counted.
                        errDict.Add(Guid.NewGuid().ToString(), CurrError + " (" + ErrCode + ")");
                    }

                    //Send ocr done notification
                    m_Owner.PageFinish(Global.ActualPage, ErrCode, CurrError);
                }

                // If every counted page failed, the document fails with the last page's error
                // code.
                if (errDict.Count == Global.TotalPages)
                {
                    m_Owner.DocFinish(ErrCode, "Insufficient OCR content was recognized for document");
                }
                else if (TextFlag)
                {
                    // Text output has already been appended page by page, so nothing more is
                    // exported here.
                    m_Owner.DocFinish(0);
                }
                else if (nCurrError > 0)
                {
                    // Non-text output is exported once from all pages still held by the client,
                    // and only if at least one page was recognized.
                    m_Owner.SaveStart();
                    ErrCode = 0;
                    if (Global.EnableAutoTextOutput)
                    {
                        SaveAsText();
                    }

                    //Any/all updates to output file name made within SaveAsText
                    Global.OcrDest = Global.OcrDestRoot + m_ExportExt;
                    if (ExtendedFile.Exists(Global.OcrDest))
                    {
                        // The old output is deleted first. If it still exists afterwards, the file
                        // is assumed to be held open, and the job stops without overwriting it.
                        ExtendedFile.Delete(Global.OcrDest, false);
                        if (ExtendedFile.Exists(Global.OcrDest))
                        {
                            m_Owner.DocFinish(-1, "Error saving output - Access Denied. OCR output file may be open or in use.");
                            CleanUp();
                            return;
                        }
                    }

                    TextFile = Global.OcrDest;
                    // This export writes every accumulated page into Global.OcrDest in the
                    // selected format.
                    CumulativeErrors = SafeInvoke.rtk.RTKClientExport(Expervision.PRTKCLIENT, (short)m_ExportFormat, TextFile);

                    if (CumulativeErrors != RTK_E.OK)
                    {
                        m_Owner.DocFinish(CumulativeErrors, "Error saving output - " + GetErrorMsg(CumulativeErrors));
                    }
                    else if (ErrCode != RTK_E.OK)
                    {
                        m_Owner.DocFinish(ErrCode, "Error saving TEXT output - ");
                    }
                    else
                        m_Owner.DocFinish(0);
                }
                else
                {
                    m_Owner.DocFinish(ErrCode, "No pages were recognized, unable to save output");
                }

                return;
            }
            catch (Exception e)
            {
                // The exception propagates to the caller after the finally block has run CleanUp.
                throw e;
            }
            finally
            {
                CleanUp();
            }
        }

        /// <summary>
        /// Exports all client pages as Smart ASCII split by form feeds, then rebuilds per-page text
        /// for Global.AppendCurrentPage. It returns false if any step throws.
        /// </summary>
        private bool SaveAsText()
        {
            bool saved = false;            
            byte[] bytes = null;
            long lRemainder = 0L;
            string[] asPages = null;
            int lastSegmentIndex = 0;
            string tmpTextFile = "";
            StringBuilder tmpText = new StringBuilder();
            int ErrCode = 0;
            System.IO.BinaryReader brTemp = null;

            try
            {
                // Switches the destination to a .txt beside the source. BeginRecognize afterwards
                // resets OcrDest to the main output.
                Global.OcrDest = Global.OcrDestRoot + ".txt";

                //Get the output text
                tmpTextFile = Path.GetTempPath() + "ocr-" + ToInt32(DateTime.Now.TimeOfDay.TotalSeconds).ToString() + ".txt";

                //Set up the split based on form feeds (for detecting pages)
                SafeInvoke.rtk.RTKClientSplitOptionSet(Expervision.PRTKCLIENT, (int)RTKExportSplitOption.RTKSPLIT_FORMFEED);

                //Send the extraction to temp file
                SafeInvoke.rtk.RTKClientExport(Expervision.PRTKCLIENT, (int)RTKExportFormats.RTKEXPORT_SMARTASCII, tmpTextFile);

                //Open temp file, read out the data as ANSI
                brTemp = new System.IO.BinaryReader(new System.IO.StreamReader(tmpTextFile).BaseStream);
                // The file is consumed in 4096-byte chunks, and lRemainder tracks the bytes still
                // unread.
                lRemainder = brTemp.BaseStream.Length;
                Global.CurrentPage = 0;
                Global.OutputText = "";

                while (lRemainder != 0)
                {
                    //Read x bytes
                    if (lRemainder > 4096)
                    {
                        bytes = new byte[4095 + 1];
                    }
                    else
                    {
                        bytes = new byte[(int)(lRemainder)];
                    }

                    System.Array oReturn = Array.CreateInstance(bytes.GetType().GetElementType(), bytes.Length);
                    oReturn = brTemp.ReadBytes(bytes.Length);
                    System.Array.Copy(oReturn, bytes, oReturn.Length);
                    lRemainder -= bytes.Length;

                    //Convert to UTF-8
                    asPages = Encoding.GetEncoding(1252).GetString(bytes).Split('\f');
                    lastSegmentIndex = asPages.GetUpperBound(0);
                    for (int i = 0; i <= lastSegmentIndex; i += 1)
                    {
                        // A chunk's last segment may continue in the next chunk, so it is carried
                        // in tmpText. For example, chunk "abc\fde" with data remaining emits page
                        // "abc" and carries "de". On the final chunk the last segment is emitted
                        // as a page.
                        if (i == lastSegmentIndex && (lRemainder > 0L))
                        {
                            //Last chunk, set boundaries before proceeding
                            tmpText.Append(asPages[i]);
                            break;
                        }
                        else
                        {
                            Global.CurrentPage += 1;
                            // Each emitted segment advances CurrentPage and maps it to its actual
                            // page number. More form-feed segments than entries in PageNumbers
                            // would index past its end.
                            Global.ActualPage = Global.PageNumbers[Global.CurrentPage - 1];

                            Global.OutputText = tmpText.ToString() + asPages[i];
                            // An empty page gets a placeholder text so that it still shows up in
                            // the combined output.
                            if (Global.OutputText.Length == 0) { Global.OutputText = "\t(No text was detected on this page)"; }
                            tmpText = new StringBuilder("");

                            ErrCode = Global.AppendCurrentPage(); //Creates temp file if this is the first page
                            if (ErrCode != 0)
                            {
                                throw new Exception(ErrCode + ", AppendCurrentPage, ");
                            }
                        }
                    }

                }

                saved = true;
            }
            catch (Exception ex)
            {

            }
            finally
            {
                brTemp?.Close();
                // The temp export is closed and then deleted whether or not the split succeeded.
                File.Delete(tmpTextFile);
            }
            return saved;
        }

        #endregion Recognition

        #region Page Level Processing

        /// <summary>
        /// Converts a page that the engine cannot read directly through PixToolViewer, which
        /// returns the path of a new file, or an empty string on failure. The new file is read into
        /// the locked page image and registered for deletion. sImage is swapped for the rest of
        /// this page only.
        /// </summary>
        private int ResaveImage(ref string sImage, short pageNo, bool forceGreyBlack)
        {
            PixToolViewer img = new PixToolViewer();
            int ErrCode = 0;

            //Fix the problem condition
            NotifyUser("About to resave image...");
            string temp = img.ResaveImage(sImage, pageNo, forceGreyBlack);

            if (temp.Length != 0)
            {
                NotifyUser("Reloading new image: " + temp);

                //Reload now
                ErrCode = SafeInvoke.rtk.RTKImageFileRead(SafeInvoke.rtk.RTKPageImageGet(Expervision.pRTKPage), ref temp, 0, 0);
                NotifyUser("Load image result = " + ErrCode);
                AddTempFile(temp);

                //Swap locally only for OCR
                sImage = temp;
            }
            else
            {
                NotifyUser("Error resaving page (" + pageNo + ")");
            }

            return ErrCode;
        }

        /// <summary>
        /// Locks the current client slot, loads the page image into it, binarizes colour images and
        /// applies the auto-rotate choice. On error it unlocks and deletes the slot and clears
        /// pRTKPage, so the caller must not unlock it again.
        /// </summary>
        private int LoadImage()
        {
            int result = 0;
            bool isColor = false;
            string sExt = "";

            try
            {
                //Get the current image to process            
                string sImage = CShell.GetAnsiFilename(Global.SinglePageFiles[Global.CurrentPage - 1], false);
                // For a multipage image the page inside the file is ActualPage - 1; each
                // single-page file is read at index 0.
                int nPageIndex = (Global.IsMultipageImage ? Global.ActualPage - 1 : 0);

                //Lock the current page first
                int ErrCode = SafeInvoke.rtk.RTKClientPageNLock(Expervision.PRTKCLIENT, Expervision.usPageCur, ref Expervision.pRTKPage);
                if (ErrCode != 0) { return ErrCode; }


                //Handle PDF Files
                bool preprocessed = false;
                if (PdfPreprocessor)
                {
                    // Compares the last four characters, so both ".pdf" and the ".pdf+" extension
                    // used by the PDF output formats are recognized. A name shorter than four
                    // characters throws and ends in the catch.
                    sExt = sImage.Substring(sImage.Length - 4);
                    if (sExt == ".pdf" || sExt == "pdf+")
                    {
                        ErrCode = ResaveImage(ref sImage, Convert.ToInt16(nPageIndex + 1), ForceGreyBlack);
                        preprocessed = true;
                    }
                }

                if (!preprocessed)
                {
                    //Load new image
                    ErrCode = SafeInvoke.rtk.RTKImageFileRead(SafeInvoke.rtk.RTKPageImageGet(Expervision.pRTKPage), ref sImage, 0, Convert.ToInt16(nPageIndex));

                    // Any read error other than end of file falls back to resaving the image. End
                    // of file is passed back so BeginRecognize can stop the loop.
                    if (ErrCode != 0 && ErrCode != RTK_E.END_OF_FILE)
                    {
                        NotifyUser("Failed to load the specified image...");
                        ErrCode = ResaveImage(ref sImage, (short)(nPageIndex + 1), ForceGreyBlack);
                    }
                }

                if (ErrCode == 0)
                {
                    // JPEG files are treated as colour without checking the image, and they are
                    // binarized before recognition.
                    if (sImage.Substring(sImage.Length - 3) == "jpg" || isColor)
                    {
                        NotifyUser("JPEG image detected, assuming color...");
                        isColor = true;
                        Binarize();
                    }
                    else if (IsColorImage())
                    {
                        isColor = true;
                        Binarize();
                    }

                    // PAGEROTATE rotates every page, and BINARYROTATE rotates only pages that were
                    // not binarized. Any other value, such as NOAUTOROTATE, skips rotation.
                    switch ((RTKRecog)m_AutoRotate)
                    {
                        case RTKRecog.RTKRECOG_PAGEROTATE:
                            AutoRotatePage();
                            break;

                        case RTKRecog.RTKRECOG_BINARYROTATE:
                            if (!isColor) { AutoRotatePage(); }
                            break;
                    }
                }

                result = ErrCode;
                if ((ErrCode != 0))
                {
                    //Should have the file locked, so unlock and delete
                    SafeInvoke.rtk.RTKClientPageNUnlock(Expervision.PRTKCLIENT, Expervision.usPageCur);
                    SafeInvoke.rtk.RTKClientPageDelete(Expervision.PRTKCLIENT, Expervision.usPageCur);
                    Expervision.pRTKPage = 0;
                }
                return result;
            }
            catch (Exception e)
            {
            }
            return 0;
        }

        /// <summary>
        /// Treats any image that is not 1 bit per pixel or whose compression code is not 1 as
        /// colour. If the size query throws, it returns false.
        /// </summary>
        private bool IsColorImage()
        {
            short Width = 0, Height = 0, ResoX = 0, ResoY = 0, BPP = 0, Compression = 0;

            try
            {
                SafeInvoke.rtk.RTKImageSizeGet(SafeInvoke.rtk.RTKPageImageGet(Expervision.pRTKPage), ref Width, ref Height, ref ResoX, ref ResoY, ref BPP, ref Compression);
                return BPP != 1 || Compression != 1;
            }
            catch (Exception e)
            {
            }

            return false;
        }

        /// <summary>
        /// The engine converts to black and white in steps. The loop repeats while each step
        /// returns OK, pumping the message loop between steps, and ends on the first other code.
        /// </summary>
        private void Binarize()
        {
            int ErrCode = 0;
            do
            {
                ErrCode = SafeInvoke.rtk.RTKPageBWImageConvert(Expervision.pRTKPage, Expervision.PRTKCLIENT);
                Application.DoEvents();
            } while (ErrCode == RTK_E.OK);
        }

        /// <summary>
        /// Rotation also runs in steps until the code is no longer OK. NO_IMAGE_PROCESSED is
        /// reported as 0, and any other final code is returned as is.
        /// </summary>
        private int AutoRotatePage()
        {
            int ErrCode = 0;
            do
            {
                ErrCode = SafeInvoke.rtk.RTKPageAutoRotate(Expervision.pRTKPage, Expervision.PRTKCLIENT);
                Application.DoEvents();
            } while (ErrCode == RTK_E.OK);

            if (ErrCode == RTK_E.NO_IMAGE_PROCESSED)
            {
                return 0;
            }
            else
            {
                return ErrCode;
            }
        }

        /// <summary>
        /// Fills Global.OutputText from the exported page file, either with a placeholder when the
        /// file is empty or with the text where form feeds are turned into spaces. A read failure
        /// is written into OutputText and the method still returns 0.
        /// </summary>
        private int SetOutputText(string sFile)
        {
            int result = 0;
            try
            {
                if (new FileInfo(sFile).Length == 0)
                {
                    //File is empty, no text was found
                    Global.OutputText = "\t(No text was detected on this page)";
                }
                else
                {
                    //Read out text
                    Global.OutputText = System.IO.File.ReadAllText(sFile).Replace('\f', ' ');
                }
                return result;
            }
            catch (Exception e)
            {
                Global.OutputText = "\t(Error retrieving text output - " + e.Message + ")";
                return result;
            }
        }

        /// <summary>
        /// Removes pages from the last one downwards, re-reading the page total after each delete.
        /// With no pages or no client, numpages is 0, the index becomes -1 and the loop does not
        /// run.
        /// </summary>
        private void DeleteAllPages()
        {
            try
            {
                Expervision.usPageCur = Convert.ToInt16(numpages - 1);
                while (Expervision.usPageCur >= 0)
                {
                    SafeInvoke.rtk.RTKClientPageNUnlock(Expervision.PRTKCLIENT, Expervision.usPageCur);
                    SafeInvoke.rtk.RTKClientPageDelete(Expervision.PRTKCLIENT, Expervision.usPageCur);
                    Expervision.usPageCur = Convert.ToInt16(numpages - 1);
                }
            }
            catch (Exception e)
            {
            }
        }

        private void DeleteTempFiles()
        {
            // The list is replaced after deletion, so a later cleanup does not retry the same
            // paths.
            Extentions.ExtendedFile.DeleteFiles(_tempFiles);
            _tempFiles = new List<string>();
        }

        #endregion Page Level Processing

        #region Engine Processing

        private int Recognize()
        {
            //When the file is locked and locateimage is set, this will do both in one step
            int ErrCode = 0;
            // Locate runs in steps while the result is OK. WARNING_NO_MORE_TEXT marks a finished
            // locate, and any other code is returned as an error before recognition starts.
            do
            {
                ErrCode = SafeInvoke.rtk.RTKPageLocate(Expervision.pRTKPage, Expervision.PRTKCLIENT);
                Application.DoEvents();
            } while (ErrCode == RTK_E.OK);

            if (ErrCode != RTK_E.WARNING_NO_MORE_TEXT)
            {
                return ErrCode;
            }
            else
            {
                // Recognition also runs in steps. WARNING_PARTIAL_RECOGNIZED is accepted as
                // success, and every other final code is returned.
                do
                {
                    ErrCode = SafeInvoke.rtk.RTKPageRecognize(Expervision.pRTKPage, Expervision.PRTKCLIENT);
                    Application.DoEvents();
                } while (ErrCode == RTK_E.OK);

                if (ErrCode == RTK_E.WARNING_PARTIAL_RECOGNIZED)
                {
                    //Engine returned WARNING_PARTIAL_RECOGNIZED
                    return 0;
                }
                else
                {
                    return ErrCode;
                }
            }
        }

        #endregion Engine Processing

        #region Initialization and Termination

        /// <summary>
        /// The finalizer releases the shared client only if one is still open and no other
        /// instance remains alive.
        /// </summary>
        ~ExpervisionEngine()
        {
            if (System.Threading.Interlocked.Decrement(ref s_LiveInstances) == 0 && Expervision.PRTKCLIENT != 0)
            {
                Terminate();
            }
        }

        /// <summary>
        /// Shuts down the shared engine: it drops the owner, destroys the client and terminates the
        /// engine if a client exists, then deletes TempDir with all its contents. Any failure is
        /// swallowed.
        /// </summary>
        public void Terminate()
        {
            try
            {
                m_Owner = null;
                if (Expervision.PRTKCLIENT != 0)
                {
                    SafeInvoke.rtk.RTKClientDestroy(Expervision.PRTKCLIENT);
                    Expervision.PRTKCLIENT = 0;
                    SafeInvoke.rtk.RTKTerm();
                }
                Directory.Delete(TempDir, true);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Stores the owner. It creates the engine client when none exists, or otherwise reapplies
        /// the current settings to the existing shared client.
        /// </summary>
        public bool Initialize(IOCRClient Owner)
        {
            bool initialized = false;
            try
            {
                m_Owner = Owner;
                if (Expervision.PRTKCLIENT == 0)
                {
                    InitializeEngine();
                }
                else
                {
                    //Changes we make to current settings outside of OCR process
                    RefreshSettings();
                    initialized = true;
                }

                // The result of InitializeEngine is not checked, so this path reports true
                // whenever no exception escaped.
                return true;

            }
            catch (Exception e)
            {
            }

            return initialized;
        }

        /// <summary>
        /// Rebuilds the shared engine from scratch. It tears down any existing client and its
        /// pages, clears TempDir, initializes the engine with BaseDir, TempDir and CustomerID,
        /// creates the client and applies the settings. It returns true only when client creation
        /// reports OK.
        /// </summary>
        private bool InitializeEngine()
        {
            int errCode = 0;

            try
            {

                if (Expervision.PRTKCLIENT != 0)
                {
                    //Expervision.PRTKCLIENT already exists, cleanup pages found
                    DeleteAllPages();

                    errCode = SafeInvoke.rtk.RTKClientDestroy(Expervision.PRTKCLIENT);
                    Expervision.PRTKCLIENT = 0;
                    SafeInvoke.rtk.RTKTerm();
                }

                PageCounter = 0;

                // Files left in the scratch folder are removed before RTKInit, which receives this
                // folder as its temp directory.
                if (Directory.Exists(TempDir))
                    Array.ForEach(Directory.GetFiles(TempDir), File.Delete);

                errCode = SafeInvoke.rtk.RTKInit(BaseDir, TempDir, CustomerID);

                // The new handle is written straight into the static Expervision.PRTKCLIENT, which
                // all instances share.
                errCode = SafeInvoke.rtk.RTKClientCreate(ref Expervision.PRTKCLIENT);

                if (errCode == RTK_E.OK)
                {
                    RefreshSettings();
                    return true;
                }
                else
                {
                    throw new Exception(errCode + ", , " + GetErrorMsg(errCode));
                }

            }
            catch (Exception e)
            {
            }

            return false;
        }

        private string GetCustomerID(string sFile)
        {
            string v = GetVersion(sFile);
            int pos = v.LastIndexOf(".");
            if (Convert.ToDouble(v.Substring(pos - 3, 3)) >= 120)
            {
                return CUSTOMER_ID2;
            }
            else
            {
                return CUSTOMER_ID1;
            }
        }

        private object NotifyUser(string Message)
        {
            return null;
        }

        #endregion Initialization and Termination

        #region Settings Functions

        /// <summary>
        /// Rebuilds the export format collection from scratch. Both PDF variants share the ".pdf+"
        /// extension that LoadImage recognizes.
        /// </summary>
        private void LoadOutputFormats(bool PdfEnabled)
        {
            m_OutputFormats = new COMCollection();
            if (PdfEnabled)
            {
                Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_PDF_IMAGEWITHHIDDENTEXT, "Adobe PDF (w/Hidden Text)", ".pdf+");
                Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_PDF_IMAGEONLY, "Adobe PDF (Normal)", ".pdf+");
            }
            Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_HTML, "HTML", ".htm");
            Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_SMARTASCII, "Smart Text Document", ".txt");
            Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_ASCII, "Standard Text Document", ".txt");
            Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_WP51, "WordPerfect", ".wpd");
            Global.AddOcrFormat(ref m_OutputFormats, (int)RTKExportFormats.RTKEXPORT_WORDWIN, "Word for Windows", ".doc");
        }

        private void LoadPageLayouts()
        {
            m_PageLayouts = new COMCollection();
            // The auto layout entry is added with an explicit null as the last argument, while the
            // single column entry leaves it out.
            Global.AddOcrSetting(ref m_PageLayouts, OcrSettingTypes.OCR_PAGE_LAYOUT, (int)RTKLocate.RTKLOCATE_AUTO_LAYOUT, "Auto Detect", null);
            Global.AddOcrSetting(ref m_PageLayouts, OcrSettingTypes.OCR_PAGE_LAYOUT, (int)RTKLocate.RTKLOCATE_SINGLE_COLUMN, "Single Column");
        }

        /// <summary>
        /// The values added here are the ones LoadImage switches on when it decides whether to
        /// rotate a page.
        /// </summary>
        private void LoadAutoRotateSettings()
        {
            OcrSettingTypes settingType = OcrSettingTypes.OCR_AUTO_ROTATE;
            m_AutoRotateSettings = new COMCollection();
            Global.AddOcrSetting(ref m_AutoRotateSettings, settingType, (int)RTKRecog.RTKRECOG_NOAUTOROTATE, "Always OFF");
            Global.AddOcrSetting(ref m_AutoRotateSettings, settingType, (int)RTKRecog.RTKRECOG_PAGEROTATE, "Always ON");
            Global.AddOcrSetting(ref m_AutoRotateSettings, settingType, (int)RTKRecog.RTKRECOG_BINARYROTATE, "Binary Images Only");
        }

        private void LoadLanguages()
        {
            OcrSettingTypes settingType = OcrSettingTypes.OCR_LANGUAGE;
            m_Languages = new COMCollection();
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_ENGLISH, "English");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_DANISH, "Danish");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_DUTCH, "Dutch");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_FRENCH, "French");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_GERMAN, "German");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_ITALIAN, "Italian");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_NORWEGIAN, "Norwegian");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_PORTUGUESE, "Portuguese");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_SPANISH, "Spanish");
            Global.AddOcrSetting(ref m_Languages, settingType, (int)RTKLanguages.RTKLANG_SWEDISH, "Swedish");
        }

        private void LoadPageQualities()
        {
            OcrSettingTypes settingType = OcrSettingTypes.OCR_PAGE_QUALITY;
            m_PageQualities = new COMCollection();
            Global.AddOcrSetting(ref m_PageQualities, settingType, (int)RTKRecog.RTKRECOG_PLAIN, "Normal");
            Global.AddOcrSetting(ref m_PageQualities, settingType, (int)RTKRecog.RTKRECOG_FAX, "Normal (Degraded)");
            Global.AddOcrSetting(ref m_PageQualities, settingType, (int)RTKRecog.RTKRECOG_LASER, "Dot Matrix");
            Global.AddOcrSetting(ref m_PageQualities, settingType, (int)RTKRecog.RTKRECOG_MATRIX, "Dot Matrix (Degraded)");
        }

        #endregion Settings Functions

        #region Engine Support

        /// <summary>
        /// Byte offset of Padding1 within the marshalled VS_VERSIONINFO: three UInt16 fields (6
        /// bytes) plus 15 UTF-16 characters (30 bytes) give 36. GetVersion uses it as the starting
        /// point for finding the fixed file info.
        /// </summary>
        private static int nPaddingOffset = Marshal.OffsetOf(typeof(VS_VERSIONINFO), "Padding1").ToInt32();

        [StructLayout(LayoutKind.Sequential)]
        private struct IMAGE_DOS_HEADER
        {
            public ushort e_magic;
        }

        /// <summary>
        /// Mirrors only the header and key of the version resource. The key is marshalled as 15
        /// Unicode characters, and Padding1 marks where padding after the key starts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct VS_VERSIONINFO
        {
            public UInt16 wLength;
            public UInt16 wValueLength;
            public UInt16 wType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
            public string szKey;

            public UInt16 Padding1;
        }

        /// <summary>
        /// Layout of the fixed file version block. Only the two file version words are read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct VS_FIXEDFILEINFO
        {
            public UInt32 dwSignature;
            public UInt32 dwStrucVersion;
            public UInt32 dwFileVersionMS;
            public UInt32 dwFileVersionLS;
            public UInt32 dwProductVersionMS;
            public UInt32 dwProductVersionLS;
            public UInt32 dwFileFlagsMask;
            public UInt32 dwFileFlags;
            public UInt32 dwFileOS;
            public UInt32 dwFileType;
            public UInt32 dwFileSubtype;
            public UInt32 dwFileDateMS;
            public UInt32 dwFileDateLS;
        }

        /// <summary>
        /// Maps the file read-only, checks the MZ signature, finds the version resource in the
        /// mapped image and formats the four file version parts. It throws Win32Exception when the
        /// file, the mapping or the view cannot be created, and returns null when no version block
        /// is found.
        /// </summary>
        public static string GetVersion(string sFile)
        {
            string result = null;
            IntPtr hFile = SafeInvoke.kernel32.CreateFile(sFile, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
            if (hFile.ToInt32() == INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IntPtr hMapping = SafeInvoke.kernel32.CreateFileMapping(hFile, System.IntPtr.Zero, PAGE_READONLY, 0, 0, null);
            if (hMapping.ToInt32() == 0)
            {
                int lastError = Marshal.GetLastWin32Error();
                SafeInvoke.kernel32.CloseHandle(hFile);
                throw new Win32Exception(lastError);
            }
            IntPtr pView = SafeInvoke.kernel32.MapViewOfFile(hMapping, FILE_MAP_READ, 0, 0, IntPtr.Zero);
            if (pView.ToInt32() == 0)
            {
                int lastError = Marshal.GetLastWin32Error();
                SafeInvoke.kernel32.CloseHandle(hMapping);
                SafeInvoke.kernel32.CloseHandle(hFile);
                throw new Win32Exception(lastError);
            }

            IMAGE_DOS_HEADER dosHeader = (IMAGE_DOS_HEADER)Marshal.PtrToStructure(pView, typeof(IMAGE_DOS_HEADER));
            if (dosHeader.e_magic == IMAGE_DOS_SIGNATURE)
            {
                // Setting the low bit of the view address marks it as a data-file module handle,
                // the same form LoadLibraryEx returns for data files, so the resource functions
                // read resources from the mapped view.
                IntPtr hModule = new IntPtr(pView.ToInt32() + 1);
                IntPtr hResInfo = SafeInvoke.kernel32.FindResource(hModule, "#1", RT_VERSION);
                if (hResInfo.ToInt32() != 0)
                {
                    IntPtr hResData = SafeInvoke.kernel32.LoadResource(hModule, hResInfo);
                    if (hResData.ToInt32() != 0)
                    {
                        IntPtr pvResData = SafeInvoke.kernel32.LockResource(hResData);
                        if (pvResData.ToInt32() != 0)
                        {
                            VS_VERSIONINFO viResource = (VS_VERSIONINFO)Marshal.PtrToStructure(pvResData, typeof(VS_VERSIONINFO));
                            // Starts at Padding1 and steps 2 bytes while bit 2 of the address is
                            // set. For a resource at an address that is a multiple of 8, offset 36
                            // moves to 38 and then to 40, where the fixed info begins.
                            IntPtr pResData = new IntPtr(pvResData.ToInt32() + nPaddingOffset);
                            if (viResource.wValueLength > 0)
                            {
                                while ((pResData.ToInt32() & 4) != 0)
                                {
                                    pResData = new IntPtr(pResData.ToInt32() + 2);
                                }
                                VS_FIXEDFILEINFO ffiResource = (VS_FIXEDFILEINFO)Marshal.PtrToStructure(pResData, typeof(VS_FIXEDFILEINFO));
                                ulong version_ms = (ffiResource.dwFileVersionMS & 0xffff0000) >> 16;
                                ulong version_ls = ffiResource.dwFileVersionMS & 0x0000ffff;
                                ulong version_ms2 = (ffiResource.dwFileVersionLS & 0xffff0000) >> 16;
                                ulong version_ls2 = ffiResource.dwFileVersionLS & 0x0000ffff;
                                result = version_ms.ToString() + "." + version_ls.ToString() + "." + version_ms2.ToString() + "." + version_ls2.ToString();
                            }
                        }
                    }
                }
            }

            // The view, mapping and file handle are released in reverse order of creation. This
            // happens on every path that gets this far, including when no version was found.
            SafeInvoke.kernel32.UnmapViewOfFile(pView);
            SafeInvoke.kernel32.CloseHandle(hMapping);
            SafeInvoke.kernel32.CloseHandle(hFile);

            return result;
        }

        private void LoadErrorMessages()
        {
            // Slot i holds the message for engine code -4095 + i, so slot 40, "Cannot find
            // RTK.DB", matches code -4055.
            ErrorArray[0] = "An invalid PRTKCLIENT was specified";
            ErrorArray[1] = "An invalid codepage was specified.  Caller should use the RTK_CP* #define’s in <RTK.H>";
            ErrorArray[2] = "An invalid PRTKIMAGE was specified";
            ErrorArray[3] = "Specified index out of bounds";
            ErrorArray[4] = "An invalid PRTKLINE was specified";
            ErrorArray[5] = "An invalid Locate option was specified.  Caller should use the RTKLOCATE_* #define’s in <RTK.H>";
            ErrorArray[6] = "An invalid PRTKPAGE was specified";
            ErrorArray[7] = "An invalid parameter was passed.  Check for a NULL pointer";
            ErrorArray[8] = "The specified path could not be found";
            ErrorArray[9] = "An invalid Recognize option was specified. Caller should use the RTKRECOG_*#define's in <RTK.H>";
            ErrorArray[10] = "An invalid PRTKRECT was specified";
            ErrorArray[11] = "An invalid PRTKRGN was specified";
            ErrorArray[12] = "An invalid input or output file type was specified.  Use the appropriate RTKEXPORT_* or RTKIMAGE_* #define’s in <RTK.H>";
            ErrorArray[13] = "Export encountered an error";
            ErrorArray[14] = "The specified file could not be found";
            ErrorArray[15] = "Image file is not 1-bit";
            ErrorArray[16] = "Image file uses unsupported compression";
            ErrorArray[17] = "Image file format is unknown or unsupported";
            ErrorArray[18] = "Unable to load image file";
            ErrorArray[19] = "Unable to successfully initialize the RTK";
            ErrorArray[20] = "Unable to load user dictionary";
            ErrorArray[21] = "Called function invalid while Locate is in progress";
            ErrorArray[22] = "No error.  Locating has been successfully completed";
            ErrorArray[23] = "Specified PRTKPAGE does not have an associated PRTKIMAGE for locating";
            ErrorArray[24] = "Out of memory";
            ErrorArray[25] = "Specified PRTKPAGE has no text";
            ErrorArray[27] = "Recognizing has been successfully completed";
            ErrorArray[28] = "Unable to successfully terminate the RTK";
            ErrorArray[29] = "Not used any more. (Only used in RTK for Fax)";
            ErrorArray[30] = "Locate cannot process the image because the image is too wide";
            ErrorArray[31] = "Locate cannot process the image because the image is too narrow";
            ErrorArray[32] = "Locate cannot process the image because the image is too short";
            ErrorArray[33] = "The image cannot be discarded because it is locked";
            ErrorArray[34] = "Cannot  process image because it is not locked";
            ErrorArray[35] = "Cannot  process page because it is not locked";
            ErrorArray[36] = "Cannot continue because image is already discarded";
            ErrorArray[37] = "Cannot create more than one client";
            ErrorArray[38] = "Cannot continue because page is locked";
            ErrorArray[39] = "There is no image for process";
            ErrorArray[40] = "Cannot find RTK.DB";
            ErrorArray[41] = "Cannot find GENERAL.US";
            ErrorArray[42] = "The width is out of range";
            ErrorArray[43] = "The height is out of range";
            ErrorArray[44] = "Cannot cancel Locate, recognize is progress";
            ErrorArray[45] = "Cannot find any text region for process";
            ErrorArray[46] = "The specified file is not a Native format file";
            ErrorArray[47] = "Specified PRTKPAGE does not have an associated PRTKIMAGE for Deskew";
            ErrorArray[48] = "No error.  Deskewing has been successfully completed";
            ErrorArray[49] = "Page number is out of bound when reading image file";
            ErrorArray[50] = "Disk full, cannot write temporary file";
            ErrorArray[51] = "Not used";
            ErrorArray[52] = "No enough memory for picture region restore";
            ErrorArray[53] = "Cannot cancel Segmentation, Segmentation is in progress. (Internal use only)";
            ErrorArray[54] = "No error.  Segmentation has been successfully completed. (Internal use only)";
            ErrorArray[55] = "No error. Autorotation has been successfully completed";
            ErrorArray[56] = "Wrong customer ID";
            ErrorArray[63] = "An invalid Export option was specified.  Caller should use the RTKEXPORT_* #define’s in <RTK.H>";
            ErrorArray[64] = "Called function invalid while Binarization is in progress";
            ErrorArray[65] = "No error. Binarization has been successfully completed";
        }

        /// <summary>
        /// Maps an engine error code to its message. Codes are offset from -4095 (0xF001), so -4095
        /// reads slot 0 and -4030 reads slot 65. Slots 26 and 57-62 are unset and return null, while
        /// codes outside the table fall into the catch and return "Unknown error code".
        /// </summary>
        private string GetErrorMsg(int ErrCode)
        {
            try
            {
                // An engine code minus this base gives the ErrorArray index, for example -4090 -
                // (-4095) = 5.
                int FirstCode = -4095;
                // An index outside 0-65 throws and falls into the catch. An unset slot returns
                // null, which appears as nothing after the prefix when concatenated, for example
                // "Error inserting page - ".
                return ErrorArray[ErrCode - FirstCode];
            }
            catch
            {
                return "Unknown error code";
            }
        }

        /// <summary>
        /// Pushes the current options into the shared client. It is called after every client
        /// creation and whenever Initialize finds a client that already exists.
        /// </summary>
        private void RefreshSettings()
        {
            if (Global.EnableWordLocationOutput)
            {
                SafeInvoke.rtk.RTKPageInfoExportInit();
            }
            SafeInvoke.rtk.RTKClientLanguageSet(Expervision.PRTKCLIENT, Convert.ToInt16(m_Language));
            // Keeping pictures exports them as files and locates bitmap pictures. Otherwise
            // pictures are located as bitmaps inside polygons.
            if (m_RetainPictures)
            {
                SafeInvoke.rtk.RTKClientPictExportMethodSet(Expervision.PRTKCLIENT, (int)RTKExportPict.RTKEXPORTPICT_AS_FILE);
                SafeInvoke.rtk.RTKClientLocatePicturesSet(Expervision.PRTKCLIENT, (int)RTKLocatePictures.RTKLOCATEPIC_BITMAPPICTURES);
            }
            else
            {
                SafeInvoke.rtk.RTKClientLocatePicturesSet(Expervision.PRTKCLIENT, (int)RTKLocatePictures.RTKLOCATEPIC_BITMAPINPOLYGONS);
            }
            SafeInvoke.rtk.RTKClientLocateMethodSet(Expervision.PRTKCLIENT, m_PageLayout);
            SafeInvoke.rtk.RTKClientRecognizeMethodSet(Expervision.PRTKCLIENT, Convert.ToInt16(m_PageQuality));
            SafeInvoke.rtk.RTKClientPDFThumbnailExportSet(Expervision.PRTKCLIENT, ToInt16(m_PDFThumbnails));
            SafeInvoke.rtk.RTKClientPDFOptimizedForWebSet(Expervision.PRTKCLIENT, ToInt16(m_WebOptimizedPDF ? 1 : 0));
            try
            {
                // The flag is converted to 1 or 0 for the engine. A failure of this call is
                // swallowed, so the settings applied above stay in effect.
                SafeInvoke.rtk.RTKClientPDFExportJBIG2CompressSet(Expervision.PRTKCLIENT, Convert.ToInt16(Math.Abs(EnableJBIG2Compression ? -1 : 0)));
            }
            catch (Exception)
            {

            }
        }

        #endregion Engine Support

        #region Evil Hacks

        /// <summary>
        /// Empties the shared client of pages and deletes registered temp files. It runs on cancel,
        /// on a failed output delete and in the finally block of BeginRecognize.
        /// </summary>
        private void CleanUp()
        {
            DeleteAllPages();
            DeleteTempFiles();
        }

        #endregion Evil Hacks
    }
}
