/*
 * Each engine instance keeps its option values and the option lists it offers, while the running
 * job lives in the static fields of Global, which every engine shares. Calls go in order:
 * Initialize starts Tesseract, Recognize fills Global and loops over the picked pages, and
 * Terminate releases the engine. Settings used by Tesseract, such as Language, must be set before
 * Initialize to take effect. Each page's result or error is written by Global.AppendCurrentPage
 * before the owner's PageFinish for that page is called.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using IxvaroOcrServer.Interfaces;
using IxvaroOcrServer.Persistence;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Ocr;
using Vintasoft.Imaging.Ocr.Tesseract;

namespace IxvaroOcrServer
{
    /// <summary>
    /// OCR through the VintaSoft imaging toolkit's Tesseract engine, whose binaries are expected in
    /// an "OCR" folder beside this assembly. Produces text output only: each page is loaded,
    /// recognized and appended to the output file through Global.AppendCurrentPage, with the
    /// owner told of each page's start and finish and of the document's end. Recognition runs on
    /// the calling thread.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class VintasoftEngine : IOCREngine
    {
        /// <summary>
        /// Enum values are the IDs registered in the collections below and stored in the m_ fields,
        /// so they are also the keys clients pass back.
        /// </summary>
        private enum VintasoftExportFormat
        {
            VEF_Text = 1
        }

        private enum VintasoftAutoRotate
        {
            VAR_Off = 0,
            VAR_On = 1
        }

        private enum VintasoftPageLayout
        {
            VPL_AutoDetect = 1,
            VPL_SingleColumn = 2
        }

        private enum VintasoftPageQuality
        {
            VPQ_Normal = 1
        }

        /// <summary>
        /// Filled by the constructor with each item keyed by its ID as a string. m_Properties stays
        /// empty.
        /// </summary>
        private COMCollection m_AutoRotateSettings, m_OutputFormats, m_PageLayouts, m_Languages, m_PageQualities, m_Properties;
        private int m_ExportFormat = (int)VintasoftExportFormat.VEF_Text;
        private string m_ExportExt = ".txt";
        private int m_Language = (int)OcrLanguage.English;
        private int m_AutoRotate = (int)VintasoftAutoRotate.VAR_Off;
        private int m_PageLayout = (int)VintasoftPageLayout.VPL_AutoDetect;
        private int m_PageQuality = (int)VintasoftPageQuality.VPQ_Normal;
        private string m_PageStampText;
        private bool m_AutoDeskew, m_RetainPictures, m_RetainLayout, m_PDFThumbnails, m_WebOptimizedPDF;

        /// <summary>
        /// Set by Initialize and called by BeginRecognize for progress, page start and finish, and
        /// document end.
        /// </summary>
        private IOCRClient m_Owner;
        /// <summary>
        /// Null until Initialize succeeds, and null again after a failed Initialize or after
        /// Terminate. RecognizePage checks it for every page.
        /// </summary>
        private TesseractOcr m_Ocr;
        /// <summary>
        /// Message from the last failed Initialize, thrown again by RecognizePage so each page
        /// reports why recognition could not run.
        /// </summary>
        private string m_InitError = "";

        /// <summary>
        /// Keys are Convert.ToString of the ID, which matches the lookups in ExportFormat and
        /// Language. For example, English is found under the key for (int)OcrLanguage.English.
        /// </summary>
        public VintasoftEngine()
        {
            m_AutoRotateSettings = new COMCollection();
            Global.AddOcrSetting(ref m_AutoRotateSettings, OcrSettingTypes.OCR_AUTO_ROTATE, (int)VintasoftAutoRotate.VAR_Off, "OFF");
            Global.AddOcrSetting(ref m_AutoRotateSettings, OcrSettingTypes.OCR_AUTO_ROTATE, (int)VintasoftAutoRotate.VAR_On, "ON");

            m_Languages = new COMCollection();
            Global.AddOcrSetting(ref m_Languages, OcrSettingTypes.OCR_LANGUAGE, (int)OcrLanguage.English, "English");
            Global.AddOcrSetting(ref m_Languages, OcrSettingTypes.OCR_LANGUAGE, (int)OcrLanguage.Spanish, "Spanish");

            m_PageLayouts = new COMCollection();
            Global.AddOcrSetting(ref m_PageLayouts, OcrSettingTypes.OCR_PAGE_LAYOUT, (int)VintasoftPageLayout.VPL_AutoDetect, "Auto Detect");
            Global.AddOcrSetting(ref m_PageLayouts, OcrSettingTypes.OCR_PAGE_LAYOUT, (int)VintasoftPageLayout.VPL_SingleColumn, "Single Column");

            m_PageQualities = new COMCollection();
            Global.AddOcrSetting(ref m_PageQualities, OcrSettingTypes.OCR_PAGE_QUALITY, (int)VintasoftPageQuality.VPQ_Normal, "Normal");

            m_OutputFormats = new COMCollection();
            Global.AddOcrFormat(ref m_OutputFormats, (int)VintasoftExportFormat.VEF_Text, "Standard Text Document", ".txt");

            m_Properties = new COMCollection();
        }

        #region Settings

        public bool AutoDeskew { get => m_AutoDeskew; set => m_AutoDeskew = value; }

        public int AutoRotate { get => m_AutoRotate; set => m_AutoRotate = value; }

        /// <summary>
        /// Only IDs in the format collection are taken; any other value falls back to text.
        /// </summary>
        public int ExportFormat
        {
            get => m_ExportFormat;
            set
            {
                // An ID of 1 is looked up as "1", the key AddOcrFormat gave the text format.
                if (m_OutputFormats.Exists(Convert.ToString(value)))
                {
                    m_ExportExt = ((OcrFormat)m_OutputFormats.Item(Convert.ToString(value))).DefaultExt;
                    m_ExportFormat = value;
                }
                else
                {
                    // An unknown ID resets both the format ID and the extension, so the output
                    // path never pairs a rejected ID with a stale extension.
                    SetTextOutput();
                }
            }
        }

        /// <summary>
        /// Only IDs in the language collection are taken; any other value keeps English.
        /// </summary>
        public int Language
        {
            get => m_Language;
            // The value is only passed to Tesseract when Initialize runs, so a change made after
            // Initialize waits for the next Initialize.
            set => m_Language = m_Languages.Exists(Convert.ToString(value)) ? value : (int)OcrLanguage.English;
        }

        public int PageLayout { get => m_PageLayout; set => m_PageLayout = value; }

        public int PageQuality { get => m_PageQuality; set => m_PageQuality = value; }

        /// <summary>
        /// These three write straight to Global, where WritePage reads them, so any other engine
        /// sharing Global sees the same values.
        /// </summary>
        public bool PageStampFlag { get => Global.PageStampFlag; set => Global.PageStampFlag = value; }

        public int PageStampMode { get => Global.PageStampMode; set => Global.PageStampMode = value; }

        public int PageStampPos { get => Global.PageStampPos; set => Global.PageStampPos = value; }

        /// <summary>
        /// Held only in this engine. The custom stamp built by Global.GetPageStamp comes from
        /// Global.PageStampText, which LoadSharedSettings reads from the INI file.
        /// </summary>
        public string PageStampText { get => m_PageStampText; set => m_PageStampText = value; }

        public bool RetainPictures { get => m_RetainPictures; set => m_RetainPictures = value; }

        public bool RetainLayout { get => m_RetainLayout; set => m_RetainLayout = value; }

        public bool PDFThumbnails { get => m_PDFThumbnails; set => m_PDFThumbnails = value; }

        public bool WebOptimizedPDF { get => m_WebOptimizedPDF; set => m_WebOptimizedPDF = value; }

        /// <summary>Text is the only output, so there is no PDF format to add or remove.</summary>
        public bool EnablePdfOutput { set { } }

        public bool SupportsRetainLayout => false;

        public bool SupportsOptimizedPDF => false;

        public bool SupportsThumbnailPDF => false;

        public bool SupportsAutoDeskew => true;

        public OcrEngines EngineID => OcrEngines.OCR_ENGINE_VINTASOFT;

        public string Name => "VintaSoft Imaging";

        /// <summary>The engine is managed code shipped with this server, so it is always there.</summary>
        public bool Installed => true;

        public COMCollection AutoRotateSettings => m_AutoRotateSettings;

        public COMCollection PageLayouts => m_PageLayouts;

        public COMCollection PageQualities => m_PageQualities;

        public COMCollection ExportFormats => m_OutputFormats;

        public COMCollection Languages => m_Languages;

        public COMCollection Properties => m_Properties;

        public string ExportExt => m_ExportExt;

        public string Version
        {
            get
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                return info.FileMajorPart + "." + info.FileMinorPart + "." + info.FilePrivatePart;
            }
        }

        /// <summary>
        /// The trailing backslash lets callers append a file name directly.
        /// </summary>
        public string AppDir => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

        public void SetTextOutput()
        {
            m_ExportFormat = (int)VintasoftExportFormat.VEF_Text;
            m_ExportExt = ".txt";
        }

        public bool IsText(int? nFormat = null)
        {
            // With no argument, the check is made against the current export format.
            return (nFormat ?? m_ExportFormat) == (int)VintasoftExportFormat.VEF_Text;
        }

        #endregion Settings

        #region Operations

        /// <summary>
        /// Keeps the owner and (re)starts the Tesseract engine with the current language, so a
        /// language set after an earlier call takes effect. Returns false when the engine can't be
        /// started; the reason is reported for each page when recognition runs.
        /// </summary>
        public bool Initialize(IOCRClient Owner)
        {
            // The owner is stored before the try block, so it is kept even when the engine fails
            // to start.
            m_Owner = Owner;
            try
            {
                if (m_Ocr == null)
                {
                    m_Ocr = new TesseractOcr(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "OCR"));
                }
                else if (m_Ocr.IsInitialized)
                {
                    // A running engine is shut down so that Init can start it again with the
                    // current language.
                    m_Ocr.Shutdown();
                }
                m_Ocr.Init(new TesseractOcrSettings((OcrLanguage)m_Language));
                m_InitError = "";
                return true;
            }
            catch (Exception ex)
            {
                // The instance is discarded so the next Initialize builds a new one from the OCR
                // folder.
                m_Ocr?.Dispose();
                m_Ocr = null;
                m_InitError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Sets the shared job context from the page array (see Global.GetPageCount) and runs the
        /// pages. The output goes to the source path with the export extension in place of its own.
        /// </summary>
        public void Recognize(string Source, int nPages, string Range = "", [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] object[,] InputData = null, int PrevPage = 0, bool ResumeFlag = false)
        {
            Global.OcrSource = Source;
            Global.PageCount = nPages;
            // For example, C:\docs\a.tif becomes C:\docs\a, and with ".txt" the output is
            // C:\docs\a.txt.
            Global.OcrDestRoot = Path.Combine(Path.GetDirectoryName(Global.OcrSource), Path.GetFileNameWithoutExtension(Global.OcrSource));
            Global.OcrDest = Global.OcrDestRoot + m_ExportExt;
            // Cleared so AppendCurrentPage derives the ANSI name from the new OcrDest on its first
            // page.
            Global.OcrDestAnsi = "";
            Global.PageRange = Range;
            // Any non-empty Range turns on the placeholder filling. The pages that are picked come
            // from row 1 of InputData, not from Range.
            Global.RangeFlag = (Range.Length != 0);
            Global.ResumeOcrFlag = ResumeFlag;
            // This must run before BeginRecognize, because it fills PageNumbers, SinglePageFiles
            // and BatesNumbers, which the loop indexes.
            Global.TotalPages = Global.GetPageCount(InputData);

            // PrevPage counts the picked pages already done. With PrevPage 3, the loop resumes at
            // the fourth picked page.
            BeginRecognize(PrevPage + 1);
        }

        private void BeginRecognize(int startPage)
        {
            int errCode = 0;
            int failedPages = 0;
            bool cancel = false;

            // The counter is Global.CurrentPage itself because AppendCurrentPage reads it to
            // decide between truncating and appending and to find the previous picked page.
            for (Global.CurrentPage = startPage; Global.CurrentPage <= Global.TotalPages; Global.CurrentPage += 1)
            {
                // The percentage is reported before the page runs, using integer division. With 4
                // pages it reports 0, 25, 50 and 75, and this loop never reports 100.
                m_Owner.OcrProgress((Global.CurrentPage - 1) * 100 / Global.TotalPages, ref cancel);
                if (cancel)
                {
                    // Pages already written stay in the output file, and no PageFinish is sent for
                    // the cancelled page.
                    m_Owner.DocFinish(-1, "Recognition process was cancelled by user");
                    return;
                }

                // This converts the pick index to a record number. With picks {2, 5}, CurrentPage
                // 2 gives ActualPage 5.
                Global.ActualPage = Global.PageNumbers[Global.CurrentPage - 1];
                m_Owner.PageStart(Global.ActualPage);

                int pageErrCode = 0;
                string pageError = "";
                try
                {
                    // A multipage source lists the same file for every entry, so the page index
                    // comes from the record number. Otherwise each file holds one image, at index
                    // 0.
                    string text = RecognizePage(Global.SinglePageFiles[Global.CurrentPage - 1], Global.IsMultipageImage ? Global.ActualPage - 1 : 0);
                    // Whitespace-only text counts as empty. When EnableErrorOnNoText is set,
                    // AppendCurrentPage writes the error placeholder instead of this text.
                    if (text.Trim().Length == 0)
                    {
                        text = "\t(No text was detected on this page)";
                        if (Global.EnableErrorOnNoText)
                        {
                            pageErrCode = -1;
                            pageError = "Error OCRing page (pg " + Global.ActualPage + ") - No text was detected on this page";
                        }
                    }
                    Global.OutputText = text;
                }
                catch (Exception ex)
                {
                    pageErrCode = ex.HResult;
                    pageError = "Error OCRing page (pg " + Global.ActualPage + ") - " + ex.Message;
                }

                // This runs for failed pages too, so the output file keeps one block per page.
                // With the flag set, OutputText is ignored.
                Global.AppendCurrentPage(pageErrCode != 0);

                if (pageErrCode != 0)
                {
                    // Only the code of the last failed page is kept for DocFinish.
                    errCode = pageErrCode;
                    failedPages++;
                }
                m_Owner.PageFinish(Global.ActualPage, pageErrCode, pageError);
            }

            // For example, 3 failures out of 3 pages report the last code, while 2 failures out of
            // 3 report 0.
            if (failedPages == Global.TotalPages)
            {
                m_Owner.DocFinish(errCode, "Insufficient OCR content was recognized for document");
            }
            else
            {
                m_Owner.DocFinish(0);
            }
        }

        /// <summary>
        /// Loads the page (0-based index in its file) and recognizes its text, one line of text per
        /// recognized line.
        /// </summary>
        private string RecognizePage(string file, int pageIndex)
        {
            // Disposing the collection at the end releases the loaded images after each page.
            using (ImageCollection images = new ImageCollection())
            {
                images.Add(file);
                // An index beyond the file's images throws, and BeginRecognize reports that as a
                // page error.
                VintasoftImage image = images[pageIndex];
                if (m_Ocr == null)
                {
                    throw new OcrException(m_InitError);
                }
                return m_Ocr.Recognize(image, null).GetFormattedText();
            }
        }

        public void Terminate()
        {
            // After this, Initialize must run again before the next Recognize.
            m_Owner = null;
            if (m_Ocr != null)
            {
                m_Ocr.Dispose();
                m_Ocr = null;
            }
        }

        #endregion Operations
    }
}
