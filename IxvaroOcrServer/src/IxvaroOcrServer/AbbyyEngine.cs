/*
 * Drives the FineReader engine (FREngine) through the IOCREngine interface and exposes it to COM
 * clients. The constructor reads the shared INI file and fills the setting collections that
 * clients choose from, including languages read from the engine's XML config. A caller sets
 * options, calls Initialize with an IOCRClient owner to load the engine, and then calls Recognize.
 * Recognize copies the job into static Global state and adds, recognizes and optionally word-maps
 * each page, calling back to the owner as it goes. DocumentEndProcess then synthesizes the
 * document, exports the chosen format, stamps pages and always writes a UTF-8 text file; Terminate
 * releases the engine.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using IxvaroOcrServer.Extentions;
using IxvaroOcrServer.Persistence;
using FREngine;
using IxvaroOcrServer.Interfaces;
using System.Security.Cryptography;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Diagnostics;
using IxvaroOcrServer.WinAPI.UnSafe;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Text;

namespace IxvaroOcrServer
{
    /// <summary>
    /// AutoDual makes the runtime generate a dual class interface covering every public member,
    /// including the public collection fields. The fixed Guid keeps the COM class identity the same
    /// from build to build.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8C4CE0CC-90FF-4FA9-A824-68DA4F22622F")]
    public class AbbyyEngine : IOCREngine
    {
        #region "Constructor"
        ///<summary>A class for initializing and controlling ABBYY FineReader engine.</summary>
        public AbbyyEngine()
            : base()
        {
            // Only a manager object is made here. The engine itself is not loaded until
            // Initialize, which replaces this manager with a new one.
            frEngineManager = new FREngineManager();
            moOwner = null;
            // These empty collections are placeholders. The Load methods below replace all of them
            // except mcProperties, which stays empty and is what the Properties getter returns.
            mcAutoRotateSettings = new COMCollection();
            mcPageLayouts = new COMCollection();
            mcOutputFormats = new COMCollection();
            mcLanguages = new COMCollection();
            mcPageQualities = new COMCollection();
            mcProperties = new COMCollection();
            // AEF_NONE is 0. m_ExportFormat also starts at 0, and BeginRecognize refuses to run
            // until ExportFormat has been set, either directly or through SetTextOutput.
            miExportFormat = (int)AbbyyExportFormat.AEF_NONE;
            mstrExportExtension = "";
            // English is the starting language. The Language setter only validates a value that
            // differs from the current one, so English is accepted without being looked up in
            // mcLanguages.
            miLanguage = (int)AbbyyTextLanguage.ATL_English;
            miPageLayout = AbbyyPageLayout.APL_AUTODETECT;
            miQuality = AbbyyPageQuality.APQ_NORMAL;
            mbAutoDeskew = true;
            mbRetainPictures = true;
            mbWebOptimizedPDF = true;
            mbInitialized = false;
            miCancel = false;
            mstrTempFolder = "";
            mstrOutputRoot = "";
            // SaveAsText reads this flag to decide whether word text goes through
            // Unicode.EncodeUTF8 and has its quotes doubled.
            Global.gbToUTF8 = true;
            // Settings come from the INI file in the common data folder. When that file isn't
            // there, the bare file name is used, which is a relative path.
            string iniFile = Path.Combine(Global.GetCommonDataDir(), INI_COMMON_FILE);
            if (!ExtendedFile.Exists(iniFile))
                iniFile = INI_COMMON_FILE;
            // The engine folder comes from the Engine11 key and is an empty string when the key is
            // missing.
            frEngineManager.EnginePath = GetFreDllFolder(iniFile);
            frEngineManager.EnableSharedCpuCores = false;
            // Order matters here. LoadLanguages builds its path from EnginePath, so EnginePath
            // must be set first, and GetAutoDetectLanguages further down looks names up in the
            // collection that LoadLanguages fills.
            LoadAutoRotateSettings();
            LoadLanguages();
            LoadOutputFormats(true);
            LoadPageLayouts();
            LoadPageQualities();
            // Installed only means the INI named an engine folder; whether that folder exists is
            // not checked. The remaining INI reads happen only in that case.
            mbInstalled = frEngineManager.EnginePath.Length > 0;
            if (mbInstalled)
            {
                frEngineManager.ActivationFile = Path.Combine(frEngineManager.EnginePath, GetActivationFile(iniFile));
                Global.AbbyyActivationFile = frEngineManager.ActivationFile;
                mbLogEnabled = EnableLogging(iniFile, false);
                frEngineManager.EnableLogging = mbLogEnabled;
                Global.LoadSharedSettings();
                mbFastMode = GetFastMode(iniFile);
                mstrAutoDetectLangSpec = GetAutoDetectLanguages(iniFile);
                mbLogPerformance = GetLogPerformance(iniFile);
            }
        }

        ///<summary>Destructor releases all associated objects.</summary>		
        ~AbbyyEngine()
        {
            // The finalizer reuses Terminate, which disposes the engine manager if an engine was
            // loaded and clears the owner, and then drops the setting collections.
            this.Terminate();
            mbInstalled = false;
            mcProperties = null;
            mcAutoRotateSettings = null;
            mcPageLayouts = null;
            mcOutputFormats = null;
            mcLanguages = null;
            mcPageQualities = null;
        }
        #endregion

        #region Private Members
        /// <summary>
        /// These three are public fields and are also returned by the AutoRotateSettings,
        /// ExportFormats and Languages properties, so under AutoDual COM clients see both.
        /// </summary>
        public COMCollection mcAutoRotateSettings;
        public COMCollection mcOutputFormats;
        public COMCollection mcLanguages;
        private COMCollection mcPageLayouts;
        private COMCollection mcPageQualities;
        private COMCollection mcProperties;
        /// <summary>
        /// Set by the ExportFormat setter from the chosen format's DefaultExt, then appended to the
        /// output root to name the exported file.
        /// </summary>
        private string mstrExportExtension;

        private const bool SHOW_DEBUG_MESSAGES = true;
        private const string src = "ABBYYEngine.";

        // Constants used in reading values from INI file
        private const string INI_SECTION = "ABBYY";
        private const string INI_COMMON_FILE = "ixvaro50.ini";
        private const string ABBYConfigFile = "LanguageConfig.xml";

        /// <summary>
        /// This is a key into mcAutoRotateSettings. A value of 1 turns on orientation correction in
        /// InitializeProcessingParams; any other value leaves preprocessing off.
        /// </summary>
        private int miAutoRotateSetting = 0;
        /// <summary>
        /// The export format is held twice. miExportFormat is an int read by Export,
        /// GetExportFormat and the export helpers; m_ExportFormat is the enum read by
        /// BeginRecognize and IsText. Only the ExportFormat setter changes both, so any new code
        /// path must keep them in step.
        /// </summary>
        private int miExportFormat = 0;
        private int miLanguage = 0;
        private AbbyyExportFormat m_ExportFormat = 0;

        private string mstrOutputRoot = "";
        private long miStartPage;
        private bool mbAutoDeskew = false;
        private bool mbRetainPictures = false;
        private bool mbRetainLayout = false;
        private bool mbWebOptimizedPDF = false;
        private string mstrAutoDetectLangSpec;
        private bool mbRetryOCRFlag = false;

        /// <summary>
        /// The IOCRClient that receives every callback sent by the Raise methods. Initialize sets
        /// it and Terminate clears it.
        /// </summary>
        private IOCRClient moOwner;
        private FREngineManager frEngineManager;
        /// <summary>
        /// Lives for one recognition run only. BeginRecognize creates it, and both BeginRecognize
        /// and Recognize set it back to null when they finish.
        /// </summary>
        private FRDocument moDocument;
        /// <summary>
        /// Built once by InitializeProcessingParams from the settings current at that moment, then
        /// reused. Initialize, Terminate and an unsupported-image failure set it to null. Changes
        /// to language, quality, layout, rotation or output format therefore apply to the next run
        /// only after one of those resets.
        /// </summary>
        private DocumentProcessingParams moDocProcessingParams;
        /// <summary>
        /// Passed by reference to the owner's OcrProgress. If the owner sets it to true, Recognize
        /// throws after that page and the run ends through DocFinish.
        /// </summary>
        private bool miCancel;
        private string mstrTempFolder;
        private bool mbInitialized;
        private AbbyyPageQuality miQuality;
        private AbbyyPageLayout miPageLayout;
        /// <summary>
        /// Queues a file for deletion. Recognize deletes everything in _tempFiles in its finally
        /// block and then starts a new list.
        /// </summary>
        private void AddTempFile(string sFile)
        {
            _tempFiles.Add(sFile);
        }

        private bool mbRequireUnicodeFonts = false;
        private bool mbFastMode = false;
        /// <summary>
        /// Holds the page whose words are being collected. ManipulateLayout creates it,
        /// AddWordToPage fills it and SaveAsText reads it; it is null between pages.
        /// </summary>
        private COcrPage curPage;
        /// <summary>
        /// Per-page counters that ManipulateLayout resets and uses to compute the page confidence.
        /// AddWordToPage adds each word's length and its suspicious characters.
        /// </summary>
        private int miTotalChars = 0;
        private int miTotalSuspects = 0;
        private bool mbLogEnabled = false;
        private bool mbLogPerformance = false;
        private bool mbInstalled = false;
        /// <summary>
        /// The performance log text. GetLogHeader restarts it for each run, LogTime appends lines
        /// and SaveLogFile writes it to disk.
        /// </summary>
        private string mstrLog;

        // error codes returned by HREs
        const int S_OK = 0x0;
        /// <summary>
        /// HRESULT values compared against exception codes. CO_E_NOT_SUPPORTED or
        /// CLASS_E_NOTLICENSED from AddImageFile triggers the TIFF resave path in Recognize.
        /// E_INVALIDARG raised for a word is ignored in AddWordToPage.
        /// </summary>
        const int E_OUTOFMEMORY = unchecked((int)0x8007000e);
        const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        const int E_ABORT = unchecked((int)0x80004004);
        const int E_NOTIMPL = unchecked((int)0x80004001);
        const int E_POINTER = unchecked((int)0x80004003);
        const int E_INVALIDARG = unchecked((int)0x80070057);
        const int CO_E_OBJNOTCONNECTED = unchecked((int)0x800401fd);
        const int CLASS_E_NOTLICENSED = unchecked((int)0x80040112);
        const int CO_E_NOT_SUPPORTED = unchecked((int)0x80004021);
        const int E_FAIL = unchecked((int)0x80004005);

        #endregion

        #region Abbyy Enumerations
        ///<summary>Abbyy export formats</summary>
        private enum AbbyyExportFormat
        {
            /// <summary>
            /// These values also serve as the string keys of mcOutputFormats (for example "4") and
            /// as the int that clients pass to ExportFormat.
            /// </summary>
            AEF_NONE = 0x0,
            AEF_DOC = 0x1,
            AEF_DOCX = 0x2,
            AEF_HTML = 0x3,
            AEF_PDF_NORMAL = 0x4,
            AEF_PDF_HIDDENTEXT = 0x5,
            AEF_PDFA_NORMAL = 0x6,
            AEF_PDFA_HIDDENTEXT = 0x7,
            AEF_RTF = 0x8,
            AEF_Text = 0x9
        }

        ///<summary>Abbyy page layout settings</summary>
        private enum AbbyyPageLayout
        {
            APL_AUTODETECT = 0x1,
            APL_SINGLECOLUMN = 0x2
        }

        ///<summary>Language settings</summary>
        private enum AbbyyTextLanguage
        {
            /// <summary>
            /// The values are compared with the IDs under which GetLanguagesFromFile stores the
            /// configured languages. ATL_SystemDefault makes InitializeProcessingParams skip
            /// setting a predefined language.
            /// </summary>
            ATL_SystemDefault = 0x0,
            ATL_ChineseTaiwan = 0x404,
            ATL_Czech = 0x405,
            ATL_Danish = 0x406,
            ATL_German = 0x407,
            ATL_Greek = 0x408,
            ATL_English = 0x409,
            ATL_Spanish = 0x40a,
            ATL_Finnish = 0x40b,
            ATL_French = 0x40c,
            ATL_Hebrew = 0x40d,
            ATL_Hungarian = 0x40e,
            ATL_Italian = 0x410,
            ATL_Japanese = 0x411,
            ATL_Korean = 0x412,
            ATL_Dutch = 0x413,
            ATL_Norwegian = 0x414,
            ATL_Polish = 0x415,
            ATL_PortugueseBrazilian = 0x416,
            ATL_Romanian = 0x418,
            ATL_Russian = 0x419,
            ATL_Swedish = 0x41d,
            ATL_Thai = 0x41e,
            ATL_Latin = 0x604,
            ATL_ChinesePRC = 0x804,
            ATL_PortugueseStandard = 0x816,
        }

        /// <summary>
        /// Values 1 to 6 equal the keys that LoadPageQualities adds. Any value other than
        /// APQ_NORMAL makes InitializeProcessingParams set the recognizer's text types.
        /// </summary>
        private enum AbbyyPageQuality : long
        {
            APQ_NORMAL = 1,
            APQ_TYPEWRITER = 2,
            APQ_MATRIX = 3,
            APQ_OCRA = 4,
            APQ_OCRB = 5,
            APQ_MICR = 6
        }
        #endregion

        #region OCREngine Implementation
        /// <summary>
        /// The getter returns true whatever was set; the setter only records the value in
        /// mbAutoDeskew.
        /// </summary>
        public bool AutoDeskew
        {
            get { return true; }
            set { mbAutoDeskew = value; }
        }

        /// <summary>
        /// The getter looks the stored value up in mcAutoRotateSettings and returns 0 if that
        /// lookup throws; otherwise it returns the stored value. The setter stores any int without
        /// a check, and InitializeProcessingParams reads the field directly rather than this
        /// getter.
        /// </summary>
        public int AutoRotate
        {
            get
            {
                try
                {
                    OcrSetting setting = (OcrSetting)mcAutoRotateSettings.Item(miAutoRotateSetting.ToString());

                }
                catch
                {
                    return 0;
                }
                return miAutoRotateSetting;
            }
            set
            {
                miAutoRotateSetting = value;
            }
        }

        /// <summary>
        /// A value is accepted only if its string form is a key in mcOutputFormats. In that case
        /// the extension is taken from that entry and both format fields are updated. If the lookup
        /// throws, both fields become AEF_Text while mstrExportExtension keeps its previous value.
        /// For example, 4 is not a key after EnablePdfOutput = false.
        /// </summary>
        public int ExportFormat
        {
            get { return miExportFormat; }
            set
            {
                try
                {
                    OcrFormat format = (OcrFormat)mcOutputFormats.Item(Convert.ToString(value));
                    mstrExportExtension = format.DefaultExt;
                    m_ExportFormat = (AbbyyExportFormat)value;
                    miExportFormat = value;
                }
                catch
                {
                    m_ExportFormat = AbbyyExportFormat.AEF_Text;
                    miExportFormat = (int)AbbyyExportFormat.AEF_Text;
                }
            }
        }

        /// <summary>
        /// Nothing happens when the value is unchanged. A new value is kept only if mcLanguages has
        /// it as a key; a lookup that throws resets the language to English.
        /// </summary>
        public int Language
        {
            get { return miLanguage; }
            set
            {
                if (miLanguage != value)
                {
                    try
                    {
                        OcrSetting setting = (OcrSetting)mcLanguages.Item(value.ToString());
                        miLanguage = value;
                    }
                    catch
                    {
                        miLanguage = (int)AbbyyTextLanguage.ATL_English;
                    }
                }
            }
        }

        /// <summary>
        /// The layout and quality setters cast the int directly, with no check against their
        /// collections.
        /// </summary>
        public int PageLayout
        {
            get { return (int)miPageLayout; }
            set { miPageLayout = (AbbyyPageLayout)value; }
        }

        public int PageQuality
        {
            get { return (int)miQuality; }
            set { miQuality = (AbbyyPageQuality)value; }
        }

        /// <summary>
        /// The page stamp properties only forward to statics in Global, which GetPageStamp and
        /// ApplyPageMarker read during DocumentEndProcess.
        /// </summary>
        public bool PageStampFlag
        {
            get { return Global.PageStampFlag; }
            set { Global.PageStampFlag = value; }
        }

        public int PageStampMode
        {
            get { return Global.PageStampMode; }
            set { Global.PageStampMode = value; }
        }

        public int PageStampPos
        {
            get { return Global.PageStampPos; }
            set { Global.PageStampPos = value; }
        }

        public string PageStampText
        {
            get { return Global.PageStampText; }
            set { Global.PageStampText = value; }
        }

        public bool RetainPictures
        {
            get { return mbRetainPictures; }
            set { mbRetainPictures = value; }
        }

        public bool RetainLayout
        {
            get { return mbRetainLayout; }
            set { mbRetainLayout = value; }
        }

        public bool PDFThumbnails { get { return false; } set { } }

        public bool WebOptimizedPDF
        {
            get { return mbWebOptimizedPDF; }
            set { mbWebOptimizedPDF = value; }
        }

        /// <summary>
        /// Rebuilding the format list does not revisit the current ExportFormat. A format removed
        /// here stays selected until ExportFormat is set again.
        /// </summary>
        public bool EnablePdfOutput { set { LoadOutputFormats(value); } }

        public bool SupportsRetainLayout { get { return false; } private set { } }

        public bool SupportsOptimizedPDF { get { return false; } private set { } }

        public bool SupportsThumbnailPDF { get { return false; } private set { } }

        public bool SupportsAutoDeskew { get { return false; } private set { } }

        public OcrEngines EngineID
        {
            get { return OcrEngines.OCR_ENGINE_ABBYY; }
        }

        public string Name
        {
            get { return "ABBYY FineReader"; }
        }

        public bool Installed { get { return mbInstalled; } private set { } }

        public COMCollection AutoRotateSettings { get { return mcAutoRotateSettings; } private set { } }

        public COMCollection PageLayouts { get { return mcPageLayouts; } private set { } }

        public COMCollection PageQualities { get { return mcPageQualities; } private set { } }

        public COMCollection ExportFormats { get { return mcOutputFormats; } private set { } }

        public COMCollection Languages { get { return mcLanguages; } private set { } }

        public COMCollection Properties { get { return mcProperties; } private set { } }

        public string ExportExt { get { return mstrExportExtension; }private set {} }

        public string Version
        { get
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileMajorPart + "." +
                FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileMinorPart + "." +
                FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FilePrivatePart;
            }
        }

        public string AppDir {
            get {
                    return Path.GetDirectoryName(Application.ExecutablePath) + @"\";
            }
        }

        /// <summary>
        /// Must run before Recognize. On every call it records the owner that receives callbacks,
        /// clears the cached processing params and the cancel flag, and points temp files at the
        /// system temp folder. The engine is loaded only while mbInitialized is false, so later
        /// calls reuse it until Terminate.
        /// </summary>
        public bool Initialize(IOCRClient Owner)
        {
            try
            {
                moOwner = Owner;
                moDocProcessingParams = null;
                miCancel = false;
                mstrTempFolder = Path.GetTempPath();
                if (!mbInitialized)
                {
                    // The new manager replaces the one from the constructor. Only EnginePath is
                    // set on it before LoadFREngine, so the constructor's ActivationFile,
                    // EnableLogging and EnableSharedCpuCores values are not on this instance.
                    frEngineManager = new FREngineManager();
                    // All settings reside in a common file in %Programdata%, look for it there
                    string iniFile = Path.Combine(Global.GetCommonDataDir(), INI_COMMON_FILE);
                    // Not existing in the ProgramData folder, take it from the common folder again.
                    if (!ExtendedFile.Exists(iniFile))
                        iniFile = INI_COMMON_FILE;
                    frEngineManager.EnginePath = GetFreDllFolder(iniFile);
                    frEngineManager.LoadFREngine(frEngineManager.EnginePath, "");
                    mbInitialized = true;
                    frEngineManager.Engine.ApplicationTitle = Name;
                }
                return true;
            }
            catch (Exception)
            {
                // Errors from loading the engine reach the caller unchanged. mbInitialized stays
                // false, so a later call tries to load again.
                throw;
            }
        }

        /// <summary>
        /// Copies the job into Global and derives the output names from the source path. For Source
        /// C:\in\scan.tif with extension .docx, the output root is C:\in\scan, Global.OcrDest is
        /// C:\in\scan.docx, and the text file written at the end is C:\in\scan.txt.
        /// </summary>
        public void Recognize(string Source, int nPages, string Range = "", [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] object[,] InputData = null, int PrevPage = 0, bool ResumeFlag = false)
        {
            Global.OcrSource = Source;
            Global.PageCount = nPages;
            Global.OcrDestRoot = Path.GetDirectoryName(Global.OcrSource);
            mstrOutputRoot = Path.Combine(Global.OcrDestRoot, Path.GetFileNameWithoutExtension(Source));
            Global.OcrDest = mstrOutputRoot + mstrExportExtension;
            Global.OcrDestAnsi = "";
            Global.PageRange = Range;
            Global.RangeFlag = Range.Length > 0;
            miStartPage = PrevPage + 1;
            Global.ResumeOcrFlag = ResumeFlag;
            // Ocr all pages
            Global.TotalPages = Global.GetPageCount(InputData);
            // Both branches end in BeginRecognize on the calling thread; TriggerRecognition only
            // records a retry flag first.
            if (Global.EnableAsyncProcessing)
            {
                TriggerRecognition(false);
            }
            else
            {
                BeginRecognize();
            }
        }

        public void SetTextOutput()
        {
            ExportFormat = (int)AbbyyExportFormat.AEF_Text;
        }

        public void Terminate()
        {
            Terminate(true);
        }

        /// <summary>
        /// Without an argument it checks m_ExportFormat, so it follows the ExportFormat setter.
        /// InitializeProcessingParams and DocumentEndProcess call it this way.
        /// </summary>
        public bool IsText(int? nFormat = null)
        {
            if (nFormat == null)
                nFormat = (int)m_ExportFormat;
            if (nFormat == (int)AbbyyExportFormat.AEF_Text)
                return true;
            return false;
        }
        #endregion

        #region Private Methods

        List<string> _tempFiles = new List<string>();
        /// <summary>
        /// Runs one recognition job and reports the outcome through the owner's DocFinish: 0 on
        /// success, otherwise an error code and message. An export format of 0 is rejected before
        /// any engine object is made. The FRDocument created here is the one that Recognize and the
        /// export methods use through moDocument.
        /// </summary>
        private void BeginRecognize()
        {
            try
            {
                if (m_ExportFormat == 0)
                {
                    RaiseDocFinish(-1, "Invalid export format was specified (value = " + miExportFormat.ToString());
                    return;
                }
                // Global.RetainPictures is written only when RetainPictures is on, and it is then
                // false for text output. When RetainPictures is off, the value left by an earlier
                // run remains.
                if (mbRetainPictures)
                    Global.RetainPictures = (miExportFormat != (int)AbbyyExportFormat.AEF_Text);
                moDocument = frEngineManager.engine.CreateFRDocument();
                moDocument.TempDir = mstrTempFolder;
                Recognize();
                RaiseDocFinish(0, "");
            }
            catch (Exception ex)
            {
                // Errors from Recognize end here and are passed to the owner instead of reaching
                // the caller. This includes the cancel exception thrown after OcrProgress.
                if (ex.GetHashCode() == E_ABORT)
                    RaiseDocFinish(-1, "Recognition process was cancelled by user");
                else
                    RaiseDocFinish(ex.GetHashCode(), ex.Message);
            }
            finally
            {
                moDocument = null;
            }
        }

        private bool GetLogPerformance(string ini)
        {
            IniFile reader = new IniFile(ini, ";");
            return Convert.ToBoolean(Convert.ToDouble(reader.GetValue(INI_SECTION, "LogPerformance", "0")));
        }

        /// <summary>
        /// Turns the semicolon-separated AutoDetect ID list into a comma-separated list of engine
        /// language names. Each ID is looked up in mcLanguages and named by GetLanguageName. Names
        /// N1 and N2 give "N1,N2,", and the final comma is then cut off. Any error while reading or
        /// naming returns an empty string.
        /// </summary>
        private string GetAutoDetectLanguages(string ini)
        {
            string ID = "";
            OcrSetting setting = null;
            try
            {
                IniFile reader = new IniFile(ini, ";");
                string strAutoDetect = reader.GetValue(INI_SECTION, "AutoDetect", "1033;1041;2052;1049;1032");
                string[] arr = strAutoDetect.Split(new char[] { ';' });
                strAutoDetect = "";
                foreach (string s in arr)
                {
                    ID = s;
                    try
                    {
                        setting = (OcrSetting)mcLanguages.Item(ID);
                    }
                    catch
                    { }
                    if (setting != null)
                        strAutoDetect += GetLanguageName(setting.ID) + ",";
                };
                if (strAutoDetect.Length > 0)
                    strAutoDetect = strAutoDetect.Substring(0, Math.Min(strAutoDetect.Length - 1, strAutoDetect.Length));
                return strAutoDetect;
            }
            catch
            {
                return "";
            }
        }

        private bool GetFastMode(string ini)
        {
            IniFile reader = new IniFile(ini, ";");
            return Convert.ToBoolean(Convert.ToDouble(reader.GetValue(INI_SECTION, "FastMode", "0")));
        }

        /// <summary>
        /// The default is written as "0" or "1" from defBool, so it parses the same way as a value
        /// read from the file.
        /// </summary>
        private bool EnableLogging(string ini, bool defBool = false)
        {
            IniFile reader = new IniFile(ini, ";");
            return Convert.ToBoolean(Convert.ToDouble(reader.GetValue(INI_SECTION, "EnableLog", Convert.ToString(Convert.ToInt32(defBool)))));
        }

        private string GetActivationFile(string ini)
        {
            IniFile reader = new IniFile(ini, ";");
            return reader.GetValue(INI_SECTION, "ActivationFile", "XXXX-XXXX-XXXX-XXXX-XXXX-XXXX.ABBYY.LocalLicense");
        }

        private void LoadPageLayouts()
        {
            mcPageLayouts = new COMCollection();
            Global.AddOcrSetting(ref mcPageLayouts, OcrSettingTypes.OCR_PAGE_LAYOUT, (int)AbbyyPageLayout.APL_AUTODETECT, "Auto Detect", null);
            Global.AddOcrSetting(ref mcPageLayouts, OcrSettingTypes.OCR_PAGE_LAYOUT, (int)AbbyyPageLayout.APL_SINGLECOLUMN, "Single Column", null);
        }

        private void LoadPageQualities()
        {
            OcrSettingTypes OCR_PAGE_QUALITIES = OcrSettingTypes.OCR_PAGE_QUALITY;
            mcPageQualities = new COMCollection();
            Global.AddOcrSetting(ref mcPageQualities, OCR_PAGE_QUALITIES, 1, "Normal", null);
            Global.AddOcrSetting(ref mcPageQualities, OCR_PAGE_QUALITIES, 2, "Type Writer", null);
            Global.AddOcrSetting(ref mcPageQualities, OCR_PAGE_QUALITIES, 3, "Dot Matrix", null);
            Global.AddOcrSetting(ref mcPageQualities, OCR_PAGE_QUALITIES, 4, "OCR A", null);
            Global.AddOcrSetting(ref mcPageQualities, OCR_PAGE_QUALITIES, 5, "OCR B", null);
            Global.AddOcrSetting(ref mcPageQualities, OCR_PAGE_QUALITIES, 6, "MICR", null);
        }

        /// <summary>
        /// Rebuilds the format list from scratch, adding the four PDF entries only when PdfEnabled
        /// is true. AEF_RTF is never added, so it is never a key here.
        /// </summary>
        private void LoadOutputFormats(bool PdfEnabled)
        {
            mcOutputFormats = new COMCollection();
            if (PdfEnabled)
            { 
                Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_PDF_NORMAL, "Adobe PDF (Normal)", ".pdf+", null);
                Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_PDF_HIDDENTEXT, "Adobe PDF (w/Hidden Text)", ".pdf+", null);
                Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_PDFA_NORMAL, "Adobe PDF/A (Normal)", ".pdf+", null);
                Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_PDFA_HIDDENTEXT, "Adobe PDF/A (w/Hidden Text)", ".pdf+", null);
            }
            Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_HTML, "HTML", ".htm", null);
            Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_Text, "Standard Text Document", ".txt", null);
            Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_DOC, "Word for Windows", ".doc", null);
            Global.AddOcrFormat(ref mcOutputFormats, (int)AbbyyExportFormat.AEF_DOCX, "Word for Windows (2007)", ".docx", null);
        }

        private void LoadLanguages()
        {
            // The language config is read from the engine folder, so EnginePath must already be
            // set.
            string configFile = Path.Combine(frEngineManager.EnginePath, ABBYConfigFile);
            mcLanguages = GetLanguagesFromFile(configFile);
        }

        /// <summary>
        /// Builds the language collection from XML. An external file may set ShowAllLanguages to
        /// "True" to include every Language element. Otherwise, and always for the built-in
        /// resource, only elements whose Visible attribute is exactly "True" are added. An Alias is
        /// stored under the LanguageAlias extended property, which GetLanguageName prefers. Errors
        /// propagate, and they make the constructor fail.
        /// </summary>
        private COMCollection GetLanguagesFromFile(string configPath)
        {
            bool showAllLanguages = false;
            COMCollection colLanguages = new COMCollection();
            XDocument xdoc;
            OcrSettingTypes OCR_LANGUAGES = OcrSettingTypes.OCR_LANGUAGE;
            try
            {
                // ShowAllLanguages is read only from the external file; the resource fallback
                // leaves it false.
                if (ExtendedFile.Exists(configPath))
                {
                    xdoc = XDocument.Load(configPath);
                    var xnode = from n in xdoc.Root.Elements("Settings").Elements("Setting")
                                select new Settings
                                {
                                    Name = (string)n.Attribute("Name"),
                                    Value = (string)n.Attribute("Value")
                                };
                    foreach (Settings setting in xnode.ToList())
                    {
                        if (setting.Name == "ShowAllLanguages")
                        {
                            showAllLanguages = Convert.ToBoolean(setting.Value.CompareTo("True") == 0);
                            break;
                        }
                    }
                }
                else
                    xdoc = XDocument.Load(IxvaroOcrServer.Properties.Resources.ABBYYCONFIG);

                var xnode1 = from n in xdoc.Root.Elements("Languages").Elements("Language")
                             select new Language
                             {
                                 Name = (string)n.Attribute("Name"),
                                 Visible = (string)n.Attribute("Visible"),
                                 ID = (int)n.Attribute("ID"),
                                 Alias = (string)n.Attribute("Alias")
                             };
                foreach (Language item in xnode1.ToList())
                {
                    // These comparisons are case-sensitive, so "true" in Visible does not show a
                    // language.
                    if (Convert.ToBoolean(item.Visible.CompareTo("True") == 0) || (showAllLanguages))
                    {
                        // An empty or missing Alias adds the setting with null extended
                        // properties.
                        if (item.Alias == "" || item.Alias == null)
                            Global.AddOcrSetting(ref colLanguages, OCR_LANGUAGES, item.ID, item.Name, null);
                        else
                        {
                            string propName = "LanguageAlias";
                            Global.AddOcrSetting(ref colLanguages, OCR_LANGUAGES, item.ID, item.Name, CreateExtendedProps(propName, item.Alias));
                        }
                    }
                }
                return colLanguages;
            }
            catch
            {
                throw;
            }
        }

        private IDictionary<string, string> CreateExtendedProps(string propName,string propValue)
        {
            Dictionary<string, string> ExtProps = new Dictionary<string, string>();
            ExtProps.Add(propName, propValue);
            return ExtProps;
        }

        private void LoadAutoRotateSettings()
        {
            OcrSettingTypes OCR_AUTO_ROTATE = OcrSettingTypes.OCR_AUTO_ROTATE;
            mcAutoRotateSettings = new COMCollection();
            Global.AddOcrSetting(ref mcAutoRotateSettings, OCR_AUTO_ROTATE, 0, "Always OFF", null);
            Global.AddOcrSetting(ref mcAutoRotateSettings, OCR_AUTO_ROTATE, 1, "Always ON", null);
        }

        private string GetFreDllFolder(string ini)
        {
            IniFile reader = new IniFile(ini, ";");
            return reader.GetValue(INI_SECTION, "Engine11", "");
        }

 
        /// <summary>
        /// Processes the pages one at a time, adding, recognizing and releasing each one and
        /// reporting it to the owner, then finishes with DocumentEndProcess. Loop position i takes
        /// Global.SinglePageFiles[i] and is reported as Global.PageNumbers[i]. Each add passes a
        /// single index, so Pages[i] is the page just added. On success or failure, the finally
        /// block drops the document and deletes the temp files.
        /// </summary>
        private void Recognize()
        {
            IntsCollection pageDocs;
            string filename = "";
            int sourcePageNbr;
            DateTime dtStart = DateTime.Today, dtPageStart, dtPageEnd, dtTempStart, dtEnd;
            int pctProgress;
            long totaltime = 0;
            string tempFile;
            bool retryOCR = false;

            try
            {
                // The log header is rebuilt on every run, so the saved performance log covers only
                // the current run.
                dtTempStart = DateTime.Today;
                dtStart = dtTempStart;
                // Once the FREngine is initialized, we need to create document processing params, which defines recognition and output params used for all pages.
                if (moDocProcessingParams == null)
                    InitializeProcessingParams();

                // Create the collection of page indices to add
                pageDocs = frEngineManager.engine.CreateIntsCollection();
                // recognize each page seperately
                // Prepare the performance log header
                mstrLog = GetLogHeader();
                for (int pageNumber = 0; pageNumber < Global.TotalPages; pageNumber++)
                {
                    // Fire event
                    RaisePageStart(Global.PageNumbers[pageNumber]);
                    // Log page start time
                    dtPageStart = DateTime.Now;
                    // Reset params for next page
                    filename = Global.SinglePageFiles[pageNumber].ToString();
                    // For a multipage image, the page's own number selects the frame; otherwise
                    // each single-page file holds one page. For example, PageNumbers[2] = 5 in a
                    // multipage file adds index 4, while a single-page file always adds index 0.
                    sourcePageNbr = (Global.IsMultipageImage ? Global.PageNumbers[pageNumber] : 1);
                    // Set the page numbers in the docment.
                    pageDocs.Add(sourcePageNbr - 1);
                    // Add a page
                    dtTempStart = DateTime.Now;
                    // retryOCR is true only while this page is being added, which allows one
                    // resave attempt below. It is cleared again once the add succeeds.
                    retryOCR = true;
                    try
                    {
                        moDocument.AddImageFile(filename, null, pageDocs);
                    }
                    catch (Exception eAddFile)
                    {
                        // An image rejected with one of these two codes is written by ResaveImage
                        // to a uniquely named TIFF in the temp folder and then added again. For a
                        // multipage job that TIFF also becomes Global.OcrSource. Any other error
                        // is rethrown.
                        if (((eAddFile.HResult == CO_E_NOT_SUPPORTED) || (eAddFile.HResult == CLASS_E_NOTLICENSED)) && (retryOCR))
                        {
                            tempFile = Path.Combine(mstrTempFolder, Guid.NewGuid().ToString() + ".tif");
                            _tempFiles.Add(tempFile);
                            if (ResaveImage(filename, tempFile, pageNumber + 1))
                            {
                                filename = tempFile;
                                if (!Global.SinglePageFlag)
                                    Global.OcrSource = tempFile;
                                moDocument.AddImageFile(tempFile, null, pageDocs);
                            }
                            else
                            {
                                // Clearing the params makes the next run rebuild them.
                                moDocProcessingParams = null;
                                throw new Exception("Image format is not supported");
                            }
                        }
                        else
                            throw;

                    }
                    retryOCR = false;
                    // LogTime records only when LogPerformance is on. The index collection is then
                    // cleared so the next page adds only its own index.
                    LogTime(dtTempStart, DateTime.Now, "AddImageFile[" + Global.PageNumbers[pageNumber].ToString() + "]", true);
                    // Cleanup
                    pageDocs.DeleteAll();
                    // Process this page
                    dtTempStart = DateTime.Now;
                    int TickCountStart = kernel32.GetTickCount();
                    // Every page in the run is preprocessed, analyzed and recognized with the page
                    // part of the same cached document params.
                    moDocument.Pages[pageNumber].PreprocessAnalyzeRecognize(moDocProcessingParams.PageProcessingParams);
                    LogTime(dtTempStart, DateTime.Now, "AnalyzeAndRecognize[" + Global.PageNumbers[pageNumber].ToString() + "]", true);
                    // if enabled, write the word locations of the page layout to file
                    if (Global.EnableWordLocationOutput)
                    {
                        dtTempStart = DateTime.Now;
                        // Runs only when word-location output is on. Besides writing the .ocr
                        // file, its ProcessLayout step replaces picture blocks with a placeholder
                        // when RetainPictures is off, and that changed layout is what gets
                        // exported later. Convert.ToInt16 throws OverflowException for page
                        // numbers above 32767.
                        ManipulateLayout(moDocument.Pages[pageNumber].Layout, Convert.ToInt16(Global.PageNumbers[pageNumber]));
                        dtEnd = DateTime.Now;
                        LogTime(dtTempStart, dtEnd, "ManipulateLayout[" + Global.PageNumbers[pageNumber].ToString() + "]", true);
                    }
                    // Release any resources, we no longer need
                    moDocument.Pages[pageNumber].Flush(false);

                    // Log page end time and calculate duration for page
                    dtPageEnd = DateTime.Now;
                    LogTime(dtPageStart, dtPageEnd, "PAGEPROCESSED[" + Global.PageNumbers[pageNumber].ToString() + "]", true);
                    // Fire Event
                    pctProgress = Convert.ToInt16(pageNumber / Global.TotalPages * 100);
                    // The owner may set miCancel during OcrProgress. DoEvents then processes
                    // pending window messages before the flag is checked, and a set flag throws,
                    // which BeginRecognize reports through DocFinish.
                    RaiseOcrProgress(pctProgress, ref miCancel);
                    System.Windows.Forms.Application.DoEvents();
                    if (miCancel)
                        throw new Exception("cancelled by user");
                    totaltime = (int)totaltime + Convert.ToInt16(dtPageEnd.Subtract(dtPageStart).Seconds);
                    // PageFinish always reports error code 0. A failing page instead ends the
                    // whole run with an exception.
                    RaisePageFinish(Global.PageNumbers[pageNumber], 0, "");
                }
                // Additional processing for exported formats prior to export
                DocumentEndProcess(dtStart);
                dtEnd = DateTime.Now;
            }
            catch (Exception ex)
            {
                if (((ex.GetHashCode() == CO_E_NOT_SUPPORTED) || (ex.GetHashCode() == CLASS_E_NOTLICENSED)) && (retryOCR))
                {
                    if (ex.GetHashCode() == E_INVALIDARG && retryOCR)
                    {
                        DocumentEndProcess(dtStart);
                    }
                    else
                    {
                        moDocProcessingParams = null;
                        throw new Exception("Image format is not supported");
                    }
                }
                else
                    throw;
            }
            finally
            {
                // Temp files from resaves are deleted whether the run succeeded or failed, and a
                // fresh list replaces the old one.
                pageDocs = null;
                moDocument = null;
                ExtendedFile.DeleteFiles(_tempFiles);
                _tempFiles = new List<string>();
            }
        }
        /// <summary>
        /// Builds the log banner and the column header whose widths match LogTime's fields. "Step"
        /// plus 41 spaces is 45 characters, the same as the 40-character label plus 5 spaces.
        /// "Start" plus 8 spaces and "End" plus 10 spaces are each 13, matching an 8-character
        /// HH:mm:ss time plus 5 spaces.
        /// </summary>
        private string GetLogHeader()
        {
            string strText = "*   Purpose     : To preview the time taken by OCR File creation";
            string strHdr = "Step" + new string(' ', 41) + "Start" + new string(' ', 8) + "End" + new string(' ', 10) + "Duration" + Environment.NewLine;
            int padlen = strText.Length;
            return new string('*', padlen) + Environment.NewLine +
                "*   Filename    : PerformanceLog.txt" + Environment.NewLine + 
                strText + Environment.NewLine +
                "*   Start Time  : " + DateTime.Now.ToString("MM/dd/yyy HH:mm") + Environment.NewLine +
                new string('*', padlen) + Environment.NewLine + Environment.NewLine  +
                strHdr + new string('=', strHdr.Length) + Environment.NewLine;

        }

        /// <summary>
        /// Writes page p of the input as a TIFF through PixToolViewer. Any exception becomes false,
        /// which Recognize reports as an unsupported image format.
        /// </summary>
        private bool ResaveImage(string strInputFile, string tempFile, int p)
        {
            try
            {
                PixToolViewer imgViewer = new PixToolViewer();
                imgViewer.SaveImageAsTIFF(strInputFile, tempFile, p);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes each listed file. A single try wraps the whole loop, so the first exception
        /// stops the remaining deletions and is ignored.
        /// </summary>
        private void DeleteFiles(List<string> _tempFiles)
        {
            try
            {
                foreach (string file in _tempFiles)
                {
                    ExtendedFile.Delete(file, true);
                }
                _tempFiles = new List<string>();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Writes mstrLog to the output root plus "_PerformanceLog.txt", after passing that name
        /// through CShell.GetAnsiFilename. DocumentEndProcess calls it only when LogPerformance is
        /// on.
        /// </summary>
        private void SaveLogFile()
        {
            // Create truncates any earlier log, so only the current log remains in the file.
            FileStream fs = new FileStream(CShell.GetAnsiFilename(mstrOutputRoot + "_PerformanceLog.txt",true), FileMode.Create, FileAccess.ReadWrite);
            StreamWriter writer = new StreamWriter(fs);
            writer.Write(mstrLog);         
            writer.Close();
            fs.Close();
        }

        /// <summary>
        /// Exports the whole document as UTF-8 text with page breaks and an empty line between
        /// paragraphs. DocumentEndProcess calls it for every format, so for AEF_Text this is the
        /// only export.
        /// </summary>
        private void ExportTextFile(string strOutFile)
        {
            int TickCountStart = kernel32.GetTickCount();
            TextExportParams textParams = frEngineManager.engine.CreateTextExportParams();
            textParams.UsePageBreaks = true;
            textParams.EncodingType = TextEncodingTypeEnum.TET_UTF8;
            textParams.InsertEmptyLineBetweenParagraphs = true;
            moDocument.Export(strOutFile, FileExportFormatEnum.FEF_TextUnicodeDefaults, textParams);
        }

        /// <summary>
        /// When PageStampFlag is set, adds a text block holding the page stamp to a page layout.
        /// PageStampPos 1 appends the block after the existing ones (index Count); 2 and every
        /// other value insert it at index 0. Three empty paragraphs are appended, each given a
        /// paragraph break, and the stamp is inserted at the start of paragraph 1.
        /// </summary>
        private void ApplyPageMarker(Layout pLayout, int iPageNo)
        {
            int blockIndex = 0;
            Region markRegion = frEngineManager.engine.CreateRegion();
            markRegion.AddRect(50, 50, 1000, 100);

            if (PageStampFlag)
            {
                switch (PageStampPos)
                {
                    case 1:
                        blockIndex = pLayout.Blocks.Count;
                        break;
                    case 2:
                        blockIndex = 0;
                        break;
                    default:
                        break;
                }

                IBlock markBlock = ((ILayoutBlocks)pLayout.Blocks).AddNew(BlockTypeEnum.BT_Text, markRegion, blockIndex);
                markBlock.GetAsTextBlock().Text.AppendEmptyParagraph();
                markBlock.GetAsTextBlock().Text.Paragraphs[markBlock.GetAsTextBlock().Text.Paragraphs.Count - 1].InsertParagraphBreak(0, frEngineManager.engine.CreateCharParams());
                markBlock.GetAsTextBlock().Text.AppendEmptyParagraph();
                markBlock.GetAsTextBlock().Text.Paragraphs[markBlock.GetAsTextBlock().Text.Paragraphs.Count - 1].InsertParagraphBreak(0, frEngineManager.engine.CreateCharParams());
                markBlock.GetAsTextBlock().Text.AppendEmptyParagraph();
                markBlock.GetAsTextBlock().Text.Paragraphs[markBlock.GetAsTextBlock().Text.Paragraphs.Count - 1].InsertParagraphBreak(0, frEngineManager.engine.CreateCharParams());
                markBlock.GetAsTextBlock().Text.Paragraphs[1].Insert(0, GetPageStamp(iPageNo), frEngineManager.engine.CreateCharParams());
            }
        }

        /// <summary>
        /// Builds the stamp for a 1-based page number. The page ID is Global.BatesNumbers[PageNo -
        /// 1], trimmed, or "(Unspecified)" when blank. A custom stamp fills in its tokens, taking
        /// the document number from the first Bates entry. Otherwise, for page 3, mode 1 gives "
        /// &lt;&lt;&lt; Page 3 &gt;&gt;&gt;", mode 2 gives " &lt;&lt;&lt; ID &gt;&gt;&gt;", and any
        /// other mode gives " &lt;&lt;&lt; ID / 3 &gt;&gt;&gt;".
        /// </summary>
        private string GetPageStamp(int PageNo)
        {
            string docNo = "",
                   pageId = Global.BatesNumbers[PageNo - 1].Trim();
            if (pageId.Length == 0)
                pageId = "(Unspecified)";

            if (Global.CustomStampFlag)
            {
                docNo = Global.BatesNumbers[0].Trim();
                // No token contains another, so the order of replacement doesn't matter. For
                // example, "&[page] of &[pages]" on page 3 with PageCount 10 becomes "3 of 10".
                return Global.PageStampText.Replace("&[page]", PageNo.ToString()).Replace("&[pages]", Convert.ToString( Global.PageCount)) .Replace("&[page id]", pageId)  .Replace("&[begdoc#]", docNo).Replace("<cr>",Environment.NewLine).Replace("<tab>","\t");
            }
            if (Global.PageStampMode == 1)
                return " <<< Page " + PageNo.ToString() + " >>>";
            if (Global.PageStampMode == 2)
                return " <<< " + pageId + " >>>";
            return " <<< " + pageId + " / " + PageNo.ToString() + " >>>";


        }
        /// <summary>
        /// Picks the export helper by format; PDF/A variants differ from plain PDF only in the
        /// enablePdfA flag. Other formats are exported with GetExportFormat's mapping and no
        /// parameters. DocumentEndProcess skips this method for AEF_Text.
        /// </summary>
        private void Export()
        {
            string strOutFile = mstrOutputRoot + mstrExportExtension;
            switch ((AbbyyExportFormat)miExportFormat)
            {
                case AbbyyExportFormat.AEF_DOC:
                case AbbyyExportFormat.AEF_DOCX:
                    ExportWordFile(strOutFile);
                    break;
                case AbbyyExportFormat.AEF_PDF_NORMAL:
                case AbbyyExportFormat.AEF_PDF_HIDDENTEXT:
                    ExportPDFFile(strOutFile, false);
                    break;
                case AbbyyExportFormat.AEF_PDFA_NORMAL:
                case AbbyyExportFormat.AEF_PDFA_HIDDENTEXT:
                    ExportPDFFile(strOutFile, true);
                    break;
                case AbbyyExportFormat.AEF_HTML:
                    ExportHTMLFile(strOutFile);
                    break;
                default:
                    moDocument.Export(strOutFile, GetExportFormat(), null);
                    break;
            }
        }

        /// <summary>
        /// DOC and RTF both export as RTF, and all four PDF variants export as PDF. HTML and text
        /// use their Unicode defaults, and any unmatched value also uses text. AEF_DOC files
        /// therefore hold RTF content under the .doc extension.
        /// </summary>
        private FileExportFormatEnum GetExportFormat()
        {
            FileExportFormatEnum efEnum;
            if ((miExportFormat == (int)AbbyyExportFormat.AEF_DOC) | (miExportFormat == (int)AbbyyExportFormat.AEF_RTF))
                efEnum = FileExportFormatEnum.FEF_RTF;
            else if (miExportFormat == (int)AbbyyExportFormat.AEF_DOCX)
                efEnum = FileExportFormatEnum.FEF_DOCX;
            else if ((miExportFormat == (int)AbbyyExportFormat.AEF_PDF_NORMAL) | (miExportFormat == (int)AbbyyExportFormat.AEF_PDF_HIDDENTEXT))
                efEnum = FileExportFormatEnum.FEF_PDF;
            else if ((miExportFormat == (int)AbbyyExportFormat.AEF_PDFA_NORMAL) | (miExportFormat == (int)AbbyyExportFormat.AEF_PDFA_HIDDENTEXT))
                efEnum = FileExportFormatEnum.FEF_PDF;
            else if (miExportFormat == (int)AbbyyExportFormat.AEF_Text)
                efEnum = FileExportFormatEnum.FEF_TextUnicodeDefaults;
            else if (miExportFormat == (int)AbbyyExportFormat.AEF_HTML)
                efEnum = FileExportFormatEnum.FEF_HTMLUnicodeDefaults;
            else
                efEnum = FileExportFormatEnum.FEF_TextUnicodeDefaults;
            return efEnum;
        }

        /// <summary>
        /// Exports HTML with lines kept and a flexible layout, writing pictures only when
        /// RetainPictures is on.
        /// </summary>
        private void ExportHTMLFile(string strOutputFile)
        {
            HTMLExportParams htmlParams = null;
            htmlParams = frEngineManager.engine.CreateHTMLExportParams();
            htmlParams.KeepLines = true;
            htmlParams.HTMLSynthesisMode = HTMLSynthesisModeEnum.HSM_FlexibleLayout;
            htmlParams.PictureExportParams.Resolution = -1;
            htmlParams.PictureExportParams.ColorPictureFormats = 32;
            if (!RetainPictures)
                htmlParams.WritePictures = false;
            else
                htmlParams.WritePictures = true;
            moDocument.Export(strOutputFile, GetExportFormat(), htmlParams);
            htmlParams = null;
        }


        /// <summary>
        /// Normal PDF variants put text with pictures, except for the seven listed languages, which
        /// get image over text; hidden-text variants always use image over text. With
        /// RetainPictures off, the mode becomes text only. The MRC and scenario branch below still
        /// follows textExportMode, so a hidden-text PDF without pictures is written text-only with
        /// MRC disabled and the speed scenario.
        /// </summary>
        private void ExportPDFFile(string strOutFile, bool enablePdfA)
        {
            int TickCountStart = kernel32.GetTickCount();
            PDFExportParams pdfParams;
            PDFExportModeEnum textExportMode;
            if ((miExportFormat == (int)AbbyyExportFormat.AEF_PDF_NORMAL) | (miExportFormat == (int)AbbyyExportFormat.AEF_PDFA_NORMAL))
            {
                textExportMode = PDFExportModeEnum.PEM_TextWithPictures;
                if ((miLanguage == (int)AbbyyTextLanguage.ATL_ChineseTaiwan) || (miLanguage == (int)AbbyyTextLanguage.ATL_Japanese) || (miLanguage == (int)AbbyyTextLanguage.ATL_Hebrew) || (miLanguage == (int)AbbyyTextLanguage.ATL_Korean) || (miLanguage == (int)AbbyyTextLanguage.ATL_Thai) || (miLanguage == (int)AbbyyTextLanguage.ATL_ChinesePRC) || (miLanguage == (int)AbbyyTextLanguage.ATL_Greek))
                {
                    textExportMode = PDFExportModeEnum.PEM_ImageOnText;
                }
            }
            else
                textExportMode = PDFExportModeEnum.PEM_ImageOnText;
            pdfParams = frEngineManager.engine.CreatePDFExportParams();
            // mbRequireUnicodeFonts comes from the last InitializeProcessingParams. Fonts are
            // therefore embedded for its Unicode-font languages and for every PDF/A export.
            if (mbRequireUnicodeFonts | enablePdfA)
                pdfParams.PDFFeatures.FontEmbeddingMode = FontEmbeddingModeEnum.FEM_Embed;
            pdfParams.PDFFeatures.EnableLinearization = true;
            if (!RetainPictures)
                pdfParams.TextExportMode = PDFExportModeEnum.PEM_TextOnly;
            else
                pdfParams.TextExportMode = textExportMode;
            pdfParams.PictureCompressionParams.ColorPictureFormats = 32;
            if (textExportMode == PDFExportModeEnum.PEM_ImageOnText)
            {
                pdfParams.MRCMode = PDFMRCModeEnum.MRC_Disable;
                pdfParams.Scenario = PDFExportScenarioEnum.PES_MaxSpeed;
            }
            else
            {
                pdfParams.PDFFeatures.ReplaceUncertainWordsWithImage = false;
                pdfParams.MRCMode = PDFMRCModeEnum.MRC_Auto;
                pdfParams.Scenario = PDFExportScenarioEnum.PES_Balanced;
            }
            if (enablePdfA)
                pdfParams.PDFAComplianceMode = PDFAComplianceModeEnum.PCM_Pdfa_1b;
            else
                pdfParams.PDFAComplianceMode = PDFAComplianceModeEnum.PCM_None;
            moDocument.Export(strOutFile, FileExportFormatEnum.FEF_PDF, pdfParams);
        }
        /// <summary>
        /// Shared by DOC and DOCX. Both keep lines and pages and write pictures only when
        /// RetainPictures is on; only DOCX switches to the editable-copy synthesis mode. The file
        /// format comes from GetExportFormat, so DOC is written as RTF.
        /// </summary>
        private void ExportWordFile(string strOutputFile)
        {
            RTFExportParams rftParams = frEngineManager.engine.CreateRTFExportParams();
            rftParams.KeepLines = true;
            rftParams.PictureExportParams.Resolution = -1;
            rftParams.PictureExportParams.ColorPictureFormats = 32;
            rftParams.KeepPages = true;
            if (!RetainPictures)
                rftParams.WritePictures = false;
            else
                rftParams.WritePictures = true;
            if (miExportFormat == (int)AbbyyExportFormat.AEF_DOCX)
                rftParams.PageSynthesisMode = RTFPageSynthesisModeEnum.PSM_RTFEditableCopy;
            moDocument.Export(strOutputFile, GetExportFormat(), rftParams);
            rftParams = null;
        }
        /// <summary>
        /// Main function which manipulates Layout object (af_Abbyy)
        /// </summary>
        private void ManipulateLayout(Layout oLayout, short iPageNo)
        {
            // Collects every word on one page with its box and confidence, then writes root +
            // ".ocr" (the same name for every page) and, when logging is on, appends the page to
            // _OCR.txt. Page confidence is 100 minus the percentage of suspicious characters: 10
            // of 200 is 5 percent, giving 95. A page with no characters counts as one character
            // and scores 100.
            try
            {
                curPage = new COcrPage();
                curPage.PageNo = iPageNo;
                miTotalChars = 0;
                miTotalSuspects = 0;
                ProcessLayout(oLayout);
                miTotalChars = (miTotalChars == 0) ? 1 : miTotalChars;
                curPage.Confidence = (short)(100 - Convert.ToInt16(((double) miTotalSuspects / (double)miTotalChars) * 100d));
                string strOutFile;
                if (mbLogEnabled)
                {
                    strOutFile = mstrOutputRoot + "_OCR.txt";
                    SaveAsText(CShell.GetAnsiFilename(strOutFile, true));
                }
                strOutFile = mstrOutputRoot + ".ocr";
                curPage.SaveToFile(CShell.GetAnsiFilename(strOutFile, true));
                curPage = null;
            }
            catch (Exception)
            {
                // curPage is cleared on failure as well, so the next page starts fresh.
                curPage = null;
                throw;
            }

        }

        /// <summary>
        /// Appends one page to a UTF-8 file without a byte-order mark. A 40-asterisk banner shows
        /// the page number and confidence, followed by one line per word: running ID, box,
        /// confidence and quoted text, for example 1,120,340,210,372,98,"Hello". With gbToUTF8 on,
        /// the text is passed through Unicode.EncodeUTF8 and its quotes are doubled.
        /// </summary>
        private bool SaveAsText(string strOutFile)
        {
            DateTime dtStart, dtEnd;
            string pageDelim = string.Empty;
            try
            {
                dtStart = DateTime.Now;
                pageDelim = pageDelim.PadLeft(40, '*');
                StreamWriter sw = new StreamWriter(strOutFile, true, new System.Text.UTF8Encoding(false));
                sw.WriteLine(pageDelim);
                sw.WriteLine("*  PAGE " + curPage.PageNo.ToString());
                sw.WriteLine("*  PAGE CONFIDENCE " + curPage.Confidence.ToString());
                sw.WriteLine(pageDelim);
                long wordID = 0;
                foreach (COcrWord word in curPage.Words)
                {
                    wordID++;
                    string rwd = string.Empty;
                    if (Global.gbToUTF8)
                        rwd = Unicode.EncodeUTF8(word.Text,true).Replace("\"","\"\"");

                    sw.WriteLine(wordID.ToString() + "," + word.Left.ToString() + "," + word.Top.ToString() + "," + word.Right.ToString() + "," + word.Bottom.ToString() + "," + word.Confidence.ToString() + "," + (Global.gbToUTF8 ? ("\"" + rwd + "\"") : ("\"" + word.Text + "\"")));
                }
                sw.Close();
                dtEnd = DateTime.Now;
                LogTime(dtStart, dtEnd, "SaveAsText");
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Walks the top-level blocks. Picture blocks are replaced by a text placeholder when
        /// RetainPictures is off, and every other block is counted into the page statistics.
        /// RemovePicture inserts its new block at the index it deleted, so the block count and the
        /// loop index stay valid.
        /// </summary>
        private void ProcessLayout(Layout oLayout)
        {
            LayoutBlocks listblocks = oLayout.Blocks;
            Block block;
            for (int i = 0; i < listblocks.Count; i++)
            {
                block = (Block)listblocks[i];
                if (((int)block.Type == (int)BlockTypeEnum.BT_VectorPicture) | ((int)block.Type == (int)BlockTypeEnum.BT_RasterPicture))
                {
                    if (!RetainPictures)
                        RemovePicture(i, block, oLayout);
                }
                else
                {
                    CalculateStatisticsForBlock(block);
                }
            }
        }

        /// <summary>
        /// Text blocks contribute their paragraphs, and tables recurse into each cell's block, so
        /// nested tables are covered too. Other block types add nothing.
        /// </summary>
        private void CalculateStatisticsForBlock(Block oBlock)
        {
            if ((int)oBlock.Type == (int)BlockTypeEnum.BT_Text)
                CalculateStatistics(oBlock.GetAsTextBlock().Text.Paragraphs);
            else if (oBlock.Type == BlockTypeEnum.BT_Table)
            {
                TableCells gCells = oBlock.GetAsTableBlock().Cells;
                TableCell gCell;

                for (int m = 0; m < gCells.Count; m++)
                {
                    gCell = gCells[m];
                    CalculateStatisticsForBlock((Block)gCell.Block);
                }
            }

        }

        private void CalculateStatistics(Paragraphs oParagraphs)
        {
            Paragraph oParagraph;
            Words paragraphWords;
            Word oWord;

            for (int j = 0; j < oParagraphs.Count; j++)
            {
                oParagraph = oParagraphs[j];
                paragraphWords = oParagraph.Words;
                for (int k = 0; k < paragraphWords.Count; k++)
                {
                    oWord = paragraphWords[k];
                    AddWordToPage(oWord, oParagraph);
                }
            }
        }

        /// <summary>
        /// Builds one COcrWord from the paragraph characters at FirstSymbolPosition through
        /// FirstSymbolPosition + length - 1. The first character sets all four edges; later ones
        /// can only raise the top or lower the bottom, and the last sets the right edge. Confidence
        /// is the rounded average of 98 per plain and 75 per suspicious character: 173 / 2 = 86.5
        /// rounds to even, giving 86.
        /// </summary>
        private void AddWordToPage(Word oWord, Paragraph oParagraph)
        {

            CharParams charParams;
            string strWord;
            short left = 0;
            short top = 0;
            short right = 0;
            short bottom = 0;
            try
            {
                strWord = oWord.Text;
                // The length is added before any character is read, so a word dropped by the catch
                // below still counts toward the page's character total.
                miTotalChars += strWord.Length;
                COcrWord curWord;
                int firstCharIndex, endChar, iconfidenceTotal = 0;
                firstCharIndex = oWord.FirstSymbolPosition;
                endChar = (oWord.FirstSymbolPosition) + ((strWord.Length) - 1);
                charParams = frEngineManager.engine.CreateCharParams();
                for (int iLetter = firstCharIndex; iLetter <= endChar; iLetter++)
                {
                    try
                    {
                        // If reading a character throws, charParams keeps the values from the
                        // previous character and is used as is.
                        oParagraph.GetCharParams(iLetter, charParams);
                    }
                    catch
                    { }
                    iconfidenceTotal += GetConfidenceLevel(charParams);
                    if (charParams.IsSuspicious)
                        miTotalSuspects++;
                    if (iLetter == firstCharIndex)
                    {
                        left = (short)charParams.Left;
                        top = (short)charParams.Top;
                        bottom = (short)charParams.Bottom;
                        right = (short)charParams.Right;
                    }
                    else
                    {
                        if (iLetter == endChar)
                            right = (short)charParams.Right;
                        if (charParams.Top < top)
                            top = (short)charParams.Top;
                        if (charParams.Bottom > bottom)
                            bottom = (short)charParams.Bottom;
                    }
                }
                curWord = new COcrWord();
                curWord.Confidence = (short)Math.Round(((double)iconfidenceTotal / strWord.Length));
                curWord.Text = strWord;
                curWord.Left = left;
                curWord.Top = top;
                curWord.Right = right;
                curWord.Bottom = bottom;
                curPage.Words.Add(curWord);
            }
            catch (Exception e)
            {
                // Invalid-argument errors, recognized by message text or by HResult, drop just
                // this word. Any other error is rethrown and stops the page.
                if (!(e.Message.ToString().Contains("One or more arguments are invalid")) && (e.HResult != E_INVALIDARG))
                    throw e;
            }
        }

        private int GetConfidenceLevel(CharParams charParams)
        {
            if (!charParams.IsSuspicious)
                return 98;
            return 75;
        }

        /// <summary>
        /// Replaces the picture block at pIndex with a text block covering the picture's region.
        /// The new block is built like a page stamp block, and its paragraph 1 starts with
        /// "&lt;&lt;&lt;Picture&gt;&gt;&gt;".
        /// </summary>
        private void RemovePicture(int pIndex, Block pSrc, Layout pLayout)
        {
            Block textBlock;
            Region pictureRegion = frEngineManager.engine.CreateRegion();
            pictureRegion.AddRect(50, 50, 1000, 100);
            pictureRegion.CopyFrom(pSrc.Region);
            pLayout.Blocks.DeleteAt(pIndex);
            textBlock = (Block)((ILayoutBlocks)pLayout.Blocks).AddNew(FREngine.BlockTypeEnum.BT_Text, pictureRegion, pIndex);
            textBlock.GetAsTextBlock().Text.AppendEmptyParagraph();
            textBlock.GetAsTextBlock().Text.Paragraphs[textBlock.GetAsTextBlock().Text.Paragraphs.Count - 1].InsertParagraphBreak(0, frEngineManager.engine.CreateCharParams());
            textBlock.GetAsTextBlock().Text.AppendEmptyParagraph();
            textBlock.GetAsTextBlock().Text.Paragraphs[textBlock.GetAsTextBlock().Text.Paragraphs.Count - 1].InsertParagraphBreak(0, frEngineManager.engine.CreateCharParams());
            textBlock.GetAsTextBlock().Text.AppendEmptyParagraph();
            textBlock.GetAsTextBlock().Text.Paragraphs[textBlock.GetAsTextBlock().Text.Paragraphs.Count - 1].InsertParagraphBreak(0, frEngineManager.engine.CreateCharParams());
            textBlock.GetAsTextBlock().Text.Paragraphs[1].Insert(0, "<<<Picture>>>", frEngineManager.engine.CreateCharParams());
        }

        ///<summary>When Initialize Called, set OCR Recognition Proccess Parameters</summary>
        private void InitializeProcessingParams()
        {
            // Builds the params used by every page and by the final synthesis, from the rotation,
            // quality, layout, language and output settings current at that moment. Text output
            // turns on text extraction mode and gray and text color detection, and turns off
            // hyperlink detection. It also sets mbRequireUnicodeFonts, which ExportPDFFile reads.
            PageProcessingParams pageParams = null;
            try
            {
                moDocProcessingParams = frEngineManager.engine.CreateDocumentProcessingParams();

                moDocProcessingParams.PerformSynthesis = true;
                pageParams = moDocProcessingParams.PageProcessingParams;

                // Pre-processing parameters
                if (miAutoRotateSetting == 1)
                {
                    pageParams.PerformPreprocessing = true;
                    // During the pre-processing stage, parameters of the following algorithms can be changed: 

                    pageParams.PagePreprocessingParams.CorrectOrientation = true; // we will check for page orientation 
                    // we will check 4 orientations on page 
                    pageParams.PagePreprocessingParams.OrientationDetectionParams.OrientationDetectionMode = OrientationDetectionModeEnum.ODM_Normal;
                    // we don't need to check if image was inverted
                    pageParams.PagePreprocessingParams.CorrectInvertedImage = false;
                    // we don't need to correct skewed pages
                    pageParams.PagePreprocessingParams.GeometryCorrectionMode = GeometryCorrectionModeEnum.GCM_DontCorrect;
                    // we don't need to correct image resolution
                    pageParams.PagePreprocessingParams.ResolutionCorrectionMode = ResolutionCorrectionModeEnum.RCM_DontCorrect;
                }
                else
                    pageParams.PerformPreprocessing = false; // false case is to go ahead

                // Object extraction parameters
                // Trigger for detection of characters printed by dot matrix printers assuming that appearance of matrix printers in text is less frequent than any other characters
                pageParams.ObjectsExtractionParams.DetectMatrixPrinter = (miQuality == AbbyyPageQuality.APQ_MATRIX);
                // Trigger for detection of characters that were printed with false characters. During processing these characters are excluded.
                pageParams.ObjectsExtractionParams.DetectPorousText = (miQuality == AbbyyPageQuality.APQ_MATRIX);
                // Trigger "Simplified algorithm of finding segments on document image"
                pageParams.ObjectsExtractionParams.FastObjectsExtraction = false;
                pageParams.ObjectsExtractionParams.DetectTextOnPictures = true;

                // Page analysis parameters
                // Defines whether the text mode should be used for the initial page segmentation into blocks.Under the text setting the program searches for characters first and then groops these characters into lines, lines into paragraphs
                // and paragraphs into blocks When TRUE text algorithm of finding segments on document image is used. 
                pageParams.PageAnalysisParams.EnableTextExtractionMode = IsText();
                // Set Column recognition is enable or disable... Single Column := Disable the use of complex algorithms of page analysis when it is not absolutely necessary and use of simplified methods only.
                pageParams.PageAnalysisParams.ProhibitModelAnalysis = (miPageLayout == AbbyyPageLayout.APL_SINGLECOLUMN);

                // Text recognition parameters
                pageParams.RecognizerParams.FastMode = mbFastMode;
                // FastMode and BalancedMode are always set opposite to each other, from the INI's
                // FastMode key.
                pageParams.RecognizerParams.BalancedMode = !mbFastMode;
                // Automatic language detection stays off. Unless the system default is selected,
                // the predefined language string set below is used, and it includes English as a
                // second language.
                pageParams.RecognizerParams.DetectLanguage = false;
                if (miLanguage != (int)AbbyyTextLanguage.ATL_SystemDefault)
                    pageParams.RecognizerParams.SetPredefinedTextLanguage(GetLanguageNames());
                if (miQuality != AbbyyPageQuality.APQ_NORMAL)
                    PopulatePossibleTextTypes(pageParams);

                // Page synthesis parameters are related to finalizing the page synthesis stage. NOTE: Synthesis is required prior to export
                pageParams.SynthesisParamsForPage.AllowGrayTextColor = (IsText() ? ThreeStatePropertyValueEnum.TSPV_Yes :
                                                                            ThreeStatePropertyValueEnum.TSPV_No);

                pageParams.SynthesisParamsForPage.DetectTextColor = (IsText() ? ThreeStatePropertyValueEnum.TSPV_Yes :
                                                                            ThreeStatePropertyValueEnum.TSPV_No);
                pageParams.SynthesisParamsForPage.CorrectDynamicRange = ThreeStatePropertyValueEnum.TSPV_No;

                pageParams.SynthesisParamsForPage.DetectBackgroundColor = ThreeStatePropertyValueEnum.TSPV_Yes;

                pageParams.SynthesisParamsForPage.DetectDocumentLinks = false;
                pageParams.SynthesisParamsForPage.DetectHyperlinks = !IsText();

                pageParams.SynthesisParamsForPage.DetectFontFormattingAtPageLevel = false;
                SetFontDetectionParams(pageParams.SynthesisParamsForPage.FontFormattingDetectionParams);

                // FormatRequiresFontDetection always returns true. Document-level font detection
                // is therefore on, and both levels get every flag from SetFontDetectionParams.
                moDocProcessingParams.SynthesisParamsForDocument.DetectFontFormatting = FormatRequiresFontDetection();
                SetFontDetectionParams(moDocProcessingParams.SynthesisParamsForDocument.FontFormattingDetectionParams);

                // Reset first, then set true by the switch for the system default, both Chinese
                // values, Japanese, Hebrew, Korean, Greek and Thai.
                mbRequireUnicodeFonts = false;

                switch (miLanguage)
                {
                    case (int)AbbyyTextLanguage.ATL_SystemDefault:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_ChinesePRC:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_Japanese:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_Hebrew:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_Korean:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_ChineseTaiwan:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_Greek:
                        mbRequireUnicodeFonts = true;
                        break;
                    case (int)AbbyyTextLanguage.ATL_Thai:
                        mbRequireUnicodeFonts = true;
                        break;
                    default:
                        mbRequireUnicodeFonts = false;
                        break;
                }

            }
            catch (Exception)
            {
                throw;
            }

        }

        private string GetLanguageNames()
        {
            // Returns the engine name of the selected language followed by ",English", unless
            // English itself is selected; an alias N gives "N,English".
            string strName = GetLanguageName(miLanguage);
            if (miLanguage != (int)AbbyyTextLanguage.ATL_English)
            {
                strName += ",English";
            }
            return strName;
        }

        private string GetLanguageName(long ID)
        {
            OcrSetting setting;
            string strName = string.Empty;
            // Looks the ID up by its decimal string key. When extended properties exist, their
            // LanguageAlias value is used; an empty alias, or no extended properties, falls back
            // to the display name.
            setting = (OcrSetting)mcLanguages.Item(Convert.ToString(ID));
            if (setting.ExtendedProperties != null)
                strName= setting.ExtendedProperties["LanguageAlias"].ToString();
            if (strName.Length == 0)
                strName = setting.Name;
            return strName;
        }

        ///<summary>If user sets an option for page query - set these settings</summary>
        private void PopulatePossibleTextTypes(PageProcessingParams oParam)
        {
            // Maps each non-normal quality to one fixed TextTypes value. APQ_NORMAL never reaches
            // here, so the engine default stays in place.
            switch (miQuality)
            {
                case AbbyyPageQuality.APQ_TYPEWRITER:
                    oParam.RecognizerParams.TextTypes = 2;
                    break;
                case AbbyyPageQuality.APQ_MATRIX:
                    oParam.RecognizerParams.TextTypes = 4;
                    break;
                case AbbyyPageQuality.APQ_OCRA:
                    oParam.RecognizerParams.TextTypes = 32;
                    break;
                case AbbyyPageQuality.APQ_OCRB:
                    oParam.RecognizerParams.TextTypes = 64;
                    break;
                case AbbyyPageQuality.APQ_MICR:
                    oParam.RecognizerParams.TextTypes = 256;
                    break;
                default:
                    break;
            }
        }

        private void SetFontDetectionParams(FontFormattingDetectionParams fontFormattingDetectionParams)
        {
            // Every font formatting detection flag is turned on; the same method is applied to the
            // page params and the document params.
            fontFormattingDetectionParams.DetectBold = true;
            fontFormattingDetectionParams.DetectDropCaps = true;
            fontFormattingDetectionParams.DetectFontSize = true;
            fontFormattingDetectionParams.DetectItalic = true;
            fontFormattingDetectionParams.DetectSerifs = true;
            fontFormattingDetectionParams.DetectSmallCaps = true;
            fontFormattingDetectionParams.DetectFontFamily = true;
            fontFormattingDetectionParams.DetectSpacing = true;
            fontFormattingDetectionParams.DetectScaling = true;
            fontFormattingDetectionParams.DetectSubscriptsSuperscripts = true;
            fontFormattingDetectionParams.DetectUnderlineStrikeout = true;
        }

        ///<summary>function which determine how formating present in document(do we need to detect bold or italic fonts )</summary>
        private bool FormatRequiresFontDetection()
        {
            //True to the Detect format from the document

            return true;
        }
        private void TriggerRecognition(bool bRetryFlag)
        {
            // The retry flag is only recorded; the run itself is the same BeginRecognize call.
            mbRetryOCRFlag = bRetryFlag;
            BeginRecognize();
        }
        /// <summary>
        /// Releases the cached params and the engine and clears the owner unless asked not to. It
        /// then resets the loaded and cancel flags so a later Initialize loads the engine again.
        /// The public Terminate() calls this overload with true. DoEvents runs five times to
        /// process pending window messages, and every exception is ignored.
        /// </summary>
        private void Terminate(bool ClearOwnerRef = true)
        {

            try
            {
                moDocProcessingParams = null;
                UnloadFREngine();
                if (ClearOwnerRef)
                    moOwner = null;
                mbInitialized = false;
                miCancel = false;

                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
                Application.DoEvents();
            }
            catch (Exception)
            {
                 // there are many reasons for exceptions.  Don't pay attention to any error raised during 
                // a close or error recovery operation.  The user has already terminated the operation.
            }
        }

        /// <summary>
        /// When LogPerformance is on, appends one fixed-width line to mstrLog. The label is cut or
        /// padded to 40 characters and followed by five spaces. Next come the start and end times
        /// as HH:mm:ss, each followed by five spaces, and then the Seconds component of the elapsed
        /// time. "AddImageFile[3]" is 15 characters and gets 25 spaces. With bDiff false, only the
        /// label is written.
        /// </summary>
        private void LogTime(DateTime dtStartTime, DateTime dtEndTime, string strText = "", bool bDiff = true)
        {
            string timeInfo = "";
            if (!mbLogPerformance)
                return;
            if (strText.Length > 0)
            {
                timeInfo = strText.Substring(0, Math.Min(40, strText.Length));
                timeInfo += new string(' ', 40 - timeInfo.Length);
            }
            else
                timeInfo = new string(' ', 40);
            if (bDiff)
            {
                timeInfo += new string(' ', 5);
                timeInfo += dtStartTime.ToString("HH:mm:ss") + new string(' ', 5);
                timeInfo += dtEndTime.ToString("HH:mm:ss") + new string(' ', 5); // If column widths are changed, update the log header above
                timeInfo +=  dtEndTime.Subtract(dtStartTime).Seconds.ToString();
            }
            timeInfo += Environment.NewLine;
            mstrLog += timeInfo;
        }

        /// <summary>
        /// Disposes the manager only when an engine was loaded into it; the manager object itself
        /// stays in frEngineManager.
        /// </summary>
        private void UnloadFREngine()
        {
            // R7:Modified, because the ForeBackManager.exe was always running:
            if (frEngineManager.engine != null)
            {
                frEngineManager.Dispose();
            }
        }

        /// <summary>
        /// Finalize the document for export. Synthesize the document
        /// The decision whether to synthesize or not is made according to Global.OcrFormat
        /// Export the document to Global.OcrDestRoot
        /// </summary>
        private void DocumentEndProcess(DateTime dtMethodStart)
        {
            // Non-text formats are synthesized at document level before the chosen export, and the
            // owner gets SaveStart before any file is written. Page stamps are added only after
            // that export, so among the outputs only the text file carries them. The log ends with
            // the duration of the whole Recognize run and is saved if enabled.
            if (!IsText())
            {
                DateTime dtStart = DateTime.Now;
                moDocument.Synthesize(moDocProcessingParams.SynthesisParamsForDocument);
                LogTime(dtStart, DateTime.Now, "Document Synthesis ...", true);
            }
            RaiseSaveStart();

            if (miExportFormat != (int)AbbyyExportFormat.AEF_Text)
                Export();
            
            // Apply page stamps, then always export text.
            for (int i = 0; i < moDocument.Pages.Count; i++)
                ApplyPageMarker(moDocument.Pages[i].Layout, (int)Convert.ToInt16(Global.PageNumbers[i]));

            // ApplyPageMarker above adds nothing when PageStampFlag is off. Its page numbers go
            // through Convert.ToInt16, which throws above 32767. When stamps were added, the
            // document is synthesized again before the text export.
            if (PageStampFlag)
            {
                moDocument.Synthesize(moDocProcessingParams.SynthesisParamsForDocument);
            }

            ExportTextFile(mstrOutputRoot + ".txt");
            LogTime(dtMethodStart, DateTime.Now, "Recognize Method", true);
            if (mbLogPerformance)
               SaveLogFile();

        }

        #endregion

        #region Fire Event Methods

        /// <summary>
        /// Each Raise method forwards to the owner stored by Initialize; when no owner is set, the
        /// call throws a NullReferenceException.
        /// </summary>
        private void RaiseDocFinish(int ErrCode, string ErrMessage)
        {
            moOwner.DocFinish(ErrCode, ErrMessage);
        }

        /// <summary>
        /// The owner may set Cancel to true to stop the run after the current page.
        /// </summary>
        private void RaiseOcrProgress(int Pct, ref bool Cancel)
        {
            moOwner.OcrProgress(Pct, ref Cancel);
        }

        private void RaisePageFinish(int PageNbr, int ErrCode, string ErrMessage)
        {
            moOwner.PageFinish(PageNbr, ErrCode, ErrMessage);
        }

        private void RaisePageStart(int PageNbr)
        {
            moOwner.PageStart(PageNbr);
        }

        private void RaiseSaveStart()
        {
            moOwner.SaveStart();
        }
        #endregion
    }
}
