// Stand-in for VintaSoft OCR: languages, engine settings, recognition regions, the engine base,
// the engine manager (pages are shared out among the engines, results come back in page order)
// and the recognized page (lines of words).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Vintasoft.Imaging.Ocr.Results;

namespace Vintasoft.Imaging.Ocr
{
    public enum OcrLanguage { None = 0, English, Spanish, German, French, Italian, Portuguese, Russian }

    public enum RecognitionRegionType { WholeImage, RegionsOfInterest }

    public class OcrException : ImagingException
    {
        public OcrException(string message) : base(message) { }
    }

    public class OcrEngineSettings
    {
        public OcrEngineSettings(params OcrLanguage[] languages)
        {
            Languages = languages ?? new OcrLanguage[0];
        }

        public OcrLanguage[] Languages { get; }
        /// <summary>The first language of the settings.</summary>
        public OcrLanguage Language => Languages.Length > 0 ? Languages[0] : OcrLanguage.None;
        public RecognitionRegionType RecognitionRegionType { get; set; } = RecognitionRegionType.WholeImage;
    }

    public class RegionOfInterest
    {
        public RegionOfInterest(Rectangle rectangle) { Rectangle = rectangle; }
        public Rectangle Rectangle { get; }
    }

    public class RecognitionRegion
    {
        public RecognitionRegion(RegionOfInterest region, OcrLanguage language) { Region = region; Language = language; }
        public RegionOfInterest Region { get; }
        public OcrLanguage Language { get; }
    }

    public class ImageOcrRecognitionSettings
    {
        public ImageOcrRecognitionSettings(VintasoftImage image, OcrEngineSettings settings, IEnumerable<RecognitionRegion> regions)
        {
            Image = image;
            Settings = settings;
            Regions = regions?.ToList();
        }

        public VintasoftImage Image { get; }
        public OcrEngineSettings Settings { get; }
        /// <summary>Null: the whole image is recognized.</summary>
        public IList<RecognitionRegion> Regions { get; }
    }

    public abstract class OcrEngine : IDisposable
    {
        public bool IsInitialized { get; protected set; }
        public ImageProcessing.ChangePixelFormatToBlackWhiteCommand Binarization { get; set; }

        public abstract void Init(OcrEngineSettings settings);

        /// <summary>Recognizes the image (or its regions) into a page.</summary>
        public abstract OcrPage Recognize(VintasoftImage image, IList<RecognitionRegion> regions);

        public virtual void Shutdown() { IsInitialized = false; }
        public virtual void Dispose() { Shutdown(); }
    }

    public class OcrEngineManager
    {
        private readonly List<OcrEngine> _engines = new List<OcrEngine>();

        public OcrEngineManager(OcrEngine engine, OcrEngine[] additionalEngines)
        {
            _engines.Add(engine ?? throw new ArgumentNullException(nameof(engine)));
            if (additionalEngines != null) _engines.AddRange(additionalEngines);
        }

        public event EventHandler<ProgressEventArgs> Progress;

        /// <summary>Recognizes every image; each engine takes its share of the pages in turn.</summary>
        public OcrPage[] Recognize(ImageOcrRecognitionSettings[] settings)
        {
            var pages = new OcrPage[settings.Length];
            int done = 0;
            Parallel.For(0, _engines.Count, e =>
            {
                for (int i = e; i < settings.Length; i += _engines.Count)
                {
                    pages[i] = _engines[e].Recognize(settings[i].Image, settings[i].Regions);
                    int n = System.Threading.Interlocked.Increment(ref done);
                    Progress?.Invoke(this, new ProgressEventArgs(n * 100 / settings.Length));
                }
            });
            return pages;
        }
    }
}

namespace Vintasoft.Imaging.Ocr.Results
{
    public class OcrWord
    {
        public OcrWord(string text, Rectangle bounds) { Text = text; Bounds = bounds; }
        public string Text { get; }
        public Rectangle Bounds { get; }
    }

    public class OcrTextLine
    {
        public OcrTextLine(IEnumerable<OcrWord> words) { Words = words.ToList(); }
        public IList<OcrWord> Words { get; }
        public string Text => string.Join(" ", Words.Select(w => w.Text));
    }

    public class OcrPage
    {
        public OcrPage(IEnumerable<OcrTextLine> lines) { Lines = lines.ToList(); }
        public IList<OcrTextLine> Lines { get; }

        /// <summary>The text of the page, one line of text per recognized line.</summary>
        public string GetFormattedText()
        {
            var sb = new StringBuilder();
            foreach (var line in Lines) sb.AppendLine(line.Text);
            return sb.ToString();
        }
    }
}
