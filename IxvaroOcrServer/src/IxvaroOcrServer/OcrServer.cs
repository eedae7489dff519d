/*
 * Exposes OCR conversion to COM clients. It registers engine objects keyed by their numeric engine
 * ID, picks one as ActiveEngine, prepares it, and feeds it page lists built from a single image
 * file, a folder of TIFFs or an in-memory buffer. The expected order is PopulateEngines,
 * SetActiveEngine, InitializeEngine, then a ConvertTo call, with Terminate at the end. The option
 * properties read and write static members of Persistence.Global, so every OcrServer in the
 * process shares them. The engine reports back through the IOCRClient methods, which raise this
 * class's COM events.
 */
using IxvaroOcrServer.Extentions;
using IxvaroOcrServer.Interfaces;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using PixTools.PixImaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using IxvaroOcrServer.Persistence;

namespace IxvaroOcrServer
{
    /// <summary>
    /// AutoDual gives COM callers a dual interface over the public members, and ComSourceInterfaces
    /// names IOCRClient as the event source interface COM clients connect to.
    /// </summary>
    [ComVisible(true)]
    [Guid("CB2DEE15-287A-4835-A2D4-0C41491751BC")]
    [ClassInterface(ClassInterfaceType.AutoDual), ComSourceInterfaces(typeof(IOCRClient))]
    public class OcrServer : IOCRClient
    {

        /// <summary>
        /// Set by SetActiveEngine or assigned directly; InitializeEngine and ConvertToFileFromFile
        /// throw when it is null.
        /// </summary>
        public  IOCREngine ActiveEngine;

        /// <summary>
        /// Engines are stored under their EngineID written as a decimal string, e.g. an engine
        /// whose EngineID is 2 is stored under "2".
        /// </summary>
        private COMCollection _Engines;

        /// <summary>
        /// The constructor sets it to the TEMP environment variable plus a backslash, and
        /// InitializeEngine creates the directory.
        /// </summary>
        public string TempDir = "";

        /// <summary>
        /// Created on the first GetPageCount call and released by Terminate.
        /// </summary>
        private PixToolViewer ImageProcessor = null;

        public delegate void DocFinishHandler(int ErrCode, string ErrMessage);
        [field: NonSerialized]
        public event DocFinishHandler docFinish;

        /// <summary>
        /// Cancel is passed by reference, so a value a handler assigns flows back through
        /// IOCRClient.OcrProgress to the calling engine.
        /// </summary>
        public delegate void OcrProgressHandler(int PctComplete, ref bool Cancel);
        [field: NonSerialized]
        public event OcrProgressHandler ocrProgress;

        public delegate void PageFinishHandler(int PageNbr, int ErrCode, string ErrMessage);
        [field: NonSerialized]
        public event PageFinishHandler pageFinish;

        public delegate void PageStartHandler(int PageNbr);
        [field: NonSerialized]
        public event PageStartHandler pageStart;

        public delegate void SaveStartHandler();
        [field: NonSerialized]
        public event SaveStartHandler saveStart;


        // class properties
        public COMCollection Engines
        {
            // Creates an empty collection on first read, so after Terminate sets the field to null
            // the next read returns a fresh empty collection rather than null.
            get
            {
                if (_Engines == null)
                {
                    _Engines = new COMCollection();
                }
                return _Engines;
            }
            set
            {
                _Engines = value;
            }
        }

        public bool EnableErrorOnNoText
        {
            get
            {
                return IxvaroOcrServer.Persistence.Global.EnableErrorOnNoText;
            }

            set
            {
                IxvaroOcrServer.Persistence.Global.EnableErrorOnNoText = value;
            }
        }

        public bool EnableAsyncProcessing
        {
            get
            {
                return IxvaroOcrServer.Persistence.Global.EnableAsyncProcessing;
            }

            set
            {
                IxvaroOcrServer.Persistence.Global.EnableAsyncProcessing = value;
            }
        }

        public bool EnableAutoTextOutput
        {
            get
            {
                return IxvaroOcrServer.Persistence.Global.EnableAutoTextOutput;
            }

            set
            {
                IxvaroOcrServer.Persistence.Global.EnableAutoTextOutput = value;
            }
        }

        public bool EnableWordLocationOutput
        {
            get
            {
                return IxvaroOcrServer.Persistence.Global.EnableWordLocationOutput;
            }

            set
            {
                IxvaroOcrServer.Persistence.Global.EnableWordLocationOutput = value;
            }
        }

        public bool isOverwriteOutput
        {
            get
            {
                return IxvaroOcrServer.Persistence.Global.isOverwriteOutput;
            }

            set
            {
                IxvaroOcrServer.Persistence.Global.isOverwriteOutput = value;
            }
        }

        /// <summary>
        /// ConvertToFileFromFile sets this to the page count of the current job before the engine
        /// runs.
        /// </summary>
        public int TotalPages
        {
            get
            {
                return IxvaroOcrServer.Persistence.Global.TotalPages;
            }
            set { IxvaroOcrServer.Persistence.Global.TotalPages = value; }
        }

