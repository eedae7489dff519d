/*
 * Runs OCR through a single OcrServer, from a file or from a byte buffer, into a text file, and
 * can fill a DpsDocument from that output. SetOcrConfiguration must be called before any
 * conversion; until then the conversions throw OcrSettingsNotSetException. Engine progress and
 * document-finished events are passed on to the OcrProgress and DocFinished callbacks.
 * Cancellation uses a flag that the progress callback hands back to the engine. The engine
 * configurations are created once per process in the static constructor, so the ExperVision
 * install check happens only at that point.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaCommon;
using IXVARO.EdaCommon.Configuration;
using IxvaroOcrServer;

namespace IXVARO.Dps.Content
{
    public partial class OcrContentProvider : IContentProvider, IDisposable
    {
        private static readonly IOcrConfiguration[] s_ocrConfigurations;
        private bool _cancel;
        private OcrServer _ocrServer;
        private IOcrConfiguration _ocrSettings;

        /// <summary>
        /// Built once for the type; each configuration keeps its defaults and any changes callers
        /// make to these shared instances.
        /// </summary>
        static OcrContentProvider()
        {
            s_ocrConfigurations = new IOcrConfiguration[]
                {new AbbyyOcrConfiguration(), new ExpervisionConfiguration(), new VintasoftConfiguration()}
                ;
        }

        /// <summary>
        /// Registers three engines, turns off word locations and async processing, and turns on
        /// errors when no text is found. Progress and document-finished events are wired to the
        /// forwarding handlers below.
        /// </summary>
        public OcrContentProvider()
        {
            _ocrServer = new OcrServer();
            _ocrServer.PopulateEngines(IxvaroOcrServer.Interfaces.OcrEngines.OCR_ENGINE_TEXTBRIDGE);
            _ocrServer.PopulateEngines(IxvaroOcrServer.Interfaces.OcrEngines.OCR_ENGINE_VINTASOFT);
            _ocrServer.PopulateEngines(IxvaroOcrServer.Interfaces.OcrEngines.OCR_ENGINE_EXPERVISION);
            _ocrServer.EnableWordLocationOutput = false;
            _ocrServer.EnableAsyncProcessing = false;
            _ocrServer.EnableErrorOnNoText = true;

            _ocrServer.ocrProgress += OnOcrEngineProgress;
            _ocrServer.docFinish += OnOcrEngineDocFinished;

            _ocrServer.pageStart += (pageNbr) => { };
            _ocrServer.pageFinish += (pageNbr, errCode, errMessage) => { };
            _ocrServer.saveStart += () => { };
        }

        public Action<int> OcrProgress { get; set; }
        public Action<int, string> DocFinished { get; set; }

        public IOcrConfiguration ActiveConfiguration => _ocrSettings;

        public static IOcrConfiguration[] OcrConfigurations => s_ocrConfigurations;

        /// <summary>
        /// Clears any earlier cancel request so that a CancelRecognition from a previous run does
        /// not stop this one. It then requires a configuration before calling the server.
        /// </summary>
        public void FromFile(string inputFile, string outputFile)
        {
            _cancel = false;

            if (_ocrSettings == null)
                throw new OcrSettingsNotSetException("OCR settings not set.");

            _ocrServer.ConvertToFileFromFile(inputFile, outputFile);
        }

        /// <summary>
        /// Generates a unique name in the OCR temp directory, runs OCR into it and updates the
        /// item, then deletes the file.
        /// </summary>
        public void FromFile(DpsDocument item, string inputFile)
        {
            var tempFile = GetTempOcrFileName();

            this.FromFile(item, inputFile, tempFile);
            File.Delete(tempFile);
        }

        /// <summary>
        /// Converts first, then passes the output file and the item to UpdateDpsDocument, so the
        /// file must still exist at that point.
        /// </summary>
        public void FromFile(DpsDocument item, string inputFile, string outputFile)
        {
            FromFile(inputFile, outputFile);

            UpdateDpsDocument(item, outputFile);
        }

        /// <summary>
        /// Uses the same cancel reset and configuration check as the file-based overload, but reads
        /// from memory.
        /// </summary>
        public void FromBuffer(byte[] inputBuffer, string outputFile)
        {
            _cancel = false;

            if (_ocrSettings == null)
                throw new OcrSettingsNotSetException("OCR settings not set.");

            _ocrServer.ConvertToFileFromBuffer(inputBuffer, outputFile);
        }

        public void FromBuffer(DpsDocument item, byte[] inputBuffer)
        {
            var tempFile = GetTempOcrFileName();

            this.FromBuffer(item, inputBuffer, tempFile);
            File.Delete(tempFile);
        }

        public void FromBuffer(DpsDocument item, byte[] inputBuffer, string outputFile)
        {
            this.FromBuffer(inputBuffer, outputFile);

            UpdateDpsDocument(item, outputFile);
        }


        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the temp directory if needed, then draws GUID-based .txt names until one does
        /// not exist yet.
        /// </summary>
        public static string GetTempOcrFileName()
        {
            string outFile;

            var tempDir = Paths.EdaOcrTempDir;
            if (!Directory.Exists(tempDir))
                Directory.CreateDirectory(tempDir);

            do
            {
                outFile = Path.Combine(tempDir, Guid.NewGuid().ToString() + ".txt");
            } while (File.Exists(outFile));

            return outFile;
        }

        /// <summary>
        /// Works like GetTempOcrFileName but keeps the extension of sourceFileName, for example
        /// ".tif" for "scan.tif". A null, empty or whitespace tempDir falls back to the OCR temp
        /// directory.
        /// </summary>
        public static string GetTempFileName(string sourceFileName, string tempDir = "")
        {
            string outFile;

            if (string.IsNullOrWhiteSpace(tempDir))
                tempDir = Paths.EdaOcrTempDir;

            if (!Directory.Exists(tempDir))
                Directory.CreateDirectory(tempDir);

            do
            {
                outFile = Path.Combine(tempDir, Guid.NewGuid().ToString() + new FileInfo(sourceFileName).Extension);
            } while (File.Exists(outFile));

            return outFile;
        }

        /// <summary>
        /// EngineId is cast straight to the server's engine enum, so the numeric values of the two
        /// enums must match. Option values are narrowed to short, so they must fit that range. The
        /// engine is initialized once so that ActiveEngine exists before its options are set, and
        /// again after the options are set and before text output is selected.
        /// </summary>
        public void SetOcrConfiguration(IOcrConfiguration settings)
        {
            _ocrSettings = settings;
            _ocrServer.SetActiveEngine((IxvaroOcrServer.Interfaces.OcrEngines)_ocrSettings.EngineId);
            _ocrServer.InitializeEngine();

            _ocrServer.ActiveEngine.AutoDeskew = _ocrSettings.AutoDeskew;
            _ocrServer.ActiveEngine.AutoRotate = (short) _ocrSettings.AutoRotate;
            _ocrServer.ActiveEngine.Language = (short) _ocrSettings.Language;
            _ocrServer.ActiveEngine.PageLayout = (short) _ocrSettings.PageLayout;
            _ocrServer.ActiveEngine.PageQuality = (short) _ocrSettings.PageQuality;

            _ocrServer.ActiveEngine.PageStampFlag = false;

            _ocrServer.InitializeEngine();
            _ocrServer.ActiveEngine.SetTextOutput();
        }

        /// <summary>
        /// Forwards the percentage to OcrProgress when a callback is set.
        /// </summary>
        private void OnOcrEngineProgress(int pct, ref bool cancel)
        {
            // The cancel parameter is passed by reference, so the engine sees a cancel request.
            cancel = _cancel;

            if (OcrProgress != null)
                OcrProgress(pct);
        }

        private void OnOcrEngineDocFinished(int errCode, string errMessage)
        {
            if (DocFinished != null)
                DocFinished(errCode, errMessage);
        }

        /// <summary>
        /// Only sets the flag; the engine sees it at its next progress callback. The next FromFile
        /// or FromBuffer call clears it again.
        /// </summary>
        public void CancelRecognition()
        {
            _cancel = true;
        }

        /// <summary>
        /// Dispose(false) returns at once, so the server is terminated only by an explicit Dispose.
        /// </summary>
        ~OcrContentProvider()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            // Setting the field to null makes a second Dispose call do nothing.
            if (_ocrServer != null)
            {
                _ocrServer.Terminate();
                _ocrServer = null;
            }
        }
    }
}
