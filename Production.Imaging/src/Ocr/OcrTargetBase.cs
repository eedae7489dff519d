/*
 * Runs Tesseract OCR through Vintasoft over image collections for derived output targets. InitOcr
 * must run first: it builds one engine per requested thread, the language list and optional
 * preprocessing, and later calls do nothing until Dispose clears the manager. GetPages can first
 * segment each image into text regions, then builds per-image recognition settings, recognizes
 * them through the engine manager and pairs each OcrPage with its source image. Progress goes to
 * the options callback through one reused event-args object across the Init, Process and End
 * states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Production.Imaging.Common.EventArguments;
using Production.Imaging.Common.Models;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Ocr;
using Vintasoft.Imaging.Ocr.Results;
using Vintasoft.Imaging.Ocr.Tesseract;

namespace Production.Imaging.Ocr
{
    internal abstract class OcrTargetBase : IDisposable
    {
        /// <summary>
        /// Maps each image to the text regions found by segmentation. It is cleared at the start of
        /// every GetPages call, so regions never carry over between batches.
        /// </summary>
        private readonly Dictionary<VintasoftImage, List<RecognitionRegion>> _imagesToTextRecognitionRegions = new Dictionary<VintasoftImage, List<RecognitionRegion>>();

        private OcrEngineManager _engineManager;
        private TesseractOcrSettings _engineSettings;
        private List<TesseractOcr> _ocrEngines;

        private List<ImageOcrRecognitionSettings> _imageOcrRecognitionSettings;

        private OcrOptions _options;
        private OcrProcessingEventArgs _processingEventArgs;
        private OcrPreprocessing _ocrPreprocessing;

        #region Public methods

        /// <summary>
        /// Initializes OCR functionality based on options
        /// </summary>
        /// <param name="options">The options.</param>
        protected void InitOcr(OcrOptions options)
        {
            // A repeated call returns here, so options passed later, including thread count and
            // languages, are ignored until Dispose resets the manager.
            if (_engineManager != null)
            {
                return;
            }

            _options = options;

            var ocrTesseractBinariesPath = GetTesseractOcrDllPath();

            // Changes the recognition options as needed
            var threads = _options.MaxThreads <= 0 ? 1 : _options.MaxThreads;

            // Initializing engines
            var languages = new List<OcrLanguage>();
            // Each requested language is matched by name from the program's Languages enum to
            // OcrLanguage, ignoring case. A value whose name has no match is skipped, and English
            // is used only when no languages are given.
            if (_options.Language != null && _options.Language.Any())
            {
                foreach (var curLan in _options.Language)
                {
                    var getEnumFromName = Enum.GetName(typeof(Common.Enums.Languages), curLan);
                    if (Enum.TryParse(getEnumFromName, true, out OcrLanguage lang))
                    {
                        languages.Add(lang);
                    }
                }
            }
            else
            {
                languages.Add(OcrLanguage.English);
            }

            _engineSettings = new TesseractOcrSettings(languages.ToArray())
            {
                RecognitionRegionType = RecognitionRegionType.WholeImage
            };

            _ocrEngines = new List<TesseractOcr>();
            // Builds one engine per thread: MaxThreads 4 gives four engines, while 0 or a negative
            // value gives one.
            for (int i = 0; i < threads; i++)
            {
                // Each engine converts its input to black and white with dithering before
                // recognition.
                var tesseractOcrEngine = new TesseractOcr(ocrTesseractBinariesPath)
                {
                    Binarization = new Vintasoft.Imaging.ImageProcessing.ChangePixelFormatToBlackWhiteCommand(Vintasoft.Imaging.ImageProcessing.BinarizationMode.UseDithering),
                };

                tesseractOcrEngine.Init(_engineSettings);

                _ocrEngines.Add(tesseractOcrEngine);
            }

            if (_options.PreprocessingOptions != null)
            {
                // Preprocessing is created only when preprocessing options were given. GetPages
                // tests for it both through those options and through this field.
                _ocrPreprocessing = new OcrPreprocessing();
            }

            // The first engine becomes the manager's primary engine and the rest are passed as
            // additional engines. With a single thread, null is passed instead of an empty array.
            _engineManager = new OcrEngineManager(_ocrEngines.First(), _ocrEngines.Count > 1 ? _ocrEngines.Cast<OcrEngine>().Skip(1).ToArray() : null);
            _processingEventArgs = new OcrProcessingEventArgs
            {
                State = Common.Enums.OcrEventStates.Init
            };
        }

        /// <summary>
        /// Performs OCR processing
        /// </summary>
        /// <param name="images">The pages to process</param>
        /// <param name="options">The OCR options</param>
        /// <returns>The recognized pages</returns>
        protected IEnumerable<OcrResult> GetPages(ImageCollection images, OcrOptions options)
        {
            if (_engineManager == null)
            {
                throw new Exception("Init method must be called before calling GetPages");
            }

            // The progress handler is attached only when a callback exists and is detached before
            // returning, so repeated batches do not stack handlers.
            if (_options.ImageProcessingProgress != null)
            {
                _engineManager.Progress += EngineManager_Progress;
            }

            _imagesToTextRecognitionRegions.Clear();

            if (_options.PreprocessingOptions != null)
            {
                // Segmentation results are keyed by image, so only images listed there receive
                // regions. The cancel token is checked after each image.
                _ocrPreprocessing.Execute(images, _options.PreprocessingOptions, options);

                foreach (var image in _ocrPreprocessing.SegmentationResults.Keys)
                {
                    var textRecognitionRegions = GetTextRecognitionRegions(image);
                    AddSegmentationResultsToRecognitionRegions(textRecognitionRegions, _ocrPreprocessing.SegmentationResults[image]);

                    options.CancelToken.ThrowIfCancellationRequested();
                }
            }

            _imageOcrRecognitionSettings = new List<ImageOcrRecognitionSettings>();

            SendProgress(Common.Enums.OcrEventStates.Init);

            foreach (var image in images)
            {
                List<RecognitionRegion> textRecognitionRegions = null;
                // With preprocessing on, an image without segmentation results still gets an empty
                // list from GetTextRecognitionRegions. Without preprocessing, null is passed and
                // no regions are given.
                if (_ocrPreprocessing != null)
                {
                    textRecognitionRegions = GetTextRecognitionRegions(image);
                }

                _imageOcrRecognitionSettings.Add(new ImageOcrRecognitionSettings(image, _engineSettings, textRecognitionRegions));

                options.CancelToken.ThrowIfCancellationRequested();
            }

            // Results are paired with images by position: result i belongs to images[i], so the
            // settings array must keep the order of images.
            var result = _engineManager.Recognize(_imageOcrRecognitionSettings.ToArray());

            var ocrResult = new List<OcrResult>(result.Length);
            ocrResult.AddRange(result.Select((t, i) => new OcrResult(images[i], t)));

            if (_options.ImageProcessingProgress != null)
            {
                _engineManager.Progress -= EngineManager_Progress;
            }

            SendProgress(Common.Enums.OcrEventStates.End);
            return ocrResult;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Converts the specified segmentation results to text recognition regions.
        /// </summary>
        /// <param name="regions">The regions collection.</param>
        /// <param name="segmentationResults">The segmentation results.</param>
        private void AddSegmentationResultsToRecognitionRegions(List<RecognitionRegion> regions, System.Collections.ObjectModel.ReadOnlyCollection<Vintasoft.Imaging.ImageProcessing.Info.ImageRegion> segmentationResults)
        {
            foreach (var item in segmentationResults)
            {
                if (item.Type != Vintasoft.Imaging.ImageProcessing.Info.ImageRegionType.Text)
                {
                    continue;
                }

                var region = item.GetBoundingBox();
                // Each text-type region becomes a recognition region over its bounding box, using
                // the languages from the engine settings; other region types are dropped.
                regions.Add(new RecognitionRegion(new RegionOfInterest(region), _engineSettings.Language));
            }
        }

        private List<RecognitionRegion> GetTextRecognitionRegions(VintasoftImage image)
        {
            // Returns the image's existing list, or creates and registers an empty one, so callers
            // can add to it in place.
            _imagesToTextRecognitionRegions.TryGetValue(image, out var textRecognitionRegions);

            if (textRecognitionRegions == null)
            {
                textRecognitionRegions = new List<RecognitionRegion>();
                _imagesToTextRecognitionRegions.Add(image, textRecognitionRegions);
            }

            return textRecognitionRegions;
        }

        /// <summary>
        /// Sends the progress.
        /// </summary>
        /// <param name="e">The <see cref="Vintasoft.Imaging.ProgressEventArgs"/> instance containing the event data.</param>
        private void EngineManager_Progress(object sender, Vintasoft.Imaging.ProgressEventArgs e)
        {
            // The engine's progress value is copied onto the shared event args before the Process
            // state is sent.
            _processingEventArgs.Progress = e.Progress;
            SendProgress(Common.Enums.OcrEventStates.Process);
        }

        /// <summary>
        /// Called on state change
        /// </summary>
        /// <param name="state"></param>
        private void SendProgress(Common.Enums.OcrEventStates state)
        {
            _processingEventArgs.State = state;
            // When no callback is set, the only effect is the updated State.
            _options.ImageProcessingProgress?.Invoke(_processingEventArgs);
        }

        /// <summary>
        /// Get the OCR DLL path
        /// </summary>
        /// <returns></returns>
        private string GetTesseractOcrDllPath()
        {
            var executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

            if (string.IsNullOrWhiteSpace(executingPath))
            {
                throw new DirectoryNotFoundException();
            }

            if (executingPath.StartsWith("file:\\"))
            {
                executingPath = executingPath.Replace("file:\\", "");
            }

            string ocrTesseractBinariesPath = Path.Combine(executingPath, "OCR");
            return ocrTesseractBinariesPath;
        }

        #endregion

        public void Dispose()
        {
            if (_engineManager != null)
            {
                // Every engine is shut down and disposed. Clearing the manager makes a second
                // Dispose do nothing and lets InitOcr build engines again.
                foreach (var curEngineManager in _ocrEngines)
                {
                    curEngineManager.Shutdown();
                    curEngineManager.Dispose();
                }

                _engineManager = null;
            }
        }

        /// <summary>
        /// Pairs a recognized page with the image it came from.
        /// </summary>
        internal class OcrResult
        {
            public VintasoftImage Image { get; }
            public OcrPage Page { get; }

            public OcrResult(VintasoftImage image, OcrPage page)
            {
                Image = image;
                Page = page;
            }
        }
    }
}