        /// <summary>
        /// Terminates each engine, then clears the engine references and the image processor. Any
        /// exception is swallowed, so an engine that throws ends the loop and leaves Engines and
        /// ActiveEngine as they were; the method returns null in every case.
        /// </summary>
        public object Terminate()
        {
            try
            {
                foreach (var Engine in Engines)
                {
                    ((IOCREngine)Engine).Terminate();
                }
                Engines = null;
                ActiveEngine = null;

                if (!(ImageProcessor == null))
                {
                    ImageProcessor = null;
                }
            }
            catch
            {
            }

            return null;
        }

        /*  The processing engine needs to initialized prior to being used.
         */
        public object InitializeEngine()
        {

            if (ActiveEngine == null)
            {
                throw new Exception("No OCR engine was specified for processing.");
            }

            // CreateDirectory does not fail when the folder already exists, so calling this method
            // again does not fail here.
            Directory.CreateDirectory(TempDir);

            // Passes this server as the IOCRClient that the engine calls back for page, progress
            // and save events.
            ActiveEngine.Initialize(this);

            return null;
        }

        public void SetActiveEngine(OcrEngines engineType)
        {
            try
            {
                // The key is the enum's integer value as a string, which matches the key AddEngine
                // builds from EngineID. Any failure, including an engine that was never added, is
                // turned into the "not installed" exception.
                ActiveEngine = (IOCREngine)Engines.Item(((int)engineType).ToString());
            }
            catch
            {
                throw new Exception(string.Format("The specified OCR engine type [{0}] is not installed or available.", engineType));
            }
        }

        /// <summary>
        /// Builds the engine for one type and adds it when it reports Installed or ForceInclusion
        /// is true. Exceptions from construction or from Add are swallowed, so a failed engine is
        /// missing from Engines and SetActiveEngine later reports it as not available.
        /// </summary>
        private void AddEngine(OcrEngines engineType, bool ForceInclusion)
        {
            IOCREngine Engine = null;
            try
            {
                if (engineType == OcrEngines.OCR_ENGINE_ABBYY)
                {
                    Engine = new AbbyyEngine();
                }
                else if (engineType == OcrEngines.OCR_ENGINE_EXPERVISION)
                {
                    Engine = new ExpervisionEngine();
                }
                else if (engineType == OcrEngines.OCR_ENGINE_VINTASOFT)
                {
                    Engine = new VintasoftEngine();
                }

                if (Engine.Installed || ForceInclusion)
                {
                    Engines.Add(Engine, ((int)Engine.EngineID).ToString());
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Creating a server resets the shared async, auto-text, word-location and no-text-error
        /// options for every instance; isOverwriteOutput and TotalPages keep their earlier values.
        /// </summary>
        public OcrServer()
        {
            /*  set default global class properties on initialization
             */
            EnableAsyncProcessing = true;
            EnableAutoTextOutput = true;
            EnableWordLocationOutput = true;
            EnableErrorOnNoText = false;

            TempDir = Interaction.Environ("TEMP") + @"\";
        }

        /// <summary>
        /// The finalizer runs Terminate, so engines are terminated even when the client never calls
        /// it.
        /// </summary>
        ~OcrServer()
        {
            Terminate();
        }

        /*  This function processes source files into an output text and/or XML format.
         */
        public object ConvertToFileFromFile(string inputFile, string outputFile)
        {
            // A 1-based 3 x pageCount array: row 1 holds true, row 2 the image path for that page
            // and row 3 the page number. For page 2 of a split file, column 2 is {true,
            // "..._002.tif", 2}.
            object[,] voPageArray = null;

            if (ActiveEngine == null)
            {
                throw new Exception(7903.ToString() + ", , No OCR engine was specified for processing");
            }
            int pageCount = 0;
            // A directory input treats each .tif file in it or in any subfolder as one page, in
            // the order GetFiles returns them.
            if (Directory.Exists(inputFile))
            {
                string[] files = Directory.GetFiles(inputFile, "*.tif", SearchOption.AllDirectories);
                pageCount = files.Length;
                voPageArray = (object[,])Array.CreateInstance(typeof(object), new int[2] { 3, pageCount }, new int[2] { 1, 1 });
                for (int i = 1; i <= pageCount; i++)
                {
                    voPageArray[1, i] = true;
                    voPageArray[2, i] = files[i - 1];
                    voPageArray[3, i] = i;
                }
            }
            else
            {
                // GetPageCount also refills tempFileList. It holds one file per page when a
                // multi-page non-PDF is split, or the converted copy repeated once per page after
                // a fallback conversion. Otherwise it is empty, and every page then points at
                // inputFile.
                pageCount = GetPageCount(inputFile);
                voPageArray = (object[,])Array.CreateInstance(typeof(object), new int[2] { 3, pageCount }, new int[2] { 1, 1 });
                for (int i = 1; i <= pageCount; i++)
                {
                    voPageArray[1, i] = true;
                    voPageArray[2, i] = tempFileList.Count > 0 ? tempFileList[i - 1] : inputFile;
                    voPageArray[3, i] = i;
                }
            }
            TotalPages = pageCount;
            ActiveEngine.Recognize(outputFile, pageCount, "", voPageArray);
            // Deletes the files GetPageCount listed once Recognize returns; only the non-directory
            // path refreshes this list.
            ExtendedFile.DeleteFiles(tempFileList);
            return null;
        }

        private int GetPageCount(string imageFile)
        {
            if (ImageProcessor == null)
                ImageProcessor = new PixToolViewer();
            return ImageProcessor.GetPageCount(imageFile, ref tempFileList, true);
        }

        /*  Convert the contents of a source file stored in memory into the requested output file.
         */
        public object ConvertToFileFromBuffer(byte[] inputBuffer, string outputFile)
        {
            string strTempFile = "";
            int hInputFile = 0;

            // GetTempFileName creates a unique empty .tmp file, and the buffer is written into it
            // so the file-based path can process it. Because the name ends in .tmp,
            // PixToolViewer's extension checks treat it as neither a PDF nor a known image type.
            strTempFile = Path.GetTempFileName();

            /*  Store the contents of our input buffer in a temporary source file on disk.
             */
            hInputFile = FileSystem.FreeFile();
            FileSystem.FileOpen(hInputFile, strTempFile, OpenMode.Binary, OpenAccess.Default, OpenShare.Default, -1);
            FileSystem.FilePut(hInputFile, inputBuffer);
            FileSystem.FileClose(new int[] { hInputFile });

            hInputFile = 0;

            /*  Convert the temporary source file into the specified output format.
             */
            ConvertToFileFromFile(strTempFile, outputFile);

            /*  Perform object cleanup and delete the temporary source file.
             */
            bool bCloseOnExit = true;
            // This point is reached only after ConvertToFileFromFile returns; an exception from
            // the conversion leaves the method before the cleanup.
            try
            {
                if (hInputFile > 0)
                {
                    FileSystem.FileClose(new int[] { hInputFile });
                }

                File.Delete(strTempFile);

                return null;
            }
            catch (Exception ex)
            {
                // bCloseOnExit is true here, so a failure while deleting the temporary file is
                // swallowed and null is returned.
                if (!bCloseOnExit)
                {
                    throw ex;
                }
            }
            return null;
        }

        /// <summary>
        /// Per-page temporary files from the latest GetPageCount call; that call replaces the list,
        /// and ConvertToFileFromFile deletes the files after recognition.
        /// </summary>
        private List<string> tempFileList = new List<string>();

        /// <summary>
        /// engineFlags is tested bit by bit, so combined values add several engines in one call;
        /// for example, OCR_ENGINE_ABBYY | OCR_ENGINE_VINTASOFT adds both.
        /// </summary>
        public object PopulateEngines(OcrEngines engineFlags, bool ForceInclusion = false)
        {
            if ((engineFlags & (OcrEngines.OCR_ENGINE_ABBYY)) != 0)
            {
                AddEngine(OcrEngines.OCR_ENGINE_ABBYY, ForceInclusion);
            }
            if ((engineFlags & (OcrEngines.OCR_ENGINE_EXPERVISION)) != 0)
            {
                AddEngine(OcrEngines.OCR_ENGINE_EXPERVISION, ForceInclusion);
            }
            if ((engineFlags & (OcrEngines.OCR_ENGINE_VINTASOFT)) != 0)
            {
                AddEngine(OcrEngines.OCR_ENGINE_VINTASOFT, ForceInclusion);
            }
            if ((engineFlags & (OcrEngines.OCR_ENGINE_TEXTBRIDGE)) != 0)
            {
                AddEngine(OcrEngines.OCR_ENGINE_TEXTBRIDGE, ForceInclusion);
            }
            return null;
        }
        /// <summary>
        /// Each of these forwards an engine callback to the matching COM event. An event with no
        /// subscriber is skipped.
        /// </summary>
        void IOCRClient.PageStart(int PageNbr)
        {
            pageStart?.Invoke(PageNbr);
        }

        void IOCRClient.PageFinish(int PageNbr, int ErrCode, string ErrMessage)
        {
            pageFinish?.Invoke(PageNbr, ErrCode, ErrMessage);
        }

        void IOCRClient.OcrProgress(int PctComplete, ref bool Cancel)
        {
            ocrProgress?.Invoke(PctComplete, ref Cancel);
        }

        void IOCRClient.DocFinish(int ErrCode, string ErrMessage)
        {
            docFinish?.Invoke(ErrCode, ErrMessage);
        }

        void IOCRClient.SaveStart()
        {
            saveStart?.Invoke();
        }
    }
}
